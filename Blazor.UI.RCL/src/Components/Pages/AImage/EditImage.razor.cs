/*
 * Loads one image record from the route ids, shows an edit form bound straight to that record, and
 * saves changes or deletes it. The page is built by hand with RenderTreeBuilder.
 * OnParametersSetAsync parses both route GUIDs, fetches the DTO and checks whether its file exists
 * on the server's disk. BuildRenderTree then shows a spinner, a not-found notice, or the card with
 * the form and a delete modal. A valid submit writes to the API first and then into the file's
 * FITS headers. State fields set by the handlers (isLoading, isSaving, the two messages,
 * showDeleteModal) are read on the next render. Back and Delete go to the target page when a
 * target id was parsed, otherwise to the image list.
 */
using Blazor.Services.Api.AImage.Interfaces;
using Blazor.Services.Core.FITS.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using Microsoft.AspNetCore.Components.Forms;
using System.IO;
using System.Linq.Expressions;

namespace Blazor.UI.RCL.Components.Pages.AImage
{
    /// <summary>
    /// The segments have no route constraints, so any text matches here; OnParametersSetAsync
    /// checks them as GUIDs and shows an error for bad values.
    /// </summary>
    [Route("/targets/{TargetId}/images/{ImageId}/edit")]
    public class EditImage : ApplicationComponentBase
    {
        [Inject]
        private ILogger<EditImage> Logger { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IFitsMetadataService FitsMetadataService { get; set; }

        [Inject]
        private IAstroImageApiService AstroImageService { get; set; }

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; }

        [Parameter]
        public string TargetId { get; set; }

        [Parameter]
        public string ImageId { get; set; }

        /// <summary>
        /// The DTO the form edits in place. It is null while loading, when the image is not found,
        /// or when loading failed, so renders and handlers check it before use.
        /// </summary>
        private AstroImageDto Image { get; set; }
        /// <summary>
        /// Set from FilePath and FileName at load time and shown under the File Name input. Editing
        /// the file name in the form does not change it.
        /// </summary>
        private string fullFilePath = string.Empty;
        private bool isLoading = true;
        /// <summary>
        /// Result of File.Exists, which runs in the process hosting the component. It drives the
        /// warning banner and the colour of the path hint.
        /// </summary>
        private bool isFileAccessible = false;
        /// <summary>
        /// Set while a save is in progress. HandleValidSubmit ignores further submits while it is
        /// set, and it disables the Save button.
        /// </summary>
        private bool isSaving = false;
        private string errorMessage = string.Empty;
        private string successMessage = string.Empty;
        /// <summary>
        /// Set only after both route values parse. ParsedTargetId chooses where Back and Delete go;
        /// ParsedImageId is used in log messages, with Guid.Empty when it is not set.
        /// </summary>
        private Guid? ParsedTargetId { get; set; }
        private Guid? ParsedImageId { get; set; }
        /// <summary>
        /// The modal is always rendered; this flag only switches its CSS classes between visible
        /// and hidden.
        /// </summary>
        private bool showDeleteModal = false;

