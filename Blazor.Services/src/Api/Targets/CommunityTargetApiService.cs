/*
 * Wraps the server's community-target HTTP API for the Blazor client: collaboration, chat,
 * messaging, moderation and public search. Each public method builds a path under BaseUrl, sends
 * at most one request through the injected HttpClient, checks the status and deserializes the JSON
 * body into a DTO. The exception is the public search, which may send a second request for a total
 * count. Failures surface in one of two ways. EnsureSuccessStatusCode throws HttpRequestException,
 * while EnsureSuccessOrThrowAsync turns a non-empty error body into an InvalidOperationException.
 * Many methods map 404 to null, false or an empty list instead of throwing. Search responses are
 * accepted as a bare array, a wrapper object or a JSON string holding either. A bare array
 * triggers a count lookup or a page-size heuristic to fill TotalCount.
 */
using System.Text.Json;
using System.Text;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Globalization;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Settings;
using Blazor.Services.Api.Targets.Interfaces;

namespace Blazor.Services.Api.Targets;

/// <summary>
/// Stateless apart from the shared HttpClient, so one instance can serve many calls. No method
/// caches results, and each call reflects the server's state at the time of the request.
/// </summary>
public class CommunityTargetApiService : ICommunityTargetApiService
{
    /// <summary>
    /// Supplied by the caller and never disposed here. All paths below are relative, so they
    /// resolve against this client's BaseAddress. Without a BaseAddress, sending a relative URI
    /// throws.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Has no leading slash, so it is appended to the BaseAddress path rather than replacing it,
    /// provided that base ends with a slash.
    /// </summary>
    private const string BaseUrl = "api/communitytarget";

    /// <summary>
    /// No null check is made, so a null client only fails on the first request.
    /// </summary>
    public CommunityTargetApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IReadOnlyList<CommunityTargetDto>> GetMyCommunityTargetsAsync(string? searchText = null)
    {
        // A null, empty or whitespace searchText drops the query string entirely. Otherwise the
        // text is escaped but not trimmed, so "M 31" becomes "searchText=M%2031".
        string query = string.IsNullOrWhiteSpace(searchText)
            ? $"{BaseUrl}/my"
            : $"{BaseUrl}/my?searchText={Uri.EscapeDataString(searchText)}";

        HttpResponseMessage response = await _httpClient.GetAsync(query);
        // Any non-success status, including 404, throws HttpRequestException here. Unlike the
        // lookups below, there is no special case that returns an empty list.
        response.EnsureSuccessStatusCode();

        // A JSON null body deserializes to null and is replaced with an empty list, so callers
        // never receive null.
        return await response.Content.ReadFromJsonAsync<List<CommunityTargetDto>>() ?? [];
    }

    public async Task<CommunityTargetDto?> GetMyCommunityTargetByScheduledTargetIdAsync(Guid scheduledTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/my/by-scheduled-target/{scheduledTargetId}");

        // 404 is checked before EnsureSuccessStatusCode, so "no community target for this
        // scheduled target" returns null while other failures still throw.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>();
    }

    public async Task<CommunityTargetDto> UpsertCommunityTargetByScheduledTargetAsync(Guid scheduledTargetId, CommunityTargetUpsertDto request)
    {
        // PUT keyed by the scheduled target id, so repeating the call with the same id updates the
        // same community target rather than creating another.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/by-scheduled-target/{scheduledTargetId}", request);
        response.EnsureSuccessStatusCode();

        // A success response with a null body is treated as a failure, because the return type
        // promises a non-null DTO.
        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>()
               ?? throw new InvalidOperationException("Failed to update community target.");
    }

    public async Task<CommunityTargetSearchResponseDto> SearchPublicCommunityTargetsAsync(CommunityTargetSearchRequestDto request)
    {
        // The suffix is built once and reused by TryGetLegacyTotalCountAsync, so any count request
        // carries exactly the same filters as the list request.
        string querySuffix = BuildPublicCommunitySearchQuerySuffix(request);
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public{querySuffix}");
        // Error bodies from this endpoint become InvalidOperationException messages. Only a
        // failure with an empty body becomes HttpRequestException.
        await EnsureSuccessOrThrowAsync(response, "community target search");
        // The body is read as raw text rather than as a typed DTO, because its shape is only
        // decided during parsing.
        string? responseText = await response.Content.ReadAsStringAsync();
        if (string.IsNullOrWhiteSpace(responseText))
        {
            // An empty or whitespace body is treated as "no results" and yields a default response
            // object instead of a parse error.
            return new CommunityTargetSearchResponseDto();
        }

        try
        {
            // Parsing may call the server again for a count, which is why it is awaited inside the
            // try.
            return await ParseCommunityTargetSearchResponseAsync(responseText, request, querySuffix);
        }
        catch (JsonException ex)
        {
            // Wrapping keeps the original JsonException as the inner exception. Callers therefore
            // see one exception type for both unreadable payloads and unsupported shapes.
            throw new InvalidOperationException($"Unable to parse community target search response: {ex.Message}", ex);
        }
    }

    public async Task<IReadOnlyList<CommunityPublicUserLookupDto>> SearchPublicCommunityUsersAsync(string query, int take = 8)
    {
        // A blank query returns an empty list without any request, so typing whitespace into a
        // suggestion box costs no round trip.
        if (string.IsNullOrWhiteSpace(query))
            return [];

        // The query is trimmed before escaping, so "  ann " is sent as "ann".
        string normalizedQuery = Uri.EscapeDataString(query.Trim());
        // take is forced into 1..20. For example, 0 becomes 1 and 50 becomes 20, whatever the
        // caller passes.
        int normalizedTake = Math.Clamp(take, 1, 20);
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/users/suggestions?query={normalizedQuery}&take={normalizedTake}");
        await EnsureSuccessOrThrowAsync(response, "community user suggestions");
        return await response.Content.ReadFromJsonAsync<List<CommunityPublicUserLookupDto>>() ?? [];
    }

