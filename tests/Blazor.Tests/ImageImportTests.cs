/*
 * Drives the image importer component: a mocked fileInterop.js module returns a temporary folder,
 * the test scans it, checks the review rows, then processes them and inspects what was posted.
 * xUnit creates a new instance for each test, so each test gets its own folder, created in the
 * constructor and deleted in Dispose. Frames are synthetic FITS files written by WriteFits from
 * StarField pixels, which puts the star count and HFR in known ranges. The Backend handler records
 * the method, path and body of each request and answers through a replaceable Answer function. By
 * default that function is ImportBackend, which offers one scheduled target and echoes posted
 * images back as created.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Blazor.Services.View.Events.Interfaces;
using Blazor.UI.RCL.Components.AImage;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.Common;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Tests;

/// <summary>
/// The review importer rendered with the app's own registrations (AddHttpClientServices,
/// AddLocalServices): frames are written by the test into a folder it picks, the backend is an
/// HttpClient handler the test fills.
/// </summary>
public sealed class ImageImportTests : IDisposable
{
    /// <summary>
    /// Web defaults use camelCase property names and case-insensitive reading, for both the echoed
    /// answers and the request bodies the tests deserialize.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The "N" GUID format makes the folder name unique to each test instance.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "image-import-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Served as the only scheduled target's Id and later expected on posted images and in the
    /// group selector.
    /// </summary>
    private readonly Guid _targetId = Guid.NewGuid();

    public ImageImportTests() => Directory.CreateDirectory(_directory);

    public void Dispose()
    {
        // Only IOException is swallowed; any other failure to delete still propagates.
        try { Directory.Delete(_directory, recursive: true); } catch (IOException) { }
    }

    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// A null result turns into a 404 below.
        /// </summary>
        public Func<HttpRequestMessage, string?, (HttpStatusCode, string)?> Answer { get; set; } = (_, _) => null;
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before recording, so tests can later deserialize exactly what was
            // posted; it is null when the request has no content.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            lock (Requests)
                Requests.Add((request.Method, request.RequestUri!.AbsolutePath, body));
            var answer = Answer(request, body);
            return answer is { } a
                ? new HttpResponseMessage(a.Item1) { Content = new StringContent(a.Item2, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Filters under the same lock and returns a new list, so callers can enumerate it while
        /// requests are still arriving.
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Sent(HttpMethod method, string path)
        {
            lock (Requests)
                return Requests.Where(r => r.Method == method && r.Path == path).ToList();
        }
    }

    private Backend Register(BunitContext ctx)
    {
        // Answer starts as ImportBackend, but callers can replace it after Register returns, as
        // the new-target test does.
        var backend = new Backend { Answer = ImportBackend };
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // An empty configuration: no keys are set.
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClientServices();
        ctx.Services.AddLocalServices();
        // The browse button's folder picker resolves to this test's folder whatever arguments it
        // gets.
        var module = ctx.JSInterop.SetupModule("./js/fileInterop.js");
        module.Setup<string?>("pickDirectory", _ => true).SetResult(_directory);
        return backend;
    }

    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Serves the one scheduled target named M42. It answers the batch and bulk-upsert posts by
    /// echoing the posted images back as created or saved, so ids the client generates survive the
    /// round trip. Any other request yields null and a 404.
    /// </summary>
    private (HttpStatusCode, string)? ImportBackend(HttpRequestMessage request, string? body)
    {
        var path = request.RequestUri!.AbsolutePath;
        if (request.Method == HttpMethod.Get && path == "/api/scheduler/targets")
            return (HttpStatusCode.OK, Serialize(new[] { new ScheduledTargetDto { Id = _targetId, Name = "M42" } }));
        if (request.Method == HttpMethod.Post && path == "/api/astroimage/batch")
        {
            var posted = JsonSerializer.Deserialize<AstroImageBatchCreateRequestDto>(body!, Json)!;
            return (HttpStatusCode.OK, Serialize(new AstroImageBatchCreateResultDto { CreatedImages = posted.Images }));
        }
        if (request.Method == HttpMethod.Post && path == "/api/scheduler/captured-images/bulk-upsert")
        {
            var posted = JsonSerializer.Deserialize<CapturedImageBulkUpsertRequestDto>(body!, Json)!;
            return (HttpStatusCode.OK, Serialize(new CapturedImageBulkUpsertResultDto { SavedImages = posted.Images }));
        }
        return null;
    }

    /// <summary>
    /// Browsing fills the folder through the mocked pickDirectory. The scan button stays disabled
    /// until then, hence the wait before clicking it. Scanning may take a while, so the summary
    /// gets up to 20 seconds.
    /// </summary>
    private static IRenderedComponent<ImageImportComponent> RenderAndScan(BunitContext ctx)
    {
        var importer = ctx.Render<ImageImportComponent>();
        importer.Find("button.image-import-folder__browse").Click();
        importer.WaitForAssertion(() => Assert.False(importer.Find("button.image-import-folder__scan").HasAttribute("disabled")));
        importer.Find("button.image-import-folder__scan").Click();
        importer.WaitForAssertion(() => Assert.Contains("Scan: ", importer.Find(".image-import-scan-summary").TextContent), TimeSpan.FromSeconds(20));
        return importer;
    }

    [Fact]
    public async Task Scanning_shows_the_frames_header_values_and_star_metrics_and_processing_posts_the_import()
    {
        // FITS string values are written in single quotes; numbers are left bare.
        WriteFits(Path.Combine(_directory, "M42_Ha_0001.fits"), StarField(200, 160), 200, 160,
            ("DATE-OBS", "'2026-01-15T22:30:00'"), ("EXPTIME", "120.0"), ("FILTER", "'Ha'"),
            ("OBJECT", "'M42'"), ("GAIN", "100"));

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var importer = RenderAndScan(ctx);

        var row = importer.Find(".image-import-review-row");
        var headers = row.QuerySelectorAll(".image-import-header-value").Select(e => e.TextContent).ToList();
        Assert.Contains("Exposure: 120s", headers);
        Assert.Contains("Filter: Ha", headers);
        Assert.Contains("Gain: 100", headers);
        Assert.Contains("Object: M42", headers);
        // The DATE-OBS value '2026-01-15T22:30:00' is expected back with a space in place of the
        // T.
        Assert.Contains("Date: 2026-01-15 22:30:00", headers);
        // The object name matches the scheduled target, so the frame is assigned to it.
        Assert.Contains("Target: M42", headers);

        var metrics = row.QuerySelector(".image-import-metrics")!.TextContent;
        var stars = int.Parse(Regex.Match(metrics, @"Stars (\d+)").Groups[1].Value, CultureInfo.InvariantCulture);
        // Six stars are written; the range allows a detector to miss or split a few.
        Assert.InRange(stars, 4, 8);
        var hfr = double.Parse(Regex.Match(metrics, @"HFR ([\d.]+) px").Groups[1].Value, CultureInfo.InvariantCulture);
        // For a Gaussian with sigma 1.7 px, the half-flux diameter is 2 × 1.1774 × 1.7 ≈ 4.0 px,
        // inside 3–5. That is also the value later compared with HfdPixels.
        Assert.InRange(hfr, 3.0, 5.0);

        importer.Find("button.image-import-review-process").Click();
        // Bulk-upsert is awaited as the later of the two posts, after which the batch post is
        // inspected.
        importer.WaitForAssertion(() => Assert.Single(backend.Sent(HttpMethod.Post, "/api/scheduler/captured-images/bulk-upsert")), TimeSpan.FromSeconds(20));

        // Assert.Single also proves the batch was posted exactly once.
        var batch = JsonSerializer.Deserialize<AstroImageBatchCreateRequestDto>(Assert.Single(backend.Sent(HttpMethod.Post, "/api/astroimage/batch")).Body!, Json)!;
        var image = Assert.Single(batch.Images);
        Assert.Equal("M42_Ha_0001.fits", image.FileName);
        Assert.Equal(_targetId, image.ScheduledTargetId);
        Assert.Equal("Ha", image.Filter);
        Assert.Equal(120f, image.ExposureTime);
        Assert.Equal(100f, image.Gain);
        Assert.Equal(new DateTime(2026, 1, 15, 22, 30, 0), image.CaptureDate);
        // AdditionalFitsHeaders is a JSON object held in a string; its STARCNT must equal the
        // count shown in the review.
        var metricHeaders = JsonSerializer.Deserialize<Dictionary<string, string>>(image.AdditionalFitsHeaders!)!;
        Assert.Equal(stars.ToString(CultureInfo.InvariantCulture), metricHeaders["STARCNT"]);

        // The capture linked to the target carries the measured metrics.
        var links = JsonSerializer.Deserialize<CapturedImageBulkUpsertRequestDto>(backend.Sent(HttpMethod.Post, "/api/scheduler/captured-images/bulk-upsert").Single().Body!, Json)!;
        var link = Assert.Single(links.Images);
        Assert.Equal(image.Id, link.AstroImageId);
        Assert.Equal(stars, link.StarCount);
        // It keeps the analysis' HFD as shown, as recalculate-metrics keeps it.
        Assert.Equal(hfr, link.HfdPixels!.Value, 2);

        // The processed frame leaves the review.
        importer.WaitForAssertion(() => Assert.Empty(importer.FindAll(".image-import-review-row")));
    }

    [Fact]
    public async Task A_file_that_is_not_an_image_is_listed_as_unreadable_and_never_enters_the_review()
    {
        // The .fits extension gets the file scanned, but the content is plain text.
        File.WriteAllText(Path.Combine(_directory, "notes.fits"), "these are observing notes, not a frame");

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var importer = RenderAndScan(ctx);

        // The summary counts the file as unreadable, not as skipped.
        Assert.Contains("0 frame(s) read, 0 skipped, 1 unreadable", importer.Find(".image-import-scan-summary").TextContent);
        Assert.Contains("notes.fits: not a readable FITS or XISF image.", importer.Find(".image-import-scan-failures").TextContent);
        Assert.Empty(importer.FindAll(".image-import-review-row"));
        Assert.Empty(importer.FindAll("button.image-import-review-process"));
        Assert.Empty(backend.Sent(HttpMethod.Post, "/api/astroimage/batch"));
    }

    [Fact]
    public async Task A_light_frame_without_a_scheduled_target_stops_the_processing_before_anything_is_posted()
    {
        WriteFits(Path.Combine(_directory, "NGC7000_L_0001.fits"), StarField(200, 160), 200, 160,
            ("EXPTIME", "60.0"), ("FILTER", "'L'"), ("OBJECT", "'NGC7000'"));

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        var toasts = new List<(EToastType Type, string Message)>();
        // The lock is needed because the event may be raised on another thread than the one
        // running the assertion.
        ctx.Services.GetRequiredService<INotificationEventService>().OnShow += (type, message, _, _) =>
        {
            lock (toasts)
                toasts.Add((type, message));
        };
        var importer = RenderAndScan(ctx);
        // OBJECT NGC7000 matches no scheduled target (the only one is M42), so the row shows no
        // Target header.
        Assert.DoesNotContain("Target:", importer.Find(".image-import-review-row").TextContent);

        importer.Find("button.image-import-review-process").Click();

        importer.WaitForAssertion(() =>
        {
            lock (toasts)
                Assert.Contains(toasts, t => t.Type == EToastType.Warning && t.Message.Contains("1 image(s) marked for import don't have a scheduled target", StringComparison.Ordinal));
        }, TimeSpan.FromSeconds(10));
        // Nothing is posted, and the row stays in the review.
        Assert.Empty(backend.Sent(HttpMethod.Post, "/api/astroimage/batch"));
        Assert.Single(importer.FindAll(".image-import-review-row"));
    }

    [Fact]
    public async Task A_rows_own_new_target_wins_over_the_target_chosen_for_its_group()
    {
        // Both frames share OBJECT NGC7000, so they fall into the same review group.
        foreach (var name in new[] { "NGC7000_L_0001.fits", "NGC7000_L_0002.fits" })
            WriteFits(Path.Combine(_directory, name), StarField(200, 160), 200, 160, ("EXPTIME", "60.0"), ("OBJECT", "'NGC7000'"));

        await using var ctx = new BunitContext();
        // The new-target dialog the row opens lists the target templates.
        Register(ctx).Answer = (request, body) => request.RequestUri!.AbsolutePath == "/api/scheduler/target-templates" ? (HttpStatusCode.OK, "[]") : ImportBackend(request, body);
        var importer = RenderAndScan(ctx);
        // Waits until the group selector lists M42, then picks it by its id string.
        importer.WaitForAssertion(() => Assert.Contains("M42", importer.Find(".image-import-group__header select").TextContent));
        importer.Find(".image-import-group__header select").Change(_targetId.ToString());
        importer.Find(".image-import-review-row[data-file='NGC7000_L_0002.fits'] button.image-import-new-target").Click();
        var created = new ScheduledTargetDto { Id = Guid.NewGuid(), Name = "NGC 7000 east" };
        var dialog = importer.FindComponent<Blazor.UI.RCL.Components.Scheduler.CreateScheduledTargetDialog>();
        // Calls the dialog's callback on the renderer's dispatcher, as if the user had created a
        // target.
        await importer.InvokeAsync(() => dialog.Instance.OnTargetCreated.InvokeAsync(created));

        // Reads one row's Target header, chosen by its data-file attribute.
        string Target(string file) => importer.Find($".image-import-review-row[data-file='{file}'] [data-header='Target']").TextContent;
        Assert.Equal("Target: M42", Target("NGC7000_L_0001.fits"));
        Assert.Equal("Target: NGC 7000 east", Target("NGC7000_L_0002.fits"));
    }

    #region Frame writing

    /// <summary>
    /// Six stars at fractional positions, with peaks of 4000 to 12000 above the background.
    /// </summary>
    private static readonly (double X, double Y, double Amplitude)[] Stars =
    [
        (30.3, 25.6, 9000), (70.0, 40.2, 4000), (150.7, 30.4, 12000),
        (45.5, 120.1, 5000), (110.2, 100.8, 6000), (170.4, 135.3, 7000)
    ];

    /// <summary>Gaussian stars (sigma 1.7 px, FWHM about 4 px) on a noisy background.</summary>
    private static ushort[] StarField(int width, int height)
    {
        const double sigma = 1.7, background = 1200, noise = 20;
        // The fixed seed gives the same noise on every run, so the measured metrics stay
        // reproducible.
        var random = new Random(7);
        var pixels = new ushort[width * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var value = background;
                foreach (var (sx, sy, amplitude) in Stars)
                {
                    // The squared distance feeds a Gaussian profile; at one sigma from the centre
                    // a star adds amplitude × 0.607.
                    var r2 = (x - sx) * (x - sx) + (y - sy) * (y - sy);
                    value += amplitude * Math.Exp(-r2 / (2 * sigma * sigma));
                }

                // A Box–Muller draw gives a standard normal value; 1 − NextDouble lies in (0, 1],
                // so Log never receives 0.
                var gaussian = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                // Rounded and clamped to the ushort range, then stored row by row. The brightest
                // peak, about 1200 + 12000, stays far below 65535.
                pixels[y * width + x] = (ushort)Math.Clamp(Math.Round(value + noise * gaussian), 0, 65535);
            }
        }

        return pixels;
    }

    /// <summary>BITPIX 16 with BZERO 32768, as unsigned 16-bit camera frames are written.</summary>
    private static void WriteFits(string path, ushort[] pixels, int width, int height, params (string Key, string Value)[] cards)
    {
        var header = new StringBuilder();
        // Each card has its key padded to 8 characters, then "= " and the value, and the whole
        // card is padded to 80 characters.
        void Card(string key, string value) => header.Append($"{key,-8}= {value}".PadRight(80));
        Card("SIMPLE", "T");
        Card("BITPIX", "16");
        Card("NAXIS", "2");
        Card("NAXIS1", width.ToString(CultureInfo.InvariantCulture));
        Card("NAXIS2", height.ToString(CultureInfo.InvariantCulture));
        Card("BZERO", "32768");
        Card("BSCALE", "1");
        foreach (var (key, value) in cards)
            Card(key, value);
        header.Append("END".PadRight(80));
        // The header is padded with spaces to a whole number of 2880-byte blocks, which is 36
        // cards.
        while (header.Length % 2880 != 0)
            header.Append(' ');

        // The data length is rounded up to whole 2880-byte blocks: 200 × 160 × 2 = 64000 bytes
        // becomes 23 blocks, or 66240 bytes, with zero padding.
        var data = new byte[(pixels.Length * 2 + 2879) / 2880 * 2880];
        for (var i = 0; i < pixels.Length; i++)
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(i * 2), (short)(pixels[i] - 32768));

        // The file is the header bytes followed directly by the data.
        File.WriteAllBytes(path, [.. Encoding.ASCII.GetBytes(header.ToString()), .. data]);
    }

    #endregion
}
