/*
 * Renders an admin-only page for editing SMTP email settings and sending a test message, building
 * the Blazor render tree by hand instead of from Razor markup. On initialization the settings are
 * fetched from the email configuration service and copied into an editable DTO that the form
 * inputs bind to. Saving sends that DTO back and replaces the displayed configuration with the
 * service's reply. The test card reads only the displayed configuration, so it stays locked until
 * the service reports the settings as configured. Loading, saving and testing flags drive spinners
 * and disabled buttons while each call is pending.
 */
using System.Linq.Expressions;
using Blazor.Services.Api.Admin.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Admin;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Inputs;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin
{
    /// <summary>
    /// Component page for admin email configuration settings.
    /// Allows administrators to configure SMTP settings for sending emails.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Route("/admin/email")]
    public class AdminEmailSettings : ApplicationComponentBase
    {
        /// <summary>
        /// Rendered verbatim as raw markup inside the instructions card, so any edit must stay
        /// well-formed HTML.
        /// </summary>
        private const string SetupInstructionsMarkup =
            "<ol class=\"setup-instructions\"><li>Go to your Google Account settings: <a href=\"https://myaccount.google.com/security\" target=\"_blank\">myaccount.google.com/security</a></li>\r\n" +
            "                    <li>Enable 2-Step Verification if not already enabled</li>\r\n" +
            "                    <li>Go to \"App passwords\" (search for it in the security settings)</li>\r\n" +
            "                    <li>Generate a new app password for \"Mail\" on \"Windows Computer\"</li>\r\n" +
            "                    <li>Copy the 16-character password and paste it in the Password field above</li>\r\n" +
            "                    <li>Use your full Gmail address as both Sender Email and Username</li>\r\n" +
            "                    <li>Keep SMTP Server as <code>smtp.gmail.com</code> and Port as <code>587</code></li></ol>";

        /// <summary>
        /// Page CSS emitted after the container as a raw style element. Below 600px the two-column
        /// form grid collapses to one column, and the checkbox row spans just that column.
        /// </summary>
        private const string PageStyles =
            "<style>\r\n" +
            "    .admin-container {\r\n        max-width: 800px;\r\n        margin: 0 auto;\r\n        padding: 20px;\r\n    }\r\n    \r\n" +
            "    .form-grid {\r\n        display: grid;\r\n        grid-template-columns: repeat(2, 1fr);\r\n        gap: 20px;\r\n    }\r\n    \r\n" +
            "    .form-group {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 5px;\r\n    }\r\n    \r\n" +
            "    .form-group label {\r\n        font-weight: 500;\r\n        color: #333;\r\n    }\r\n    \r\n" +
            "    .checkbox-group {\r\n        grid-column: span 2;\r\n        flex-direction: row;\r\n        align-items: center;\r\n    }\r\n    \r\n" +
            "    .button-group {\r\n        margin-top: 20px;\r\n        display: flex;\r\n        gap: 10px;\r\n    }\r\n    \r\n" +
            "    .loading-spinner {\r\n        padding: 40px;\r\n        text-align: center;\r\n        color: #666;\r\n    }\r\n    \r\n" +
            "    .setup-instructions {\r\n        padding-left: 20px;\r\n    }\r\n    \r\n" +
            "    .setup-instructions li {\r\n        margin-bottom: 10px;\r\n    }\r\n    \r\n" +
            "    .setup-instructions code {\r\n        background: #f4f4f4;\r\n        padding: 2px 6px;\r\n        border-radius: 3px;\r\n    }\r\n    \r\n" +
            "    .e-card-header-caption {\r\n        padding: 1rem 1.25rem;\r\n    }\r\n    \r\n" +
            "    .e-card-header-title {\r\n        font-size: 1.25rem;\r\n        font-weight: 500;\r\n    }\r\n    \r\n" +
            "    .e-card-content {\r\n        padding: 1.25rem;\r\n    }\r\n    \r\n" +
            "    @media (max-width: 600px) {\r\n        .form-grid {\r\n            grid-template-columns: 1fr;\r\n        }\r\n        \r\n" +
            "        .checkbox-group {\r\n            grid-column: span 1;\r\n        }\r\n    }\r\n" +
            "</style>";

        [Inject] private ILogger<AdminEmailSettings> Logger { get; set; } = null!;
        /// <summary>
        /// Supplies the three remote calls the page makes: fetching, updating and testing the
        /// configuration.
        /// </summary>
        [Inject] private IEmailConfigurationApiService EmailService { get; set; } = null!;
        [Inject] private IStringLocalizer<AppRes> localizer {get;set;} = default!;

        /// <summary>
        /// Starts true so the first render, which happens before the initial fetch completes, shows
        /// the loading message instead of an empty form.
        /// </summary>
        private bool _isLoading = true;
        private bool _isSaving;
        private bool _isTesting;
        /// <summary>
        /// Chooses the success or danger style for _saveMessage and is only read while that message
        /// is non-empty.
        /// </summary>
        private bool _saveSuccess;
        private string _saveMessage = string.Empty;
        private string _testEmail = string.Empty;
        /// <summary>
        /// Null until a test has run. A call that throws is stored as a result with Success false
        /// rather than left null.
        /// </summary>
        private TestEmailResultDto? _testResult;
        /// <summary>
        /// Editable copy bound two-way to the form inputs. User edits change only this object until
        /// a save sends it.
        /// </summary>
        private UpdateEmailConfigurationDto _config = new();
        /// <summary>
        /// Last configuration returned by the service. It is null when the fetch failed or returned
        /// nothing, which keeps the test card in its not-configured state.
        /// </summary>
        private EmailConfigurationDto? _displayConfig;

        /// <summary>
        /// Sequence numbers are fixed per call site so the diff can match frames between renders.
        /// Each child-content fragment has its own frame scope, so numbers reused inside the card
        /// render methods don't clash with the ones here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "admin-container");
            builder.AddMarkupContent(2, "<h3>Email Configuration</h3>\r\n    ");
            builder.AddMarkupContent(3, "<p class=\"text-muted\">Configure SMTP settings for sending night reports and notifications.</p>");

            // While loading, the cards are not rendered at all, so the inputs first appear already
            // holding the fetched values.
            if (_isLoading)
            {
                builder.AddMarkupContent(4, "<div class=\"loading-spinner\"><span class=\"spinner-border spinner-border-sm\"></span> Loading configuration...\r\n        </div>");
            }
            else
            {
                // Each card body is a method group cast to RenderFragment, so the SMTP, test and
                // instructions render methods each run inside their own card's child content.
                builder.OpenComponent<SfCard>(5);
                builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderSmtpCard);
                builder.CloseComponent();

                builder.OpenComponent<SfCard>(100);
                builder.AddComponentParameter(101, "style", "margin-top: 20px;");
                builder.AddAttribute(102, "ChildContent", (RenderFragment)RenderTestCard);
                builder.CloseComponent();

                builder.OpenComponent<SfCard>(143);
                builder.AddComponentParameter(144, "style", "margin-top: 20px;");
                builder.AddAttribute(145, "ChildContent", (RenderFragment)RenderInstructionsCard);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.AddMarkupContent(153, "\r\n\r\n");
            // Appended after the closing container div, at the same level, so the styles apply to
            // the whole page.
            builder.AddMarkupContent(154, PageStyles);
        }

        /// <summary>
        /// Shared by the three cards. The title is concatenated into raw markup rather than added
        /// as text, so callers pass fixed literal titles.
        /// </summary>
        private static void RenderCardHeader(RenderTreeBuilder builder, string title)
        {
            builder.OpenComponent<CardHeader>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                header.AddMarkupContent(0, "<div class=\"e-card-header-caption\"><div class=\"e-card-header-title\">" + title + "</div></div>")));
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n            ");
        }

        private void RenderSmtpCard(RenderTreeBuilder builder)
        {
            RenderCardHeader(builder, "SMTP Settings");
            builder.OpenComponent<CardContent>(11);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)RenderSmtpForm);
            builder.CloseComponent();
        }

        private void RenderSmtpForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-grid");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "form-group");
            builder.AddMarkupContent(17, "<label>SMTP Server</label>\r\n                        ");
            // AddBoundTextBox claims six sequence numbers starting at the one given, here 18
            // through 23, which is why the next frame uses 24. Each later call leaves the same
            // gap.
            AddBoundTextBox(builder, 18, "smtp.gmail.com", null, _config.SmtpServer,
                value => { _config.SmtpServer = value; }, () => _config.SmtpServer);
            builder.AddMarkupContent(24, "\r\n                        ");
            builder.AddMarkupContent(25, "<small class=\"form-text text-muted\">e.g., smtp.gmail.com, smtp.office365.com</small>");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                    \r\n                    ");

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");
            builder.AddMarkupContent(29, "<label>SMTP Port</label>\r\n                        ");
            // Min and Max limit the port to the TCP range 1 to 65535. The Value, ValueChanged and
            // ValueExpression trio is the expanded form of a two-way bind to _config.SmtpPort.
            builder.OpenComponent<SfNumericTextBox<int>>(30);
            builder.AddComponentParameter(31, "Min", 1);
            builder.AddComponentParameter(32, "Max", 65535);
            builder.AddComponentParameter(33, "Value", _config.SmtpPort);
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _config.SmtpPort = value; }));
            builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<int>>)(() => _config.SmtpPort));
            builder.CloseComponent();
            builder.AddMarkupContent(36, "\r\n                        ");
            builder.AddMarkupContent(37, "<small class=\"form-text text-muted\">Common ports: 587 (TLS), 465 (SSL), 25 (unencrypted)</small>");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                    \r\n                    ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "form-group");
            builder.AddMarkupContent(41, "<label>Sender Email</label>\r\n                        ");
            AddBoundTextBox(builder, 42, "noreply@example.com", InputType.Email, _config.SenderEmail,
                value => { _config.SenderEmail = value; }, () => _config.SenderEmail);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n                    \r\n                    ");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "form-group");
            builder.AddMarkupContent(51, "<label>Sender Name</label>\r\n                        ");
            AddBoundTextBox(builder, 52, "AstroManager", null, _config.SenderName,
                value => { _config.SenderName = value; }, () => _config.SenderName);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                    \r\n                    ");

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "form-group");
            builder.AddMarkupContent(61, "<label>Username</label>\r\n                        ");
            AddBoundTextBox(builder, 62, "your-email@gmail.com", null, _config.Username,
                value => { _config.Username = value; }, () => _config.Username);
            builder.AddMarkupContent(68, "\r\n                        ");
            builder.AddMarkupContent(69, "<small class=\"form-text text-muted\">Usually your email address</small>");
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                    \r\n                    ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "form-group");
            builder.AddMarkupContent(73, "<label>Password / App Password</label>\r\n                        ");
            AddBoundTextBox(builder, 74, "Enter password", InputType.Password, _config.Password,
                value => { _config.Password = value; }, () => _config.Password);
            builder.AddMarkupContent(80, "\r\n                        ");
            builder.AddMarkupContent(81, "<small class=\"form-text text-muted\">For Gmail, use an App Password (not your regular password)</small>");
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n                    \r\n                    ");

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "form-group checkbox-group");
            // Bound two-way through Checked, CheckedChanged and CheckedExpression in the same way
            // the text inputs use Value.
            builder.OpenComponent<SfCheckBox<bool>>(85);
            builder.AddComponentParameter(86, "Label", "Enable SSL/TLS");
            builder.AddComponentParameter(87, "Checked", _config.EnableSsl);
            builder.AddComponentParameter(88, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => { _config.EnableSsl = value; }));
            builder.AddComponentParameter(89, "CheckedExpression", (Expression<Func<bool>>)(() => _config.EnableSsl));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n                \r\n                ");

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "button-group");
            builder.OpenComponent<SfButton>(93);
            builder.AddComponentParameter(94, "CssClass", "e-primary");
            // The button is disabled while a save is pending, so a second click can't start an
            // overlapping update.
            builder.AddComponentParameter(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveConfiguration));
            builder.AddComponentParameter(96, "Disabled", _isSaving);
            builder.AddAttribute(97, "ChildContent", (RenderFragment)(content =>
            {
                if (_isSaving)
                {
                    content.AddMarkupContent(0, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                }
                content.AddMarkupContent(1, "                        Save Configuration\r\n                    ");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Only shown after a save attempt. On success the class becomes "alert alert-success
            // mt-3". The message goes through AddContent, so it is rendered as encoded text.
            if (!string.IsNullOrEmpty(_saveMessage))
            {
                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "alert " + (_saveSuccess ? "alert-success" : "alert-danger") + " mt-3");
                builder.AddContent(100, _saveMessage);
                builder.CloseElement();
            }
        }

        private void RenderTestCard(RenderTreeBuilder builder)
        {
            RenderCardHeader(builder, "Test Configuration");
            builder.OpenComponent<CardContent>(107);
            builder.AddAttribute(108, "ChildContent", (RenderFragment)RenderTestForm);
            builder.CloseComponent();
        }

        private void RenderTestForm(RenderTreeBuilder builder)
        {
            // The != true test treats both a null _displayConfig and IsConfigured false as not
            // configured. It returns early, so no test input is rendered.
            if (_displayConfig?.IsConfigured != true)
            {
                builder.AddMarkupContent(109, "<div class=\"alert alert-warning\"><strong>Not Configured:</strong> Please save valid SMTP settings before testing.\r\n                    </div>");
                return;
            }

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "form-group");
            builder.AddAttribute(112, "style", "max-width: 400px;");
            builder.AddMarkupContent(113, "<label>Send Test Email To</label>\r\n                        ");
            AddBoundTextBox(builder, 114, "your-email@example.com", InputType.Email, _testEmail,
                value => { _testEmail = value; }, () => _testEmail);
            builder.CloseElement();

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "button-group");
            // Plain HTML button rather than a component. Blazor omits the disabled attribute when
            // the value is false, so the button is enabled only when an address is entered and no
            // test is running.
            builder.OpenElement(122, "button");
            builder.AddAttribute(123, "type", "button");
            builder.AddAttribute(124, "class", "btn btn-success");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendTestEmail));
            builder.AddAttribute(126, "disabled", _isTesting || string.IsNullOrEmpty(_testEmail));
            if (_isTesting)
            {
                builder.AddMarkupContent(127, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
            }
            builder.AddMarkupContent(128, "                            Send Test Email\r\n                        ");
            builder.CloseElement();
            builder.CloseElement();

            // Shows the outcome of the test run in this session. A failure displays the service's
            // or exception's message as text.
            if (_testResult != null)
            {
                if (_testResult.Success)
                {
                    builder.AddMarkupContent(129, "<div class=\"alert alert-success mt-3\"><strong>Success!</strong> Test email sent successfully. Check your inbox.\r\n                            </div>");
                }
                else
                {
                    builder.OpenElement(130, "div");
                    builder.AddAttribute(131, "class", "alert alert-danger mt-3");
                    builder.AddMarkupContent(132, "<strong>Failed:</strong> ");
                    builder.AddContent(133, _testResult.ErrorMessage);
                    builder.CloseElement();
                }
            }

            // The pattern match skips this block when there is no configuration or it has never
            // been tested. The timestamp is converted with ToLocalTime and shown in the culture's
            // short date and time pattern ("g").
            if (_displayConfig?.LastTestedAt is DateTime lastTestedAt)
            {
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "test-status mt-3");
                builder.OpenElement(136, "small");
                builder.AddAttribute(137, "class", "text-muted");
                builder.AddMarkupContent(138, "\r\n                                Last tested: ");
                builder.AddContent(139, lastTestedAt.ToLocalTime().ToString("g"));
                builder.AddMarkupContent(140, " - \r\n");
                // A null LastTestSuccessful falls into the else branch and shows Failed.
                if (_displayConfig.LastTestSuccessful == true)
                {
                    builder.AddMarkupContent(141, "<span class=\"text-success\">Passed</span>");
                }
                else
                {
                    builder.AddMarkupContent(142, "<span class=\"text-danger\">Failed</span>");
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        private void RenderInstructionsCard(RenderTreeBuilder builder)
        {
            RenderCardHeader(builder, "Gmail Setup Instructions");
            builder.OpenComponent<CardContent>(150);
            // Sequence 152 lives in the card content's own fragment, separate from the numbering
            // of this method.
            builder.AddAttribute(151, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(152, SetupInstructionsMarkup)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits an SfTextBox with a two-way binding expanded into Value, ValueChanged and
        /// ValueExpression, using sequence through sequence+5. When type is null, the sequence+2
        /// frame is skipped, which is allowed because sequence numbers only need to increase.
        /// onChanged is wrapped in an EventCallback whose receiver is this component.
        /// </summary>
        private void AddBoundTextBox(RenderTreeBuilder builder, int sequence, string placeholder, InputType? type,
            string? value, Action<string> onChanged, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<SfTextBox>(sequence);
            builder.AddComponentParameter(sequence + 1, "Placeholder", placeholder);
            if (type.HasValue)
            {
                builder.AddComponentParameter(sequence + 2, "Type", type.Value);
            }
            builder.AddComponentParameter(sequence + 3, "Value", value);
            builder.AddComponentParameter(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
            builder.AddComponentParameter(sequence + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The only place the configuration is fetched on page entry. The page renders once
            // with the loading message before this completes.
            await LoadConfiguration();
        }

        private async Task LoadConfiguration()
        {
            _isLoading = true;
            try
            {
                _displayConfig = await EmailService.GetConfigurationAsync();
                // A null reply leaves _config unchanged, which on first load is the empty default,
                // so the form shows blank fields.
                if (_displayConfig != null)
                {
                    // Copies field by field into a separate update DTO so that form edits don't
                    // alter _displayConfig, which the test card relies on. The stored password is
                    // copied too, so saving without retyping it sends the same value back.
                    _config = new UpdateEmailConfigurationDto
                    {
                        SmtpServer = _displayConfig.SmtpServer,
                        SmtpPort = _displayConfig.SmtpPort,
                        SenderEmail = _displayConfig.SenderEmail,
                        SenderName = _displayConfig.SenderName,
                        Username = _displayConfig.Username,
                        Password = _displayConfig.Password,
                        EnableSsl = _displayConfig.EnableSsl
                    };
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. _displayConfig keeps its previous value, and no
                // message appears on the page.
                Logger.LogError(ex, "Failed to load email configuration");
            }
            finally
            {
                // Reset in finally so the form appears even when the fetch throws.
                _isLoading = false;
            }
        }

        /// <summary>
        /// Sends the current form values and reports the outcome through _saveMessage and
        /// _saveSuccess. _isSaving spans the awaited call and is cleared in finally whether the
        /// call succeeds, returns null or throws.
        /// </summary>
        private async Task SaveConfiguration()
        {
            _isSaving = true;
            // Cleared first so a message from an earlier attempt doesn't linger while this one
            // runs.
            _saveMessage = string.Empty;

            try
            {
                var result = await EmailService.UpdateConfigurationAsync(_config);
                // A null reply counts as a failure. On success the reply replaces _displayConfig,
                // which can unlock the test card once it reports IsConfigured.
                if (result != null)
                {
                    _displayConfig = result;
                    _saveMessage = "Configuration saved successfully!";
                    _saveSuccess = true;
                }
                else
                {
                    _saveMessage = "Failed to save configuration. Please try again.";
                    _saveSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the admin and also logged with the full
                // exception.
                _saveMessage = $"Error: {ex.Message}";
                _saveSuccess = false;
                Logger.LogError(ex, "Failed to save email configuration");
            }
            finally
            {
                _isSaving = false;
            }
        }

        private async Task SendTestEmail()
        {
            // Repeats the button's empty-address check, so the method does nothing if called
            // without a recipient.
            if (string.IsNullOrEmpty(_testEmail)) return;

            _isTesting = true;
            _testResult = null;
            // Explicit render so the spinner appears and the previous result disappears before the
            // service call is awaited.
            StateHasChanged();

            try
            {
                var result = await EmailService.TestConfigurationAsync(new TestEmailDto
                {
                    RecipientEmail = _testEmail
                });
                _testResult = result;
                // Refetches the configuration to pick up the stored LastTestedAt and
                // LastTestSuccessful values shown under the button.
                _displayConfig = await EmailService.GetConfigurationAsync();
            }
            catch (Exception ex)
            {
                // Any exception from either service call replaces the result with a locally built
                // failure carrying the exception message, so the error alert still renders.
                _testResult = new TestEmailResultDto
                {
                    Success = false,
                    ErrorMessage = ex.Message,
                    TestedAt = DateTime.UtcNow
                };
            }
            finally
            {
                _isTesting = false;
                // Renders again after the flag is cleared, so the button re-enables and the result
                // or error becomes visible.
                StateHasChanged();
            }
        }
    }
}