    public async Task<IReadOnlyList<CommunityPublicUserLookupDto>> GetPublicCommunityUserFollowersAsync(string userName, int take = 100)
    {
        // Escaping keeps the name inside one path segment, so "a/b" is sent as "a%2Fb". A null
        // userName throws ArgumentNullException here, before any request is made.
        string encodedUserName = Uri.EscapeDataString(userName);
        // The range here is 1..200, wider than the 1..20 used for suggestions. For example, 500
        // becomes 200.
        int normalizedTake = Math.Clamp(take, 1, 200);
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/users/{encodedUserName}/followers?take={normalizedTake}");
        await EnsureSuccessOrThrowAsync(response, "community user followers");
        // Follower lookups do not special-case 404, so an unknown user surfaces as an exception
        // from EnsureSuccessOrThrowAsync.
        return await response.Content.ReadFromJsonAsync<List<CommunityPublicUserLookupDto>>() ?? [];
    }

    public async Task<IReadOnlyList<CommunityPublicUserLookupDto>> GetPublicCommunityUserFollowingAsync(string userName, int take = 100)
    {
        string encodedUserName = Uri.EscapeDataString(userName);
        int normalizedTake = Math.Clamp(take, 1, 200);
        // Mirrors the followers call except for the final path segment, with the same clamp and
        // error handling.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/users/{encodedUserName}/following?take={normalizedTake}");
        await EnsureSuccessOrThrowAsync(response, "community user following");
        return await response.Content.ReadFromJsonAsync<List<CommunityPublicUserLookupDto>>() ?? [];
    }

    public async Task<CommunityPublicUserProfileDto?> GetPublicCommunityUserProfileAsync(string userName)
    {
        string encodedUserName = Uri.EscapeDataString(userName);
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/users/{encodedUserName}");
        // An unknown user returns null. All other failures go through EnsureSuccessOrThrowAsync,
        // so a server error message reaches the caller as text.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community user profile");
        return await response.Content.ReadFromJsonAsync<CommunityPublicUserProfileDto>();
    }

    public async Task<CommunityPublicUserProfileDto> ToggleCommunityUserFollowAsync(string userName)
    {
        string encodedUserName = Uri.EscapeDataString(userName);
        // The POST has no body, because the user name in the path is the only input. Each call
        // flips the follow state, so calling it twice restores the original state.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/users/{encodedUserName}/follow-toggle", null);
        await EnsureSuccessOrThrowAsync(response, "community user follow toggle");
        // The updated profile is returned so the caller can refresh follow counts and state
        // without a separate profile request.
        return await response.Content.ReadFromJsonAsync<CommunityPublicUserProfileDto>()
               ?? throw new InvalidOperationException("Failed to toggle community user follow state.");
    }

