/*
 * Renders the image library page, the captured-images dialog, the image preview and the cloud
 * calibration manager in bUnit, on the app's own service registrations. Every HTTP call goes to
 * one in-memory handler whose Answer delegate each test sets. Register builds the container and
 * returns that handler, and the test assigns Answer before rendering, so the requests a component
 * sends while it first loads are matched. Requests the delegate does not recognise get 404.
 * Components load asynchronously, so each check that depends on loaded data waits through
 * WaitForAssertion with a ten-second limit.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Components.Pages.AImage;
using Blazor.UI.RCL.Components.Pages.Settings.Storage;
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Tests;

/// <summary>
/// The image library page and the captured-images dialog rendered with the app's own
/// registrations; the backend is an HttpClient handler the test fills.
/// </summary>
public sealed class ImagesDashboardTests
{
    /// <summary>
    /// Web defaults write camelCase property names, so the serialized DTOs have the shape an
    /// ASP.NET Core API would return.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One instance is the primary handler of every named client Register adds, so a single Answer
    /// delegate serves all of them.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// Returning null means "not handled". The default handles nothing, so every request gets
        /// 404 until a test sets its own delegate.
        /// </summary>
        public Func<HttpRequestMessage, (HttpStatusCode, string)?> Answer { get; set; } = _ => null;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var answer = Answer(request);
            // A tuple becomes that status with a UTF-8 JSON body, for example (OK, "[]") gives 200
            // with an empty array. Null becomes a bare 404 with no content.
            return Task.FromResult(answer is { } a
                ? new HttpResponseMessage(a.Item1) { Content = new StringContent(a.Item2, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    /// <summary>
    /// Returns the handler so the test can fill Answer afterwards. Registration finishes before any
    /// render, because bUnit builds its service provider when the first component is rendered.
    /// </summary>
    private static Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        // Loose mode makes JS calls that have no setup return default values instead of failing
        // the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The configuration is empty, so any setting the services read is absent.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // Both named clients share a base address and the handler. Is compares only AbsolutePath,
        // so the base address matters only in turning the relative request paths into absolute
        // URIs.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClientServices();
        ctx.Services.AddLocalServices();
        // Makes the cascading authentication state an authenticated user named "observer", so
        // content gated on authorization renders.
        ctx.AddAuthorization().SetAuthorized("observer");
        return backend;
    }

    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Matches method and path only. AbsolutePath excludes the query, so
    /// "/api/astroimage/library?page=2" still matches "/api/astroimage/library".
    /// </summary>
    private static bool Is(HttpRequestMessage request, HttpMethod method, string path)
        => request.Method == method && request.RequestUri!.AbsolutePath == path;

    [Fact]
    public async Task The_library_lists_the_images_and_captures_the_backend_holds()
    {
        // One target id is shared by the image and both captures, so the single target answer
        // gives every row the name "Andromeda".
        var targetId = Guid.NewGuid();
        // The file path names a folder under the temp directory that the test never creates, which
        // is why row 1 is expected to read "Missing locally".
        var image = new AstroImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "M31_L_0001.fits",
            FilePath = Path.Combine(Path.GetTempPath(), "not-on-this-computer"), Filter = "L", ExposureTime = 300,
            CaptureDate = new DateTime(2026, 1, 10, 21, 0, 0, DateTimeKind.Utc)
        };
        // AstroImageId equal to image.Id ties this capture to the local image. Its StarCount 812
        // and HfdPixels 3.4 are the metrics expected in that image's row.
        var joined = new CapturedImageDto
        {
            Id = Guid.NewGuid(), AstroImageId = image.Id, ScheduledTargetId = targetId, FileName = image.FileName,
            Filter = "L", ExposureTimeSeconds = 300, StarCount = 812, HfdPixels = 3.4, IsCloudAvailable = true,
            CapturedAt = image.CaptureDate
        };
        // No AstroImageId, so no local record backs this capture. Its later CapturedAt puts it
        // first.
        var cloudOnly = new CapturedImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = targetId, FileName = "M31_Ha_0007.fits", Filter = "Ha",
            ExposureTimeSeconds = 600, IsCloudAvailable = true, CapturedAt = new DateTime(2026, 1, 11, 22, 0, 0, DateTimeKind.Utc)
        };

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = request =>
        {
            if (Is(request, HttpMethod.Get, "/api/astroimage/library"))
                return (HttpStatusCode.OK, Serialize(new[] { image }));
            if (Is(request, HttpMethod.Get, "/api/scheduler/captured-images/library"))
                return (HttpStatusCode.OK, Serialize(new[] { joined, cloudOnly }));
            if (Is(request, HttpMethod.Get, "/api/scheduler/targets"))
                return (HttpStatusCode.OK, Serialize(new[] { new ScheduledTargetDto { Id = targetId, Name = "Andromeda" } }));
            return null;
        };

        var page = ctx.Render<ImagesDashboard>();

        // Three records yield two rows: the local image joined with its capture, plus the
        // cloud-only capture. The joined capture adds no row of its own.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("table.image-library-table tbody tr").Count), TimeSpan.FromSeconds(10));
        var rows = page.FindAll("table.image-library-table tbody tr").Select(row => row.TextContent).ToList();
        // Newest first; the cloud-only capture has no local record.
        Assert.Contains("M31_Ha_0007.fits", rows[0]);
        Assert.Contains("Cloud only", rows[0]);
        Assert.Contains("Andromeda", rows[0]);
        // The local image is joined with its capture: metrics come from the capture.
        Assert.Contains("M31_L_0001.fits", rows[1]);
        Assert.Contains("812", rows[1]);
        // The HFR column shows the kept HfdPixels, as the other capture views do.
        Assert.Contains("3.40", rows[1]);
        Assert.Contains("Missing locally", rows[1]);
        // The two counted images are the local one and the cloud-only one, and the cloud-only one
        // is also counted separately.
        Assert.Contains("2 images", page.Find(".image-library-stats").TextContent);
        Assert.Contains("1 cloud only", page.Find(".image-library-stats").TextContent);
    }

    [Fact]
    public async Task A_library_the_backend_cannot_read_reports_the_failure()
    {
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        // The library call fails with 500. The POST to /api/notifications is answered with 200, so
        // that request does not fail as well.
        backend.Answer = request =>
        {
            if (Is(request, HttpMethod.Get, "/api/astroimage/library"))
                return (HttpStatusCode.InternalServerError, "{}");
            if (Is(request, HttpMethod.Post, "/api/notifications"))
                return (HttpStatusCode.OK, "{}");
            return null;
        };
        // The list is locked because OnShow can be raised on a continuation thread while
        // WaitForAssertion reads the list.
        var toasts = new List<string>();
        // The handler is subscribed before rendering, so the failure toast raised during the first
        // load is not missed.
        ctx.Services.GetRequiredService<INotificationEventService>().OnShow += (_, message, _, _) =>
        {
            lock (toasts)
                toasts.Add(message);
        };

        var page = ctx.Render<ImagesDashboard>();

        page.WaitForAssertion(() =>
        {
            lock (toasts)
                Assert.Contains(toasts, message => message.Contains("Failed to retrieve image library summaries"));
        }, TimeSpan.FromSeconds(10));
        // After the failure the page falls back to its empty-state text.
        Assert.Contains("Import or sync some images", page.Markup);
    }

    [Fact]
    public async Task The_captured_images_dialog_lists_the_targets_captures_from_the_backend()
    {
        var targetId = Guid.NewGuid();
        // Both captures carry the same goal id, which the imaging-goals answer resolves to an Ha
        // 300 s goal, the "Ha 300s" text expected in the row.
        var goalId = Guid.NewGuid();
        var captures = new[]
        {
            new CapturedImageDto
            {
                // The first frame is accepted with HFD 2.1. The second, six minutes later, is
                // rejected with HFD 4.9 and reason "HFR", so it sorts first.
                Id = Guid.NewGuid(), ScheduledTargetId = targetId, ImagingGoalId = goalId, FileName = "NGC7000_Ha_0001.fits",
                Filter = "Ha", ExposureTimeSeconds = 300, HfdPixels = 2.1, IsAccepted = true,
                CapturedAt = new DateTime(2026, 7, 1, 23, 0, 0, DateTimeKind.Utc)
            },
            new CapturedImageDto
            {
                Id = Guid.NewGuid(), ScheduledTargetId = targetId, ImagingGoalId = goalId, FileName = "NGC7000_Ha_0002.fits",
                Filter = "Ha", ExposureTimeSeconds = 300, HfdPixels = 4.9, IsAccepted = false, RejectionReason = "HFR",
                CapturedAt = new DateTime(2026, 7, 1, 23, 6, 0, DateTimeKind.Utc)
            }
        };

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        // The grading criteria and integration previews are answered with empty arrays, so the
        // dialog's other loads succeed with no data.
        backend.Answer = request =>
        {
            if (Is(request, HttpMethod.Get, $"/api/scheduler/captured-images/target/{targetId}/all"))
                return (HttpStatusCode.OK, Serialize(captures));
            if (Is(request, HttpMethod.Get, $"/api/scheduler/imaging-goals/target/{targetId}"))
                return (HttpStatusCode.OK, Serialize(new[] { new ImagingGoalDto { Id = goalId, FilterName = "Ha", ExposureTimeSeconds = 300 } }));
            if (Is(request, HttpMethod.Get, "/api/imagegradingcriteriasets"))
                return (HttpStatusCode.OK, "[]");
            if (Is(request, HttpMethod.Get, "/api/cloud-storage/integration-previews"))
                return (HttpStatusCode.OK, "[]");
            return null;
        };

        var dialog = ctx.Render<ViewCapturedImagesDialog>(p => p
            .Add(x => x.IsVisible, true)
            .Add(x => x.TargetId, targetId)
            .Add(x => x.TargetName, "North America Nebula")
            .Add(x => x.ObservatoryTimezone, "UTC"));

        // Waits until both captures have loaded into the table body.
        dialog.WaitForAssertion(() => Assert.Equal(2, dialog.FindAll("#view-captured-images-dialog-content tbody tr").Count), TimeSpan.FromSeconds(10));
        var rows = dialog.FindAll("#view-captured-images-dialog-content tbody tr").Select(row => row.TextContent).ToList();
        // Newest capture first, with its goal resolved from the target's imaging goals.
        Assert.Contains("NGC7000_Ha_0002.fits", rows[0]);
        Assert.Contains("Ha 300s", rows[0]);
        // ✗ marks the rejected frame and ✓ the accepted one.
        Assert.Contains("✗", rows[0]);
        Assert.Contains("✓", rows[1]);
        Assert.Contains("North America Nebula", dialog.Markup);
        // Only the accepted frame counts towards integration.
        Assert.Contains("5m", dialog.Markup);
        Assert.DoesNotContain("10m", dialog.Markup);
    }

    [Fact]
    public async Task The_preview_shows_given_pixels_at_their_size_and_a_click_asks_to_inspect_there()
    {
        await using var ctx = new BunitContext();
        Register(ctx);
        // The element rect is 64 × 48 at the origin, matching the pixel size, so client
        // coordinates map one to one onto image pixels.
        ctx.JSInterop.Setup<JsonElement>("getElementRect", _ => true)
            .SetResult(JsonSerializer.SerializeToElement(new { left = 0, top = 0, width = 64, height = 48 }));
        // The value is 1000 + (i % 97) × 10, so values range from 1000 to 1960 and vary from pixel
        // to pixel. For example, index 35 × 64 + 16 = 2256 gives 2256 % 97 = 25, so the value is
        // 1250.
        var pixels = Enumerable.Range(0, 64 * 48).Select(i => (ushort)(1000 + i % 97 * 10)).ToArray();
        ImagePreviewInspectRequest? asked = null;

        var preview = ctx.Render<ImagePreview>(p => p
            .Add(x => x.SourceRawPixelData, pixels).Add(x => x.SourceRawPixelWidth, 64).Add(x => x.SourceRawPixelHeight, 48)
            .Add(x => x.SourceIdentity, "frame").Add(x => x.PreferFullQuality, true).Add(x => x.EnableQuickInspect, true)
            .Add(x => x.OnInspectRequested, request => asked = request));

        // Waits for the image whose source is a PNG data URI.
        var image = preview.WaitForElement("img[src^='data:image/png']");
        // Takes the base64 part after the comma and reads only the image header, to get the
        // encoded width and height.
        var info = SixLabors.ImageSharp.Image.Identify(Convert.FromBase64String(image.GetAttribute("src")!.Split(',')[1]));
        Assert.Equal((64, 48), (info.Width, info.Height));
        // A mouse-down at the same point comes before the click, as in a real press.
        image.MouseDown(new MouseEventArgs { ClientX = 16, ClientY = 36 });
        await image.ClickAsync(new MouseEventArgs { ClientX = 16, ClientY = 36 });
        // The request is in fractions of the displayed size: 16 / 64 = 0.25 across and 36 / 48 =
        // 0.75 down.
        Assert.Equal(new ImagePreviewInspectRequest(0.25, 0.75), asked);
        // The readout names column 16, row 35 and that pixel's value, pixels[2256] = 1250.
        preview.WaitForAssertion(() => Assert.Contains($"16, 35 = {pixels[35 * 64 + 16]} ADU", preview.Markup));
    }

    [Fact]
    public async Task A_master_uploaded_in_the_cloud_service_is_listed_in_its_library()
    {
        var sessionId = Guid.NewGuid();
        // The list is shared with the handler. Finalize adds the master to it, so the next
        // calibration-assets GET returns the new entry.
        var library = new List<CalibrationLibraryAssetDto>();
        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        // The upload client also goes to the same handler, so the PUT to the session's upload URL
        // is answered here.
        ctx.Services.AddHttpClient("CloudObjectStorageUpload").ConfigurePrimaryHttpMessageHandler(() => backend);
        backend.Answer = request =>
        {
            if (Is(request, HttpMethod.Get, "/api/cloud-storage/usage"))
                return (HttpStatusCode.OK, Serialize(new CloudStorageUsageDto { CanUpload = true }));
            if (Is(request, HttpMethod.Get, "/api/cloud-storage/calibration-assets"))
                return (HttpStatusCode.OK, Serialize(library));
            if (Is(request, HttpMethod.Post, "/api/cloud-storage/upload-sessions"))
                return (HttpStatusCode.OK, Serialize(new CloudUploadSessionDto { Id = sessionId, UploadUrl = "https://objects.test/master" }));
            // The upload PUT is matched by host rather than path.
            if (request.Method == HttpMethod.Put && request.RequestUri!.Host == "objects.test")
                return (HttpStatusCode.OK, "");
            // Every request not matched above, apart from finalize, gets 404. Finalize records the
            // master and reports the session as verified.
            if (!Is(request, HttpMethod.Post, $"/api/cloud-storage/upload-sessions/{sessionId}/finalize"))
                return null;
            library.Add(new CalibrationLibraryAssetDto { Id = Guid.NewGuid(), DisplayName = "MasterFlat_L.fits", FrameType = CloudCaptureFrameTypeDto.MasterFlat, FilterName = "L", IsMaster = true, IsEnabled = true });
            return (HttpStatusCode.OK, Serialize(new CloudUploadSessionDto { Id = sessionId, Status = "Verified" }));
        };

        var panel = ctx.Render<CloudCalibrationManager>(p => p.Add(x => x.RequestedAdminTab, "Masters"));
        // Find throws until the element exists, so this waits for the empty-library state.
        panel.WaitForAssertion(() => panel.Find(".cloud-calibration-library-empty"), TimeSpan.FromSeconds(10));
        // Button text is the resource key itself, because the localizer returns the key when it
        // finds no resource.
        panel.FindAll("button").First(b => b.TextContent == "UploadMaster").Click();
        // A one-line text file with a .fits name stands in for the master's contents.
        panel.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("SIMPLE  =                    T", "MasterFlat_L.fits"));
        panel.Find("button.cloud-upload-submit").Click();

        // The new row appears once the library is reloaded after finalize.
        panel.WaitForAssertion(() => Assert.Contains("MasterFlat", panel.Find("table.cloud-calibration-library tbody tr").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("MasterFlat_L.fits", panel.Find("table.cloud-calibration-library tbody tr").TextContent);
    }
}
