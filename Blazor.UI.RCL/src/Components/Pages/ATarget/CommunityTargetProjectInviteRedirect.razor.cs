/*
 * A routed page that joins a collaboration project using the invite code from the URL.
 * OnParametersSetAsync calls the join API once per distinct code, comparing codes
 * case-insensitively. On success it replaces the current history entry with the project's
 * community target page in the collaboration workspace. On failure it shows the exception message
 * and a button that navigates to the collaboration hub. BuildRenderTree shows a joining notice,
 * the error, or only the heading, depending on _isLoading and _errorMessage.
 */
using Blazor.Services.Api.Targets.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.ATarget;
using System;
using System.Threading.Tasks;

namespace Blazor.UI.RCL.Components.Pages.ATarget;

[Route("/targets/community/project/invite/{InviteCode}")]
public class CommunityProjectInviteRedirect : ApplicationComponentBase
{
    private string? _errorMessage;
    /// <summary>
    /// The last invite code a join was attempted for. It lets later parameter sets with the same
    /// code skip the API call.
    /// </summary>
    private string? _handledInviteCode;

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ICommunityTargetApiService CommunityTargetService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppRes> localizer { get; set; } = null!;
    [Parameter]
    public string InviteCode { get; set; }

    /// <summary>
    /// Starts true so the first render, before the join finishes, shows the joining message.
    /// </summary>
    private bool _isLoading = true;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mx-auto max-w-2xl p-4 sm:p-6");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "rounded-2xl border border-slate-200 bg-white p-6 shadow-sm dark:border-slate-800 dark:bg-slate-950");

        __builder.AddMarkupContent(4, "<div class=\"text-lg font-semibold text-slate-950 dark:text-white\">Project Invite</div>");

        // When the page is neither loading nor in error, only the heading is rendered.
        if (_isLoading)
        {
            __builder.AddMarkupContent(5, "<p class=\"mt-2 text-sm text-slate-500 dark:text-slate-400\">Joining collaboration project...</p>");
        }
        else if (!string.IsNullOrWhiteSpace(_errorMessage))
        {
            __builder.OpenElement(6, "p");
            __builder.AddAttribute(7, "class", "mt-2 text-sm text-rose-600 dark:text-rose-300");
            __builder.AddContent(8, _errorMessage);
            __builder.CloseElement();

            __builder.AddMarkupContent(9, "\r\n            ");
            __builder.OpenElement(10, "button");
            __builder.AddAttribute(11, "type", "button");
            __builder.AddAttribute(12, "class", "mt-4 rounded-xl border border-slate-300 px-4 py-2 text-sm font-medium text-slate-700 hover:bg-slate-50 dark:border-slate-700 dark:text-slate-200 dark:hover:bg-slate-900");
            __builder.AddAttribute(13, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new System.Action(OpenCollaborationHub)));
            __builder.AddMarkupContent(14, "\r\n                Open collaboration hub\r\n            ");
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    #region Methods

    private void OpenCollaborationHub()
    {
        NavigationManager.NavigateTo("/targets/community/collaboration");
    }

    protected override async Task OnParametersSetAsync()
    {
        // A repeat code is matched case-insensitively, e.g. "AbC" after "abc". In that case the
        // previous error is kept so it stays visible. An empty or whitespace code sets the
        // incomplete-link message instead.
        if (string.IsNullOrWhiteSpace(InviteCode) ||
            string.Equals(_handledInviteCode, InviteCode, StringComparison.OrdinalIgnoreCase))
        {
            _isLoading = false;
            _errorMessage = string.IsNullOrWhiteSpace(InviteCode)
                ? "This project invite link is incomplete."
                : _errorMessage;
            return;
        }

        _handledInviteCode = InviteCode;
        _isLoading = true;
        _errorMessage = null;

        try
        {
            var project = await CommunityTargetService.JoinCollaborationProjectByInviteCodeAsync(InviteCode);
            // An empty target id is turned into an exception so that the catch block reports it
            // like any API failure.
            if (project?.CommunityTargetId == Guid.Empty)
            {
                throw new InvalidOperationException("This project invite could not be opened.");
            }

            // replace: true swaps the invite URL out of the history, so going back does not reopen
            // the invite page and join again.
            NavigationManager.NavigateTo(
                $"/targets/community/{project.CommunityTargetId}?workspace=collaboration",
                replace: true);
        }
        catch (Exception ex)
        {
            // Any exception's message is shown as-is. On success _isLoading stays true, because
            // the page navigates away.
            _errorMessage = ex.Message;
            _isLoading = false;
        }
    }

    #endregion
}
