/*
 * Blazor settings page that lists the available tutorials with each one's stored progress and lets
 * the user start, replay or reset one tutorial, or reset them all. Every action first calls the
 * tutorial service and then reloads the whole list through LoadTutorials, so what is shown always
 * reflects the service's state after the change. LoadTutorials sets isLoading at the start and
 * clears it in its finally block before asking for a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Blazor.Services.View.Helper;
using Blazor.UI.RCL.Services;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.LocalizationResources;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.Settings
{
    public partial class TutorialSettings : ApplicationComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private ITutorialService TutorialService { get; set; }
        [Inject] private IStringLocalizer<AppRes> localizer { get; set; }

        private List<Tutorial> tutorials;
        /// <summary>
        /// Keyed by tutorial Id; a tutorial whose progress came back null gets no entry, so lookups
        /// must allow a missing key.
        /// </summary>
        private Dictionary<string, TutorialProgress> tutorialProgress = new();
        private bool isLoading = true;
        
        // Preferences
        private bool autoStartTutorials = true;
        private bool showContextualHints = true;
        private bool showFeatureCallouts = true;

        protected override async Task OnInitializedAsync()
        {
            // Tutorials are loaded first, then preferences.
            await LoadTutorials();
            await LoadPreferences();
        }

        private async Task LoadTutorials()
        {
            try
            {
                isLoading = true;
                tutorials = await TutorialService.GetAvailableTutorialsAsync();
                
                // Load progress for each tutorial
                tutorialProgress.Clear();
                // A null list from the service leaves the progress map empty.
                if (tutorials != null)
                {
                    foreach (var tutorial in tutorials)
                    {
                        // One awaited call per tutorial, in sequence, so ten tutorials mean ten
                        // round trips before the list is shown.
                        var progress = await TutorialService.GetTutorialProgressAsync(tutorial.Id);
                        if (progress != null)
                        {
                            tutorialProgress[tutorial.Id] = progress;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The error is only written to the console; tutorials and the progress map keep
                // whatever was assigned before the exception.
                System.Console.WriteLine($"Error loading tutorials: {ex.Message}");
            }
            finally
            {
                isLoading = false;
                // Called in finally so the page re-renders on failure as well as on success.
                StateHasChanged();
            }
        }

        private async Task LoadPreferences()
        {
        }

        private async Task StartTutorial(string tutorialId)
        {
            await TutorialService.StartTutorialAsync(tutorialId);
            await LoadTutorials();
        }

        private async Task ReplayTutorial(string tutorialId)
        {
            // Resetting before starting makes the replay begin without the earlier stored
            // progress.
            await TutorialService.ResetTutorialAsync(tutorialId);
            await TutorialService.StartTutorialAsync(tutorialId);
            await LoadTutorials();
        }

        private async Task ResetTutorial(string tutorialId)
        {
            await TutorialService.ResetTutorialAsync(tutorialId);
            await LoadTutorials();
        }

        private async Task ResetAllTutorials()
        {
            // Uses the browser's confirm dialog, which returns false when the user cancels, so
            // nothing is reset.
            var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", 
                localizer["TutorialSettings_ResetAllConfirm"].Value);
            
            if (confirmed)
            {
                await TutorialService.ResetAllTutorialsAsync();
                await LoadTutorials();
            }
        }

        private string GetTutorialTypeText(TutorialType type)
        {
            return type switch
            {
                TutorialType.GuidedTour => localizer["TutorialType_GuidedTour"],
                TutorialType.ContextualHint => localizer["TutorialType_ContextualHint"],
                TutorialType.FeatureCallout => localizer["TutorialType_FeatureCallout"],
                TutorialType.Tooltip => localizer["TutorialType_Tooltip"],
                TutorialType.Modal => localizer["TutorialType_Modal"],
                _ => type.ToString()
            };
        }
    }
}
