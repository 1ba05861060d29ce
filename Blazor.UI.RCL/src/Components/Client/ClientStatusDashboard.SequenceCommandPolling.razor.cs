/*
 * Two helpers send or track remote commands for a single client and poll the command service until
 * each finishes, fails or runs out of attempts. Both read and write the per-client state object
 * from GetClientState, so results, loading flags and status text stay separate for each client
 * license. LoadSequenceTree sends the GetSequenceTree command itself and parses its JSON result
 * into a SequenceTreeDto. PollSequenceFilesResult only watches a command whose id it is given and
 * turns that command's JSON result into a folder and a file list. Every exit path clears the
 * matching loading flag and asks the component to re-render.
 */
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.Weather;


namespace Blazor.UI.RCL.Components.Client
{
    public partial class ClientStatusDashboard : ApplicationComponentBase, IAsyncDisposable
    {
        private async Task LoadSequenceTree(Guid clientLicenseId, bool userInitiated)
        {
            var s = GetClientState(clientLicenseId);
            // While a tree load is already in flight for this client, a second call returns at
            // once and does not send a duplicate command.
            if (s.IsLoadingSequenceTree)
            {
                Console.WriteLine($"[SEQ-TREE] Already loading sequence tree for client {clientLicenseId}, skipping");
                return;
            }
            s.IsLoadingSequenceTree = true;
            // Renders the loading state before the first await, so it shows while the command is
            // being sent.
            StateHasChanged();

            Console.WriteLine($"[SEQ-TREE] Sending GetSequenceTree command for client {clientLicenseId}");
            // The command expires after one minute. Only calls that are not user-initiated carry a
            // note that tags them as automatic refreshes.
            var command = await CommandService.SendCommandAsync(new CreateRemoteCommandDto
            {
                ClientLicenseId = clientLicenseId,
                CommandType = RemoteCommandType.GetSequenceTree,
                ExpiresInMinutes = 1,
                Note = userInitiated ? null : "auto-sequence-tree-refresh"
            });

            // A null result means the command was not created, so there is nothing to poll and the
            // flag is cleared right away.
            if (command == null)
            {
                Console.WriteLine($"[SEQ-TREE] Failed to send command for client {clientLicenseId}");
                s.IsLoadingSequenceTree = false;
                StateHasChanged();
                return;
            }

            Console.WriteLine($"[SEQ-TREE] Command {command.Id} sent, polling for result...");

            // Up to 30 polls: the first 10 wait 300 ms and the remaining 20 wait 500 ms. That adds
            // up to 3 s plus 10 s, or 13 s of delays, plus the time each request takes.
            for (int i = 0; i < 30; i++)
            {
                await Task.Delay(i < 10 ? 300 : 500); // quick polls right after the command, then back off
                var updatedCommand = await CommandService.GetCommandAsync(command.Id);

                // A Completed status with an empty ResultMessage does not count as done, so
                // polling goes on until the attempts run out.
                if (updatedCommand?.Status == RemoteCommandStatus.Completed && !string.IsNullOrEmpty(updatedCommand.ResultMessage))
                {
                    Console.WriteLine($"[SEQ-TREE] Command {command.Id} completed, parsing result ({updatedCommand.ResultMessage.Length} chars)");
                    try
                    {
                        // Property names are matched without regard to case. If parsing fails, the
                        // tree is set to null rather than keeping an older one.
                        s.SequenceTree = System.Text.Json.JsonSerializer.Deserialize<SequenceTreeDto>(
                            updatedCommand.ResultMessage,
                            new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        Console.WriteLine($"[SEQ-TREE] Parsed sequence tree: {s.SequenceTree?.SequenceName}, {s.SequenceTree?.RootNodes?.Count ?? 0} root nodes");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[SEQ-TREE] Failed to parse sequence tree: {ex.Message}");
                        s.SequenceTree = null;
                    }
                    s.IsLoadingSequenceTree = false;
                    // InvokeAsync is used because this point comes after several awaits, so the
                    // re-render is routed through the component's dispatcher.
                    await InvokeAsync(StateHasChanged);
                    return;
                }
                else if (updatedCommand?.Status == RemoteCommandStatus.Failed)
                {
                    Console.WriteLine($"[SEQ-TREE] Command {command.Id} failed: {updatedCommand.ResultMessage}");
                    s.IsLoadingSequenceTree = false;
                    await InvokeAsync(StateHasChanged);
                    return;
                }
            }

            // Reached only when none of the polls saw Completed with a result, or Failed.
            Console.WriteLine($"[SEQ-TREE] Command {command.Id} timed out after 15 seconds");
            s.IsLoadingSequenceTree = false;
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Expects the caller to have already sent the command. Waits up to 20 polls of 500 ms
        /// each, about 10 s of delays.
        /// </summary>
        private async Task PollSequenceFilesResult(Guid clientLicenseId, Guid commandId)
        {
            var s = GetClientState(clientLicenseId);

            // Poll for result
            for (int i = 0; i < 20; i++)
            {
                await Task.Delay(500);
                // Looks the command up in the client's latest 50 history entries. If it is not
                // among them, updatedCommand is null and the loop keeps polling.
                var history = await CommandService.GetCommandHistoryLiteAsync(clientLicenseId, 50);
                var updatedCommand = history?.FirstOrDefault(c => c.Id == commandId);
                
                // Completed is handled even with an empty result: it then falls to the non-JSON
                // branch and is reported as an error.
                if (updatedCommand?.Status == RemoteCommandStatus.Completed)
                {
                    // Parse the result
                    try
                    {
                        // ResultMessage is JSON with structure: { "SequenceFolder": "...", "Files": [...] }
                        if (!string.IsNullOrEmpty(updatedCommand.ResultMessage) && 
                            updatedCommand.ResultMessage.TrimStart().StartsWith("{"))
                        {
                            using var doc = System.Text.Json.JsonDocument.Parse(updatedCommand.ResultMessage);
                            var root = doc.RootElement;
                            
                            // Extract SequenceFolder
                            if (root.TryGetProperty("SequenceFolder", out var folderProp))
                            {
                                // SequenceFolder is updated only when the property is present.
                                // Otherwise the earlier value stays.
                                s.SequenceFolder = folderProp.GetString();
                            }
                            
                            // Extract Files array
                            if (root.TryGetProperty("Files", out var filesProp))
                            {
                                // The list is replaced before filling. If any entry lacks one of
                                // the four properties, GetProperty throws, the catch reports the
                                // error, and the entries added so far remain in the list.
                                s.SequenceFiles = new List<SequenceFileInfo>();
                                foreach (var file in filesProp.EnumerateArray())
                                {
                                    var fullPath = file.GetProperty("FullPath").GetString();
                                    var fileName = file.GetProperty("FileName").GetString();
                                    var relativePath = file.GetProperty("RelativePath").GetString();
                                    var lastModified = file.GetProperty("LastModified").GetDateTime();
                                    
                                    s.SequenceFiles.Add(new SequenceFileInfo
                                    {
                                        FullPath = fullPath ?? "",
                                        FileName = fileName ?? "",
                                        RelativePath = relativePath ?? "",
                                        LastModified = lastModified
                                    });
                                }
                            }
                            // If the Files property is absent, the count reflects whatever list
                            // was already stored, or 0 when it is null.
                            s.SequenceStatusMessage = $"Found {s.SequenceFiles?.Count ?? 0} sequence files";
                            s.SequenceStatusIsError = false;
                        }
                        else
                        {
                            // A completed command whose result is not a JSON object is shown as
                            // error text.
                            s.SequenceStatusMessage = updatedCommand.ResultMessage ?? "Command failed";
                            s.SequenceStatusIsError = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        s.SequenceStatusMessage = $"Error parsing result: {ex.Message}";
                        s.SequenceStatusIsError = true;
                    }
                    s.IsLoadingSequenceFiles = false;
                    await InvokeAsync(StateHasChanged);
                    return;
                }
                else if (updatedCommand?.Status == RemoteCommandStatus.Failed || 
                         updatedCommand?.Status == RemoteCommandStatus.Rejected)
                {
                    // Rejected is treated the same as Failed, and the result text becomes the
                    // error message.
                    s.SequenceStatusMessage = updatedCommand.ResultMessage ?? "Command failed";
                    s.SequenceStatusIsError = true;
                    s.IsLoadingSequenceFiles = false;
                    await InvokeAsync(StateHasChanged);
                    return;
                }
            }

            // Reached when no terminal status was seen within the 20 attempts.
            s.SequenceStatusMessage = "Timeout waiting for response";
            s.SequenceStatusIsError = true;
            s.IsLoadingSequenceFiles = false;
            await InvokeAsync(StateHasChanged);
        }


    }
}