        /// <summary>
        /// Every call site uses a fixed sequence literal, so the diff matches frames between
        /// renders. Conditional blocks keep their own numbers, so showing or hiding one does not
        /// shift the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(0, "Edit ");
                // Falls back to "Image" while loading or when nothing was found, giving "Edit
                // Image"; a loaded file gives, for example, "Edit M31.fits".
                title.AddContent(1, Image?.FileName ?? "Image");
            }));
            builder.CloseComponent();

            // isLoading is true during the awaited fetch, and Blazor renders after the first
            // await, so the spinner shows until the finally block clears the flag.
            if (isLoading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "d-flex justify-content-center my-5");
                builder.OpenComponent<AstroSpinner>(4);
                builder.AddComponentParameter(5, "Size", AstroSpinner.SpinnerSize.Medium);
                builder.AddComponentParameter(6, "ShowTitle", false);
                builder.AddComponentParameter(7, "Message", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // Reached after a bad route, a missing record or a load exception. This branch does
            // not show errorMessage, only the fixed text.
            if (Image == null)
            {
                builder.AddMarkupContent(8, "<div class=\"alert alert-danger\">Image not found.</div>");
                return;
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container mt-4");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-md-8 offset-md-2");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-header");
            builder.OpenElement(19, "h3");
            builder.AddContent(20, "Edit Image: ");
            builder.AddContent(21, Image.FileName);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "alert alert-danger");
                builder.AddContent(24, errorMessage);
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(successMessage))
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "alert alert-success");
                builder.AddContent(27, successMessage);
                builder.CloseElement();
            }

            // Shows the stored FilePath (the directory), not the combined full path.
            if (!isFileAccessible)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "alert alert-warning");
                builder.AddMarkupContent(30, "<i class=\"bi bi-exclamation-triangle-fill\"></i> File is not accessible at the saved location: ");
                builder.AddContent(31, Image.FilePath);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "card-body");
            // The EditForm builds an EditContext over the same Image instance, so input changes go
            // straight into the DTO. HandleValidSubmit runs only after DataAnnotations validation
            // passes.
            builder.OpenComponent<EditForm>(34);
            builder.AddComponentParameter(35, "Model", Image);
            builder.AddComponentParameter(36, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(37, "ChildContent", (RenderFragment<EditContext>)BuildImageForm);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered outside the card at every render once Image is loaded; its visibility
            // depends only on showDeleteModal.
            BuildDeleteModal(builder, 38);
        }

        /// <summary>
        /// Runs on first load and whenever TargetId or ImageId change while the same component
        /// instance is reused. That is why all per-image state is reset before the new fetch.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            isLoading = true;
            errorMessage = string.Empty;
            successMessage = string.Empty;
            Image = null;
            ParsedTargetId = null;
            ParsedImageId = null;

            try
            {
                // The early return still passes through finally, so isLoading becomes false and
                // the not-found branch renders with the message set here.
                if (!Guid.TryParse(TargetId, out var parsedTargetId))
                {
                    errorMessage = "Invalid target route.";
                    return;
                }

                if (!Guid.TryParse(ImageId, out var parsedImageId))
                {
                    errorMessage = "Invalid image route.";
                    return;
                }

                ParsedTargetId = parsedTargetId;
                ParsedImageId = parsedImageId;

                // Obtenemos la imagen desde el servicio
                Image = await AstroImageService.GetImageByIdAsync(parsedImageId);

                if (Image != null)
                {
                    // Path.Combine joins directory and name, for example "D:\astro\m31" and
                    // "light_001.fits" give "D:\astro\m31\light_001.fits". If FileName is rooted,
                    // Combine returns FileName on its own.
                    fullFilePath = System.IO.Path.Combine(Image.FilePath, Image.FileName);
                    isFileAccessible = System.IO.File.Exists(fullFilePath);
                }

            }
            catch (Exception ex)
            {
                errorMessage = "Error loading image details.";
                // Both ids are parsed before the fetch, so when the fetch throws, ParsedImageId is
                // already set.
                Logger.LogError(ex, "Error loading image with ID {ImageId}", ParsedImageId ?? Guid.Empty);
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Saves in two steps: API first, then the FITS file. If the API call throws, the file is
        /// left alone. If the header write throws after the API call succeeded, the error message
        /// shows although the database already holds the change.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            // Returns without doing anything if a submit arrives while the previous save is still
            // awaiting.
            if (Image == null || isSaving)
                return;

            isSaving = true;
            try
            {
                // Actualizamos en la API (BD)
                await AstroImageService.UpdateImageAsync(Image);

                // Actualizamos metadatos en el archivo
                await UpdateFitsHeaders(System.IO.Path.Combine(Image.FilePath, Image.FileName), Image);

                successMessage = "Image updated successfully.";
            }
            catch (Exception ex)
            {
                errorMessage = "Error updating image. Please try again.";
                Logger.LogError(ex, "Error updating image with ID {ImageId}", Image.Id);
            }
            finally
            {
                isSaving = false;
            }


        }

        /// <summary>
        /// Maps DTO fields to FITS keywords. Null strings become empty strings. Numbers are passed
        /// boxed, and CCD-TEMP can be null because SensorTemperature is nullable.
        /// </summary>
        private async Task UpdateFitsHeaders(string filePath, AstroImageDto image)
        {
            if (image == null)
            {
                return;
            }

            var headers = new Dictionary<string, object?>
            {
                ["FILTER"] = image.Filter ?? string.Empty,
                ["EXPTIME"] = image.ExposureTime,
                ["GAIN"] = image.Gain,
                ["CCD-TEMP"] = image.SensorTemperature,
                ["INSTRUME"] = image.Instrument ?? string.Empty,
                ["TELESCOP"] = image.Telescope ?? string.Empty,
                ["OBSERVER"] = image.Observer ?? string.Empty,
                ["OBJECT"] = image.ObjectName ?? string.Empty,
                ["NOTES"] = image.Notes ?? string.Empty
            };

            // ToDictionary passes a new dictionary holding the same key/value pairs.
            await FitsMetadataService.UpdateEmbeddedHeadersAsync(
                filePath,
                headers.ToDictionary(pair => pair.Key, pair => pair.Value));
        }

        /// <summary>
        /// Both routes go back to a list: the target page when the route carried a valid target id,
        /// otherwise the general image list.
        /// </summary>
        private void NavigateBack()
        {
            // Si hay un TargetID (probablemente de una navegación desde un target), volvemos a ese target
            if (ParsedTargetId is Guid parsedTargetId)
            {
                NavigationManager.NavigateTo($"/targets/{parsedTargetId}");
                return;
            }

            NavigationManager.NavigateTo("/images");
        }

        private void ShowDeleteConfirmation()
        {
            showDeleteModal = true;
        }

        /// <summary>
        /// On success it navigates away and leaves the modal flag as it is. On failure it hides the
        /// modal so the error banner in the card header can be seen.
        /// </summary>
        private async Task DeleteImage()
        {
            if (Image == null)
                return;

            try
            {
                await AstroImageService.DeleteImageAsync(Image.Id);

                // Navega según contexto
                if (ParsedTargetId is Guid targetId)
                    NavigationManager.NavigateTo($"/targets/{targetId}");
                else
                    NavigationManager.NavigateTo("/images");
            }
            catch (Exception ex)
            {
                errorMessage = "Error deleting image. Please try again.";
                Logger.LogError(ex, "Error deleting image with ID {ImageId}", ParsedImageId ?? Guid.Empty);

                showDeleteModal = false;
            }
        }

        /// <summary>
        /// Returns EditForm's ChildContent, which EditForm calls each time it renders. The context
        /// argument is not read, because each input gets the cascaded EditContext from EditForm and
        /// binds to Image. Sequence numbers here are separate from the outer builder's.
        /// </summary>
        private RenderFragment BuildImageForm(EditContext context) => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();
            form.OpenComponent<ValidationSummary>(1);
            form.AddComponentParameter(2, "class", "text-danger");
            form.CloseComponent();

            form.OpenElement(3, "div");
            form.AddAttribute(4, "class", "mb-3");
            // Each AddLabeledInput call gets its own sequence number, which opens a region that
            // holds the label and input frames.
            AddLabeledInput<InputText, string?>(form, 5, "fileName", "File Name",
                Image.FileName, value => Image.FileName = value, () => Image.FileName);
            form.OpenElement(6, "div");
            form.AddAttribute(7, "class", "form-text");
            form.OpenElement(8, "span");
            // The path hint turns to the warning colour when the file was not found at load time.
            form.AddAttribute(9, "class", isFileAccessible ? "text-muted" : "text-warning");
            form.AddContent(10, fullFilePath);
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(11, "div");
            form.AddAttribute(12, "class", "mb-3");
            AddLabeledInput<InputText, string?>(form, 13, "objectName", "Object Name",
                Image.ObjectName, value => Image.ObjectName = value, () => Image.ObjectName);
            form.CloseElement();

            form.OpenElement(14, "div");
            form.AddAttribute(15, "class", "row");
            form.OpenElement(16, "div");
            form.AddAttribute(17, "class", "col-md-6 mb-3");
            AddLabeledInput<InputText, string?>(form, 18, "filter", "Filter",
                Image.Filter, value => Image.Filter = value, () => Image.Filter);
            form.CloseElement();
            form.OpenElement(19, "div");
            form.AddAttribute(20, "class", "col-md-6 mb-3");
            // ExposureTime and Gain are non-nullable floats. The sensor temperature input below
            // uses float?, so an empty box maps to null.
            AddLabeledInput<InputNumber<float>, float>(form, 21, "exposureTime", "Exposure Time (s)",
                Image.ExposureTime, value => Image.ExposureTime = value, () => Image.ExposureTime, ("step", "0.1"));
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(22, "div");
            form.AddAttribute(23, "class", "row");
            form.OpenElement(24, "div");
            form.AddAttribute(25, "class", "col-md-6 mb-3");
            AddLabeledInput<InputNumber<float>, float>(form, 26, "gain", "Gain",
                Image.Gain, value => Image.Gain = value, () => Image.Gain);
            form.CloseElement();
            form.OpenElement(27, "div");
            form.AddAttribute(28, "class", "col-md-6 mb-3");
            AddLabeledInput<InputNumber<float?>, float?>(form, 29, "sensorTemp", "Sensor Temp (°C)",
                Image.SensorTemperature, value => Image.SensorTemperature = value, () => Image.SensorTemperature, ("step", "0.1"));
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(30, "div");
            form.AddAttribute(31, "class", "row");
            form.OpenElement(32, "div");
            form.AddAttribute(33, "class", "col-md-6 mb-3");
            AddLabeledInput<InputText, string?>(form, 34, "instrument", "Instrument",
                Image.Instrument, value => Image.Instrument = value, () => Image.Instrument);
            form.CloseElement();
            form.OpenElement(35, "div");
            form.AddAttribute(36, "class", "col-md-6 mb-3");
            AddLabeledInput<InputText, string?>(form, 37, "telescope", "Telescope",
                Image.Telescope, value => Image.Telescope = value, () => Image.Telescope);
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(38, "div");
            form.AddAttribute(39, "class", "mb-3");
            AddLabeledInput<InputText, string?>(form, 40, "observer", "Observer",
                Image.Observer, value => Image.Observer = value, () => Image.Observer);
            form.CloseElement();

            form.OpenElement(41, "div");
            form.AddAttribute(42, "class", "mb-3");
            AddLabeledInput<InputTextArea, string?>(form, 43, "notes", "Notes",
                Image.Notes, value => Image.Notes = value, () => Image.Notes, ("rows", "3"));
            form.CloseElement();

            form.OpenElement(44, "div");
            form.AddAttribute(45, "class", "d-flex justify-content-between mt-4");
            form.OpenElement(46, "div");
            form.OpenElement(47, "button");
            form.AddAttribute(48, "type", "button");
            form.AddAttribute(49, "class", "btn btn-outline-secondary");
            // type="button" keeps Back and Delete from submitting the form; only Save Changes has
            // type submit.
            form.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateBack));
            form.AddMarkupContent(51, "<i class=\"bi bi-arrow-left\"></i> Back");
            form.CloseElement();
            form.CloseElement();

            form.OpenElement(52, "div");
            form.OpenElement(53, "button");
            form.AddAttribute(54, "type", "button");
            form.AddAttribute(55, "class", "btn btn-outline-danger me-2");
            form.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDeleteConfirmation));
            form.AddMarkupContent(57, "<i class=\"bi bi-trash\"></i> Delete");
            form.CloseElement();
            form.OpenElement(58, "button");
            form.AddAttribute(59, "type", "submit");
            form.AddAttribute(60, "class", "btn btn-primary");
            // Blazor leaves out a boolean attribute whose value is false, so the button is enabled
            // when not saving.
            form.AddAttribute(61, "disabled", isSaving);
            if (isSaving)
            {
                form.AddMarkupContent(62, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
                form.AddMarkupContent(63, "<span class=\"visually-hidden\">Saving...</span>");
            }
            else
            {
                form.AddMarkupContent(64, "<i class=\"bi bi-save\"></i>");
            }
            // Follows either the spinner or the save icon, so the label text stays the same in
            // both states.
            form.AddContent(65, " Save Changes");
            form.CloseElement();
            form.CloseElement();
            form.CloseElement();
        };

        /// <summary>
        /// Writes a label and one InputBase-derived input inside a region. The inner sequences 0–7
        /// therefore never clash between calls. Value, ValueChanged and ValueExpression together
        /// give two-way binding; ValueExpression lets the EditContext find the field for
        /// validation. id, class and the optional extra pair are not declared parameters, so
        /// InputBase passes them through as HTML attributes. For example ("step", "0.1") renders
        /// step="0.1".
        /// </summary>
        private void AddLabeledInput<TInput, TValue>(
            RenderTreeBuilder builder,
            int sequence,
            string id,
            string label,
            TValue value,
            Action<TValue> setValue,
            Expression<Func<TValue>> valueExpression,
            (string Name, string Value)? extraAttribute = null)
            where TInput : InputBase<TValue>
        {
            builder.OpenRegion(sequence);
            // The label's for matches the input id passed below, so clicking the label focuses
            // that input.
            builder.AddMarkupContent(0, $"<label for=\"{id}\" class=\"form-label\">{label}</label>");
            builder.OpenComponent<TInput>(1);
            builder.AddComponentParameter(2, "id", id);
            builder.AddComponentParameter(3, "class", "form-control");
            // When no extra attribute is given, sequence 4 is skipped. Skipping a sequence number
            // inside a region is allowed.
            if (extraAttribute is { } extra)
            {
                builder.AddComponentParameter(4, extra.Name, extra.Value);
            }
            builder.AddComponentParameter(5, "Value", value);
            // The callback runs setValue, which writes into Image; the EventCallback then
            // re-renders this component.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddComponentParameter(7, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a modal shown and hidden only by CSS classes ("show d-block" versus "d-none"),
        /// with no JavaScript. The inline rgba background dims the page behind it. A region
        /// isolates its inner sequence numbers from the caller's.
        /// </summary>
        private void BuildDeleteModal(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal " + (showDeleteModal ? "show d-block" : "d-none"));
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "style", "background-color: rgba(0,0,0,0.5);");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "modal-dialog");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-content");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "modal-header");
            builder.AddMarkupContent(10, "<h5 class=\"modal-title\">Confirm Delete</h5>");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "btn-close");
            // The close button and Cancel only clear the flag; the EventCallback re-render hides
            // the modal.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showDeleteModal = false));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, "<div class=\"modal-body\"><p>Are you sure you want to delete this image?</p><p class=\"text-danger\">This action cannot be undone.</p></div>");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "modal-footer");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn btn-secondary");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showDeleteModal = false));
            builder.AddContent(22, "Cancel");
            builder.CloseElement();
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "btn btn-danger");
            // Calls DeleteImage, which either leaves the page or hides the modal and shows the
            // error.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteImage));
            builder.AddMarkupContent(27, "<i class=\"bi bi-trash-fill\"></i> Delete");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

    }
}