    /// <summary>
    /// Preserves the server's error text for display. Exceptions from this helper are either
    /// InvalidOperationException or HttpRequestException, so callers must handle both.
    /// </summary>
    private static async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string operationName)
    {
        // A successful response returns before the body is touched, leaving the content unread for
        // the caller's own deserialization.
        if (response.IsSuccessStatusCode)
            return;

        string? responseText = await response.Content.ReadAsStringAsync();
        if (!string.IsNullOrWhiteSpace(responseText))
            throw new InvalidOperationException(responseText);

        // Used only when the error body is blank. A 500 with an empty body on the profile call
        // produces "Request for community user profile failed with status code 500 (Internal
        // Server Error)."
        throw new HttpRequestException($"Request for {operationName} failed with status code {(int)response.StatusCode} ({response.ReasonPhrase}).");
    }

    public async Task<CommunityTargetDto?> GetPublicCommunityTargetByIdAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/{communityTargetId}");
        // 404 becomes null, but other failures use EnsureSuccessStatusCode. Unlike the preview and
        // detail calls that follow, any server message text is therefore lost.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>();
    }

    public async Task<CommunityTargetCardPreviewDto?> GetCommunityTargetCardPreviewAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/{communityTargetId}/card-preview");
        // A missing target gives null, and other failures keep the server's message through
        // EnsureSuccessOrThrowAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community target card preview");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCardPreviewDto>();
    }

    public async Task<IReadOnlyList<CommunityTargetCardPreviewDto>> GetCommunityTargetCardPreviewsAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/{communityTargetId}/card-previews");
        // For the plural endpoint a missing target yields an empty list rather than null, so
        // callers can iterate the result directly.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return [];

        await EnsureSuccessOrThrowAsync(response, "community target card previews");
        return await response.Content.ReadFromJsonAsync<List<CommunityTargetCardPreviewDto>>() ?? [];
    }

    public async Task<CommunityTargetDetailDto?> GetCommunityTargetDetailByIdAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/{communityTargetId}/detail");
        // Same 404-to-null rule as the other public lookups. The full and core detail calls share
        // the DTO type.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community target detail");
        return await response.Content.ReadFromJsonAsync<CommunityTargetDetailDto>();
    }

    public async Task<CommunityTargetDetailDto?> GetCommunityTargetCoreDetailByIdAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/{communityTargetId}/detail-core");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        // The error label is the same as for the full detail call, so failure messages from the
        // two endpoints read the same.
        await EnsureSuccessOrThrowAsync(response, "community target detail");
        return await response.Content.ReadFromJsonAsync<CommunityTargetDetailDto>();
    }

    public async Task<CommunityTargetDto> ToggleUpvoteAsync(Guid communityTargetId)
    {
        // The POST has no body, and each call flips the current user's upvote. The returned target
        // carries the updated state.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/{communityTargetId}/upvotes/toggle", null);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>()
               ?? throw new InvalidOperationException("Failed to toggle upvote.");
    }

    public async Task<CommunityTargetCommentDto> AddCommentAsync(Guid communityTargetId, CommunityTargetCommentUpsertDto request)
    {
        // The comment payload is serialized as JSON in the POST body. The created comment is
        // returned, including whatever fields the server fills in.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{communityTargetId}/comments", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCommentDto>()
               ?? throw new InvalidOperationException("Failed to add comment.");
    }

    public async Task<CommunityTargetCommentDto> UpdateMyCommentAsync(Guid commentId, CommunityTargetCommentUpsertDto request)
    {
        // Addressed by comment id alone, without the community target id. The server decides
        // whether the current user may edit it.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/comments/{commentId}", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCommentDto>()
               ?? throw new InvalidOperationException("Failed to update comment.");
    }

    public async Task<bool> HideMyCommentAsync(Guid commentId)
    {
        // DELETE on the comment. The method name says hide, but this client only sees the HTTP
        // status.
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/comments/{commentId}");
        // false means 404 and true means any success. The response body is never read.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetCommentDto> ReportCommentAsync(Guid commentId, CommunityTargetCommentReportCreateDto request)
    {
        // Returns the comment as it is after the report, so the caller can update its displayed
        // state.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/comments/{commentId}/reports", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCommentDto>()
               ?? throw new InvalidOperationException("Failed to report comment.");
    }

    public async Task<CommunityTargetAstroBinLinkDto> AddAstroBinLinkAsync(Guid communityTargetId, CommunityTargetAstroBinLinkCreateDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{communityTargetId}/astrobin-links", request);
        // Unlike the comment calls, link creation keeps the server's validation message through
        // EnsureSuccessOrThrowAsync.
        await EnsureSuccessOrThrowAsync(response, "community target image weblink");
        return await response.Content.ReadFromJsonAsync<CommunityTargetAstroBinLinkDto>()
               ?? throw new InvalidOperationException("Failed to add AstroBin link.");
    }

    public async Task<CommunityTargetAstroBinLinkDto> PublishIntegrationPreviewAsync(Guid communityTargetId, PublishIntegrationPreviewToCommunityTargetDto request)
    {
        // Publishing an integration preview answers with the same link DTO type as a manually
        // added link.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{communityTargetId}/integration-previews/publish", request);
        await EnsureSuccessOrThrowAsync(response, "community target integration preview publish");
        return await response.Content.ReadFromJsonAsync<CommunityTargetAstroBinLinkDto>()
               ?? throw new InvalidOperationException("Failed to publish integration preview.");
    }

    public async Task<CommunityTargetAstroBinLinkDto> UpdateAstroBinLinkAsync(Guid astroBinLinkId, CommunityTargetAstroBinLinkUpdateDto request)
    {
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/astrobin-links/{astroBinLinkId}", request);
        // Updates by link id alone. Server error text is preserved for display.
        await EnsureSuccessOrThrowAsync(response, "community target image weblink update");
        return await response.Content.ReadFromJsonAsync<CommunityTargetAstroBinLinkDto>()
               ?? throw new InvalidOperationException("Failed to update AstroBin link.");
    }

    public async Task<CommunityTargetAstroBinLinkDto> SetPreferredAstroBinLinkAsync(Guid astroBinLinkId)
    {
        // The POST has no body, and the link id in the path selects which link becomes preferred.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/astrobin-links/{astroBinLinkId}/preferred", null);
        await EnsureSuccessOrThrowAsync(response, "community target preferred image preview");
        return await response.Content.ReadFromJsonAsync<CommunityTargetAstroBinLinkDto>()
               ?? throw new InvalidOperationException("Failed to update preferred AstroBin link.");
    }

    public async Task<bool> RemoveAstroBinLinkAsync(Guid astroBinLinkId)
    {
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/astrobin-links/{astroBinLinkId}");
        // 404 maps to false, so removing an already removed link does not throw. Other failures
        // throw HttpRequestException.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetFollowSettingsDto> GetMyFollowSettingsAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/{communityTargetId}/follow");
        // No 404 special case here, so a missing target throws instead of returning defaults.
        response.EnsureSuccessStatusCode();
        // A JSON null body falls back to a new settings object with only CommunityTargetId set and
        // every other property at its type default, so the result is never null.
        CommunityTargetFollowSettingsDto settings = await response.Content.ReadFromJsonAsync<CommunityTargetFollowSettingsDto>()
                                                    ?? new CommunityTargetFollowSettingsDto { CommunityTargetId = communityTargetId };
        return settings;
    }

    public async Task<CommunityTargetFollowSettingsDto> UpsertMyFollowSettingsAsync(Guid communityTargetId, CommunityTargetFollowSettingsDto request)
    {
        // The full settings object is sent with PUT, so the caller should send every field it
        // wants kept, not just the changed ones.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{communityTargetId}/follow", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetFollowSettingsDto>()
               ?? throw new InvalidOperationException("Failed to update follow settings.");
    }

    public async Task<CommunityTargetCollaborationHubDto> GetMyCollaborationHubAsync()
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/collaboration/hub");
        await EnsureSuccessOrThrowAsync(response, "community collaboration hub");
        // A null body yields an empty hub object rather than an exception, matching the
        // get-settings fallback above.
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationHubDto>()
               ?? new CommunityTargetCollaborationHubDto();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> GetCollaborationProjectByCommunityTargetIdAsync(Guid communityTargetId)
    {
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/{communityTargetId}/collaboration-project");
        // null here means the server answered 404 for this community target's project.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community collaboration project");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityDirectMessageThreadDto> CreateDirectMessageThreadAsync(CommunityDirectMessageThreadCreateDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/messages/threads", request);
        // Starting a thread throws HttpRequestException on failure, so any server-side reason text
        // is not shown.
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityDirectMessageThreadDto>()
               ?? throw new InvalidOperationException("Failed to start conversation.");
    }

    public async Task<CommunityDirectMessageDto> SendDirectMessageAsync(Guid threadId, CommunityDirectMessageSendDto request)
    {
        // The thread id goes in the path and the message content in the JSON body.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/messages/threads/{threadId}/messages", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityDirectMessageDto>()
               ?? throw new InvalidOperationException("Failed to send message.");
    }

    public async Task<bool> MarkDirectMessageThreadReadAsync(Guid threadId)
    {
        // PUT with no content. Returns false on 404 and true on any other success.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/messages/threads/{threadId}/read", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityDirectMessageDto> ReportDirectMessageAsync(Guid messageId, CommunityDirectMessageReportCreateDto request)
    {
        // Returns the reported message so the caller can update its display.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/messages/{messageId}/report", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityDirectMessageDto>()
               ?? throw new InvalidOperationException("Failed to report message.");
    }

    public async Task<IReadOnlyList<CommunityDirectMessageModerationItemDto>> GetReportedDirectMessagesForModerationAsync(int take = 200)
    {
        // take is passed through unclamped, unlike the user lookups, so any range checking is left
        // to the server.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/admin/messages?take={take}");
        await EnsureSuccessOrThrowAsync(response, "community direct message moderation");
        return await response.Content.ReadFromJsonAsync<List<CommunityDirectMessageModerationItemDto>>() ?? [];
    }

    public async Task<CommunityDirectMessageModerationItemDto> ModerateDirectMessageAsync(Guid messageId, CommunityDirectMessageModerationDto request)
    {
        // The moderation decision goes in the JSON body. The returned item reflects the message
        // after moderation.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/admin/messages/{messageId}", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityDirectMessageModerationItemDto>()
               ?? throw new InvalidOperationException("Failed to moderate message.");
    }

    public async Task<CommunityGroupChatDto> GetCircleChatAsync(Guid circleId, int pageNumber = 1, int pageSize = 25)
    {
        // pageNumber and pageSize go to the server unchanged, with defaults of the first page and
        // 25 messages.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/collaboration/circles/{circleId}/chat?pageNumber={pageNumber}&pageSize={pageSize}");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CommunityGroupChatDto>()
               ?? throw new InvalidOperationException("Failed to load group chat.");
    }

    public async Task<CommunityGroupChatMessageDto> SendCircleChatMessageAsync(Guid circleId, CommunityGroupChatSendDto request)
    {
        // Returns the stored message DTO rather than echoing the request, so the caller can append
        // what the server saved.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration/circles/{circleId}/chat/messages", request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CommunityGroupChatMessageDto>()
               ?? throw new InvalidOperationException("Failed to send group chat message.");
    }

    public async Task<bool> MarkCircleChatReadAsync(Guid circleId)
    {
        // PUT with no content. false means the circle was not found.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/collaboration/circles/{circleId}/chat/read", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<bool> MarkCircleChatUnreadAsync(Guid circleId)
    {
        // The inverse of the read call, with the same 404-to-false rule.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/collaboration/circles/{circleId}/chat/unread", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityGroupChatDto> GetCollaborationProjectChatAsync(Guid collaborationProjectId, int pageNumber = 1, int pageSize = 25)
    {
        // Same paging contract as circle chat, but keyed by collaboration project id and using the
        // "collaboration-project" path root.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/chat?pageNumber={pageNumber}&pageSize={pageSize}");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CommunityGroupChatDto>()
               ?? throw new InvalidOperationException("Failed to load project chat.");
    }

    public async Task<CommunityGroupChatMessageDto> SendCollaborationProjectChatMessageAsync(Guid collaborationProjectId, CommunityGroupChatSendDto request)
    {
        // Sends to the project chat. Failures throw HttpRequestException.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/chat/messages", request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CommunityGroupChatMessageDto>()
               ?? throw new InvalidOperationException("Failed to send project chat message.");
    }

    public async Task<bool> MarkCollaborationProjectChatReadAsync(Guid collaborationProjectId)
    {
        // Marks the project chat read, with 404 mapped to false.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/chat/read", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<bool> MarkCollaborationProjectChatUnreadAsync(Guid collaborationProjectId)
    {
        // Marks the project chat unread, with 404 mapped to false.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/chat/unread", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetCollaborationCircleDto> CreateCollaborationCircleAsync(CommunityTargetCollaborationCircleUpsertDto request)
    {
        // The same upsert DTO serves create and update. POST to the collection creates a new
        // circle.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration/circles", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleDto>()
               ?? throw new InvalidOperationException("Failed to create collaboration group.");
    }

    public async Task<CommunityTargetCollaborationCircleDto> UpdateCollaborationCircleAsync(Guid circleId, CommunityTargetCollaborationCircleUpsertDto request)
    {
        // PUT to the circle's own path updates it in place.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration/circles/{circleId}", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleDto>()
               ?? throw new InvalidOperationException("Failed to update collaboration group.");
    }

    public async Task<bool> DeleteCollaborationCircleAsync(Guid circleId)
    {
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/collaboration/circles/{circleId}");
        // 404 returns false. Other failures keep the server's message, which differs from member
        // removal below.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        await EnsureSuccessOrThrowAsync(response, "delete collaboration group");
        return true;
    }

    public async Task<CommunityTargetCollaborationCircleMemberDto> InviteUserToCollaborationCircleAsync(Guid circleId, CommunityTargetCollaborationCircleInviteDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration/circles/{circleId}/members", request);
        // Invite failures keep the server's reason text, which lets the caller show it to the
        // user.
        await EnsureSuccessOrThrowAsync(response, "community group invite");

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleMemberDto>()
               ?? throw new InvalidOperationException("Failed to invite user to collaboration group.");
    }

    public async Task<CommunityTargetCollaborationCircleDto> JoinCollaborationCircleByInviteCodeAsync(string inviteCode)
    {
        // The invite code is escaped into a path segment, so reserved characters in a code do not
        // split the path.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/collaboration/circles/join/{Uri.EscapeDataString(inviteCode)}", null);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleDto>()
               ?? throw new InvalidOperationException("Failed to join collaboration group.");
    }

    public async Task<CommunityTargetCollaborationCircleMemberDto> RespondToCollaborationCircleInviteAsync(Guid circleId,
        CommunityTargetCollaborationCircleDecisionDto request)
    {
        // "members/me" addresses the calling user's own membership, so no user id is sent.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration/circles/{circleId}/members/me", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleMemberDto>()
               ?? throw new InvalidOperationException("Failed to update collaboration group invitation.");
    }

    public async Task<CommunityTargetCollaborationCircleMemberDto> UpdateCollaborationCircleMemberRoleAsync(Guid circleId, Guid userId,
        CommunityTargetCollaborationCircleMemberRoleUpdateDto request)
    {
        // The target member's id is in the path and the new role is in the body.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration/circles/{circleId}/members/{userId}/role", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationCircleMemberDto>()
               ?? throw new InvalidOperationException("Failed to update collaboration group member role.");
    }

    public async Task<bool> RemoveUserFromCollaborationCircleAsync(Guid circleId, Guid userId)
    {
        // 404 maps to false. Any other failure throws HttpRequestException.
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/collaboration/circles/{circleId}/members/{userId}");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetTrustedCollaboratorDto> AddTrustedCollaboratorAsync(Guid applicationId)
    {
        // Keyed by a collaboration application id, unlike the by-user variant below that takes a
        // user id.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/collaboration/trusted-collaborators/{applicationId}", null);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetTrustedCollaboratorDto>()
               ?? throw new InvalidOperationException("Failed to add trusted collaborator.");
    }

    public async Task<CommunityTargetTrustedCollaboratorDto> AddTrustedCollaboratorByUserAsync(Guid collaboratorUserId)
    {
        // POST with no body. The collaborator's user id in the path is the only input.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/collaboration/trusted-collaborators/users/{collaboratorUserId}", null);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetTrustedCollaboratorDto>()
               ?? throw new InvalidOperationException("Failed to trust collaborator.");
    }

    public async Task<bool> RemoveTrustedCollaboratorAsync(Guid collaboratorUserId)
    {
        // Removal goes by collaborator user id even when trust was granted through an application
        // id.
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/collaboration/trusted-collaborators/{collaboratorUserId}");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetCollaborationProjectDto?> UpsertCollaborationProjectAsync(Guid communityTargetId, CommunityTargetCollaborationProjectUpsertDto request)
    {
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{communityTargetId}/collaboration-project", request);
        // Unlike the scheduled-target upsert, a 404 here returns null instead of throwing.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community collaboration project");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> InviteUserToCollaborationProjectAsync(Guid collaborationProjectId, CommunityTargetCollaborationProjectInviteDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration/projects/{collaborationProjectId}/invites", request);
        // 404 maps to null. The result is the whole project DTO, not a single invite.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration project invite");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> JoinCollaborationProjectByInviteCodeAsync(string inviteCode)
    {
        // Same escaping as circle joins. An unknown code that yields 404 returns null.
        HttpResponseMessage response = await _httpClient.PostAsync($"{BaseUrl}/collaboration/projects/join/{Uri.EscapeDataString(inviteCode)}", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration project join");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> RespondToCollaborationProjectInviteAsync(
        Guid collaborationProjectId,
        CommunityTargetCollaborationProjectInviteDecisionDto request)
    {
        // Accepting or declining is carried in the request body. 404 maps to null.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration/projects/{collaborationProjectId}/invite-response", request);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration project invite response");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetDto?> SetCollaborationSearchStatusAsync(Guid communityTargetId, bool isOpen)
    {
        // bool.ToString gives "True" or "False", so the value is lowercased to send "isOpen=true"
        // or "isOpen=false".
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/{communityTargetId}/collaboration-search-status?isOpen={isOpen.ToString().ToLowerInvariant()}", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "community target collaboration search toggle");
        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> AssignMyCollaborationSchedulerTargetAsync(
        Guid communityTargetId,
        CommunityTargetCollaborationSetupAssignmentDto request)
    {
        // Assigns the caller's own scheduler target to the project. The result is the updated
        // project, or null on 404.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/{communityTargetId}/collaboration-project/my-scheduler-target", request);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration scheduler target assignment");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationApplicationDto> ApplyToCollaborationProjectAsync(Guid communityTargetId, CommunityTargetCollaborationApplicationUpsertDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{communityTargetId}/collaboration-project/applications", request);
        // The server's validation message is preserved for display to the applicant.
        await EnsureSuccessOrThrowAsync(response, "collaboration application");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationApplicationDto>()
               ?? throw new InvalidOperationException("Failed to apply to collaboration project.");
    }

    public async Task<bool> WithdrawMyCollaborationApplicationAsync(Guid applicationId)
    {
        // Withdrawal by application id, with 404 mapped to false.
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/collaboration-project/applications/{applicationId}");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;

        response.EnsureSuccessStatusCode();
        return true;
    }

    public async Task<CommunityTargetCollaborationApplicationDto> DecideCollaborationApplicationAsync(
        Guid applicationId,
        CommunityTargetCollaborationApplicationDecisionDto request)
    {
        // The decision goes in the request body. Failures keep the server's reason text.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration-project/applications/{applicationId}", request);
        await EnsureSuccessOrThrowAsync(response, "collaboration application decision");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationApplicationDto>()
               ?? throw new InvalidOperationException("Failed to update collaboration application.");
    }

    public async Task<CommunityTargetCollaborationProjectDto?> RemoveCollaborationProjectMemberAsync(Guid collaborationProjectId, Guid memberUserId)
    {
        // Returns the updated project after removal, or null on 404, rather than a bool.
        HttpResponseMessage response = await _httpClient.DeleteAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/members/{memberUserId}");
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration project member removal");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationProjectDto?> UpdateCollaborationProjectMemberAdminAsync(
        Guid collaborationProjectId,
        Guid memberUserId,
        bool isProjectAdmin)
    {
        // The flag is lowercased for the query as in the search-status call, so
        // "isProjectAdmin=true" or "isProjectAdmin=false" is sent.
        HttpResponseMessage response = await _httpClient.PutAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/members/{memberUserId}/admin?isProjectAdmin={isProjectAdmin.ToString().ToLowerInvariant()}", null);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        await EnsureSuccessOrThrowAsync(response, "collaboration project member admin update");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationProjectDto>();
    }

    public async Task<CommunityTargetCollaborationReviewDto> UpsertCollaborationReviewAsync(Guid collaborationProjectId, CommunityTargetCollaborationReviewUpsertDto request)
    {
        // PUT makes the review an upsert for this project. Failures throw HttpRequestException
        // without the body text.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/collaboration-project/{collaborationProjectId}/reviews", request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationReviewDto>()
               ?? throw new InvalidOperationException("Failed to save collaboration review.");
    }

    public async Task<CommunityTargetCollaborationReviewDto> ReportCollaborationReviewAsync(
        Guid reviewId,
        CommunityTargetCollaborationReviewReportCreateDto request)
    {
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/collaboration-project/reviews/{reviewId}/report", request);
        // Report failures keep the server's message, which differs from the review upsert above.
        await EnsureSuccessOrThrowAsync(response, "collaboration review report");
        return await response.Content.ReadFromJsonAsync<CommunityTargetCollaborationReviewDto>()
               ?? throw new InvalidOperationException("Failed to report collaboration review.");
    }

    public async Task<IEnumerable<TargetListItemDto>> CopyToTargetListsAsync(Guid communityTargetId, CopyCommunityTargetRequestDto request)
    {
        // The request body says which lists to copy into. The created list items come back, and a
        // null body gives an empty sequence.
        HttpResponseMessage response = await _httpClient.PostAsJsonAsync($"{BaseUrl}/{communityTargetId}/copy-to-target-lists", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<List<TargetListItemDto>>() ?? [];
    }

    public async Task<IReadOnlyList<CommunityTargetCommentDto>> GetCommentsForModerationAsync(int take = 200)
    {
        // take defaults to 200 and is sent unchecked.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/admin/comments?take={take}");
        await EnsureSuccessOrThrowAsync(response, "community comment moderation");
        return await response.Content.ReadFromJsonAsync<List<CommunityTargetCommentDto>>() ?? [];
    }

    public async Task<CommunityTargetCommentDto> ModerateCommentAsync(Guid commentId, CommunityTargetCommentModerationDto request)
    {
        // The moderation decision goes in the body. The updated comment is returned.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/admin/comments/{commentId}", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetCommentDto>()
               ?? throw new InvalidOperationException("Failed to moderate comment.");
    }

    public async Task<IReadOnlyList<CommunityTargetAstroBinLinkDto>> GetAstroBinLinksForModerationAsync(int take = 200)
    {
        // Lists links awaiting moderation, with the server's text kept on failure.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/admin/astrobin-links?take={take}");
        await EnsureSuccessOrThrowAsync(response, "community AstroBin moderation");
        return await response.Content.ReadFromJsonAsync<List<CommunityTargetAstroBinLinkDto>>() ?? [];
    }

    public async Task<CommunityTargetAstroBinLinkDto> ModerateAstroBinLinkAsync(Guid astroBinLinkId, CommunityTargetAstroBinLinkModerationDto request)
    {
        // PUT moderation for a single link by id.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/admin/astrobin-links/{astroBinLinkId}", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetAstroBinLinkDto>()
               ?? throw new InvalidOperationException("Failed to moderate AstroBin link.");
    }

    public async Task<IReadOnlyList<CommunityTargetAdminCurationCandidateDto>> GetAdminCurationCandidatesAsync(int take = 100)
    {
        // Unlike the other admin list calls, this one uses EnsureSuccessStatusCode, so server
        // error text is not surfaced.
        HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/admin/curation-candidates?take={take}");
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<CommunityTargetAdminCurationCandidateDto>>() ?? [];
    }

    public async Task<CommunityTargetDto> UpdateAdminCurationAsync(Guid communityTargetId, CommunityTargetAdminCurationUpdateDto request)
    {
        // Curation changes return the full community target DTO.
        HttpResponseMessage response = await _httpClient.PutAsJsonAsync($"{BaseUrl}/admin/community-targets/{communityTargetId}/curation", request);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CommunityTargetDto>()
               ?? throw new InvalidOperationException("Failed to update curation.");
    }

    /// <summary>
    /// Shared by the range filters of the search query. A null value adds nothing, so the server
    /// applies no bound for that filter.
    /// </summary>
    private static void AddNullableDouble(List<string> query, string name, double? value)
    {
        if (!value.HasValue)
            return;

        // InvariantCulture keeps the decimal point stable, so 12.5 is always sent as "12.5" and
        // never as "12,5". The name is not escaped, so callers pass fixed ASCII names.
        query.Add($"{name}={value.Value.ToString(CultureInfo.InvariantCulture)}");
    }

    private async Task<CommunityTargetSearchResponseDto> ParseCommunityTargetSearchResponseAsync(
        string responseText,
        CommunityTargetSearchRequestDto request,
        string querySuffix)
    {
        using JsonDocument document = JsonDocument.Parse(responseText);
        // The using declaration keeps the document alive until this awaited call finishes. The
        // root element stays valid through the nested parse, including the count request.
        return await ParseCommunityTargetSearchResponseElementAsync(document.RootElement, request, querySuffix);
    }

    private async Task<CommunityTargetSearchResponseDto> ParseCommunityTargetSearchResponseElementAsync(
        JsonElement rootElement,
        CommunityTargetSearchRequestDto request,
        string querySuffix)
    {
        // Web defaults mean camelCase names, case-insensitive property matching and numbers
        // accepted from JSON strings.
        JsonSerializerOptions jsonOptions = new(JsonSerializerDefaults.Web);

        switch (rootElement.ValueKind)
        {
            // A bare array carries no total, so the items are wrapped and a total is found
            // separately.
            case JsonValueKind.Array:
                List<CommunityTargetDto>? legacyItems = JsonSerializer.Deserialize<List<CommunityTargetDto>>(rootElement.GetRawText(), jsonOptions);
                return await WrapLegacyItemsAsync(legacyItems, request, querySuffix);
            // A wrapper object is parsed without any further request.
            case JsonValueKind.Object:
                return ParseCommunityTargetSearchResponseObject(rootElement, jsonOptions);
            // A JSON string is treated as JSON encoded twice. Its content is parsed again, and
            // each extra layer of string encoding is unwrapped by another pass through this
            // method.
            case JsonValueKind.String:
                string? embeddedJson = rootElement.GetString();
                return await ParseEmbeddedCommunityTargetSearchResponseAsync(embeddedJson, request, querySuffix);
            default:
                // Numbers, booleans and JSON null land here. SearchPublicCommunityTargetsAsync
                // turns the resulting JsonException into InvalidOperationException.
                throw new JsonException($"Unsupported community target search response shape: {rootElement.ValueKind}.");
        }
    }

    private static CommunityTargetSearchResponseDto ParseCommunityTargetSearchResponseObject(
        JsonElement rootElement,
        JsonSerializerOptions jsonOptions)
    {
        // Typed deserialization comes first, and it is returned as-is whenever it produces a
        // non-null Items collection.
        CommunityTargetSearchResponseDto? parsedResponse = JsonSerializer.Deserialize<CommunityTargetSearchResponseDto>(rootElement.GetRawText(), jsonOptions);
        if (parsedResponse?.Items is not null)
            return parsedResponse;

        // Fallback: the "items" property is matched in any letter case and must be an array.
        // Otherwise the shape is rejected below.
        if (TryGetPropertyIgnoreCase(rootElement, "items", out JsonElement itemsElement) &&
            itemsElement.ValueKind == JsonValueKind.Array)
        {
            List<CommunityTargetDto> items = JsonSerializer.Deserialize<List<CommunityTargetDto>>(itemsElement.GetRawText(), jsonOptions) ?? [];
            // The total defaults to the number of items read. For example, 3 items with no
            // totalCount give TotalCount 3.
            int totalCount = items.Count;
            // totalCount is used only when it is a JSON number that fits in Int32. A string, null,
            // or a value like 2.5 keeps the item-count default.
            if (TryGetPropertyIgnoreCase(rootElement, "totalCount", out JsonElement totalCountElement) &&
                totalCountElement.ValueKind == JsonValueKind.Number &&
                totalCountElement.TryGetInt32(out int parsedTotal))
            {
                totalCount = parsedTotal;
            }

            return new CommunityTargetSearchResponseDto
            {
                Items = items,
                TotalCount = totalCount
            };
        }

        // An object with no items array is an unsupported shape and is reported through the same
        // exception type as other parse failures.
        throw new JsonException("Community target search response object did not contain an items array.");
    }

    private async Task<CommunityTargetSearchResponseDto> ParseEmbeddedCommunityTargetSearchResponseAsync(
        string? embeddedJson,
        CommunityTargetSearchRequestDto request,
        string querySuffix)
    {
        // A blank embedded string counts as an empty result, matching the empty-body rule in the
        // public search.
        if (string.IsNullOrWhiteSpace(embeddedJson))
            return new CommunityTargetSearchResponseDto();

        using JsonDocument embeddedDocument = JsonDocument.Parse(embeddedJson);
        // Malformed inner JSON throws JsonException from Parse, which the search method wraps.
        return await ParseCommunityTargetSearchResponseElementAsync(embeddedDocument.RootElement, request, querySuffix);
    }

    private async Task<CommunityTargetSearchResponseDto> WrapLegacyItemsAsync(
        List<CommunityTargetDto>? items,
        CommunityTargetSearchRequestDto request,
        string querySuffix)
    {
        // A JSON null array is treated as zero items.
        List<CommunityTargetDto> safeItems = items ?? [];
        // The count request uses the same filters. null means no usable count, never an error.
        int? totalCount = await TryGetLegacyTotalCountAsync(querySuffix);
        if (!totalCount.HasValue)
        {
            totalCount = safeItems.Count;

            // Without a count, a full page may hide more results, so allow at least one extra page.
            if (safeItems.Count > 0 &&
                request.Take > 0 &&
                safeItems.Count >= request.Take)
            {
                // Example: Skip 40, Take 20 and a full page of 20 items give max(20, 40 + 20 + 1)
                // = 61, so a pager offers one more page. A short page of 12 items keeps TotalCount
                // at 12.
                totalCount = Math.Max(totalCount.Value, request.Skip + safeItems.Count + 1);
            }
        }

        return new CommunityTargetSearchResponseDto
        {
            Items = safeItems,
            TotalCount = totalCount.Value
        };
    }

    private async Task<int?> TryGetLegacyTotalCountAsync(string querySuffix)
    {
        try
        {
            // The same suffix is sent to the count path, so skip and take go along with the
            // filters.
            HttpResponseMessage response = await _httpClient.GetAsync($"{BaseUrl}/public/count{querySuffix}");
            // Any non-success status gives null, and the caller falls back to its estimate without
            // throwing.
            if (!response.IsSuccessStatusCode)
                return null;

            string? responseText = await response.Content.ReadAsStringAsync();
            // A blank count body also gives null rather than zero, so it never reads as "no
            // results".
            if (string.IsNullOrWhiteSpace(responseText))
                return null;

            using JsonDocument document = JsonDocument.Parse(responseText);
            switch (document.RootElement.ValueKind)
            {
                case JsonValueKind.Number:
                    // A bare number counts only if it fits in Int32. For example, 42 gives 42,
                    // while 4.5 gives null.
                    return document.RootElement.TryGetInt32(out int parsedCount) ? parsedCount : null;

                case JsonValueKind.Object:
                    // An object is accepted when it has a numeric totalCount in any letter case.
                    if (TryGetPropertyIgnoreCase(document.RootElement, "totalCount", out JsonElement totalCountElement) &&
                        totalCountElement.ValueKind == JsonValueKind.Number &&
                        totalCountElement.TryGetInt32(out int objectParsedCount))
                    {
                        return objectParsedCount;
                    }

                    return null;

                // Strings, arrays, booleans and JSON null carry no count.
                default:
                    return null;
            }
        }
        catch
        {
            // Missing count should not fail the primary list request.
            return null;
        }
    }

    /// <summary>
    /// Case-insensitive lookup for the hand-parsed shapes. The element must be an object, because
    /// EnumerateObject throws otherwise, and both callers check that first.
    /// </summary>
    private static bool TryGetPropertyIgnoreCase(
        JsonElement element,
        string propertyName,
        out JsonElement value)
    {
        // A linear scan in document order, so the first matching name wins if the payload repeats
        // a property in different letter case.
        foreach (JsonProperty property in element.EnumerateObject())
        {
            // Ordinal ignore-case comparison, so "TotalCount", "totalcount" and "totalCount" all
            // match "totalCount".
            if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        // On a miss, value is the default JsonElement, with ValueKind Undefined. Callers read it
        // only when the method returns true.
        value = default;
        return false;
    }

    /// <summary>
    /// Example: SearchText "M 31", Skip 0, Take 20, SortAscending false and all defaults give
    /// "?searchText=M%2031&amp;skip=0&amp;take=20&amp;sortAscending=false". Pairs appear in the
    /// order they are added below.
    /// </summary>
    private static string BuildPublicCommunitySearchQuerySuffix(CommunityTargetSearchRequestDto request)
    {
        List<string> query = [];

        // Blank text is left out. Non-blank text is escaped but not trimmed, unlike the custom
        // camera filter text below.
        if (!string.IsNullOrWhiteSpace(request.SearchText))
            query.Add($"searchText={Uri.EscapeDataString(request.SearchText)}");

        if (!string.IsNullOrWhiteSpace(request.OwnerUserName))
            query.Add($"ownerUserName={Uri.EscapeDataString(request.OwnerUserName)}");

        // skip, take and sortAscending are added on every call, even at zero or default values. No
        // range check is done here.
        query.Add($"skip={request.Skip}");
        query.Add($"take={request.Take}");
        // Lowercased for the same reason as the other bool query values: bool.ToString yields
        // "True" or "False".
        query.Add($"sortAscending={request.SortAscending.ToString().ToLowerInvariant()}");
        if (!string.IsNullOrWhiteSpace(request.SortField))
            query.Add($"sortField={Uri.EscapeDataString(request.SortField)}");

        // The minimum counts are sent only when set, so an unset minimum leaves the server's
        // default in place.
        if (request.MinUpvotes.HasValue)
            query.Add($"minUpvotes={request.MinUpvotes.Value}");

        if (request.MinComments.HasValue)
            query.Add($"minComments={request.MinComments.Value}");

        if (request.MinAstroBinLinks.HasValue)
            query.Add($"minAstroBinLinks={request.MinAstroBinLinks.Value}");

        // Each flag is sent only when true. An unset flag relies on the server treating an absent
        // key as false.
        if (request.MosaicOnly)
            query.Add("mosaicOnly=true");

        if (request.OnlyOwnTargets)
            query.Add("onlyOwnTargets=true");

        if (request.ExcludeOwnTargets)
            query.Add("excludeOwnTargets=true");

        if (request.FollowedCreatorsOnly)
            query.Add("followedCreatorsOnly=true");
        if (request.FollowedTargetsOnly)
            query.Add("followedTargetsOnly=true");
        if (request.ExcludeTargetsLikelyCoveredByDsoCatalog)
            query.Add("excludeTargetsLikelyCoveredByDsoCatalog=true");
        if (request.OnlyTargetsWithoutDsoLink)
            query.Add("onlyTargetsWithoutDsoLink=true");
        if (request.OpenCollaborationOnly)
            query.Add("openCollaborationOnly=true");
        if (request.ActiveCollaborationProjectsOnly)
            query.Add("activeCollaborationProjectsOnly=true");

        // Each value becomes its own repeated key, as in "objectTypes=a&objectTypes=b". Blank
        // entries are skipped and the rest are escaped.
        foreach (string objectType in request.ObjectTypes.Where(v => !string.IsNullOrWhiteSpace(v)))
            query.Add($"objectTypes={Uri.EscapeDataString(objectType)}");

        foreach (string catalog in request.Catalogs.Where(v => !string.IsNullOrWhiteSpace(v)))
            query.Add($"catalogs={Uri.EscapeDataString(catalog)}");

        // Each enum value is sent by its member name, one repeated "cameraFilters" key per entry.
        // No blank filter applies here.
        foreach (ECameraFilter cameraFilter in request.CameraFilters)
            query.Add($"cameraFilters={Uri.EscapeDataString(cameraFilter.ToString())}");

        if (!string.IsNullOrWhiteSpace(request.CustomCameraFilterText))
            query.Add($"customCameraFilterText={Uri.EscapeDataString(request.CustomCameraFilterText.Trim())}");

        // Magnitude bounds use InvariantCulture so decimals always use a point.
        if (request.MinMagnitude.HasValue)
            query.Add($"minMagnitude={request.MinMagnitude.Value.ToString(CultureInfo.InvariantCulture)}");

        if (request.MaxMagnitude.HasValue)
            query.Add($"maxMagnitude={request.MaxMagnitude.Value.ToString(CultureInfo.InvariantCulture)}");

        // The include-unknown flags are sent only when false, the opposite of the flags above.
        // Absence means unknown values are included.
        if (!request.IncludeUnknownMagnitude)
            query.Add("includeUnknownMagnitude=false");

        // Size bounds follow the same invariant formatting and send-only-if-set rule as magnitude.
        if (request.MinSize.HasValue)
            query.Add($"minSize={request.MinSize.Value.ToString(CultureInfo.InvariantCulture)}");

        if (request.MaxSize.HasValue)
            query.Add($"maxSize={request.MaxSize.Value.ToString(CultureInfo.InvariantCulture)}");

        if (!request.IncludeUnknownSize)
            query.Add("includeUnknownSize=false");

        // The remaining numeric range bounds all go through the helper, which skips unset values
        // and formats set ones with InvariantCulture.
        AddNullableDouble(query, "minRaHours", request.MinRaHours);
        AddNullableDouble(query, "maxRaHours", request.MaxRaHours);
        AddNullableDouble(query, "minDecDegrees", request.MinDecDegrees);
        AddNullableDouble(query, "maxDecDegrees", request.MaxDecDegrees);
        AddNullableDouble(query, "minPixelSizeMicrons", request.MinPixelSizeMicrons);
        AddNullableDouble(query, "maxPixelSizeMicrons", request.MaxPixelSizeMicrons);
        AddNullableDouble(query, "minPixelScaleArcsecPerPixel", request.MinPixelScaleArcsecPerPixel);
        AddNullableDouble(query, "maxPixelScaleArcsecPerPixel", request.MaxPixelScaleArcsecPerPixel);
        AddNullableDouble(query, "minFocalLengthMm", request.MinFocalLengthMm);
        AddNullableDouble(query, "maxFocalLengthMm", request.MaxFocalLengthMm);
        AddNullableDouble(query, "minApertureMm", request.MinApertureMm);
        AddNullableDouble(query, "maxApertureMm", request.MaxApertureMm);
        AddNullableDouble(query, "minSkyPADegrees", request.MinSkyPADegrees);
        AddNullableDouble(query, "maxSkyPADegrees", request.MaxSkyPADegrees);
        AddNullableDouble(query, "minFovWidthArcmin", request.MinFovWidthArcmin);
        AddNullableDouble(query, "maxFovWidthArcmin", request.MaxFovWidthArcmin);
        AddNullableDouble(query, "minApproxLatitude", request.MinApproxLatitude);
        AddNullableDouble(query, "maxApproxLatitude", request.MaxApproxLatitude);
        AddNullableDouble(query, "minApproxLongitude", request.MinApproxLongitude);
        AddNullableDouble(query, "maxApproxLongitude", request.MaxApproxLongitude);

        // Pairs are joined with "&" behind a single leading "?". Because skip, take and
        // sortAscending are always added, the result always starts with "?".
        return query.Count == 0 ? string.Empty : "?" + string.Join("&", query);
    }
}
