/*
 * Renders the image import page and the target images page through bUnit, using the app's own
 * service registrations. Every HTTP call the pages make lands in an in-memory handler, which
 * records it and replies through a delegate that each test assigns. Register routes both named
 * HttpClients to that handler. PickDirectory stubs the JS folder picker so that Browse yields the
 * per-test temp directory. Each test first writes a FITS frame into that directory with WriteFits
 * and StarField, then drives the page with clicks and checks both the markup and the request
 * bodies the handler captured.
 */
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components;
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Blazor.UI.RCL.Components.Pages.AImage;
using Blazor.UI.RCL.Extensions;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.ATarget;

namespace Blazor.Tests;

/// <summary>
/// The import page and the target images page rendered with the app's own registrations
/// (AddHttpClientServices, AddLocalServices); frames are written by the test, the backend is an
/// HttpClient handler the test fills.
/// </summary>
public sealed class ImageLibraryTests : IDisposable
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the same options build
    /// canned responses and decode captured bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own directory and its own
    /// import sees only the frames it wrote.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "image-library-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The one target the import tests select and the list test queries by; posted and listed
    /// ScheduledTargetId values are compared against it.
    /// </summary>
    private readonly Guid _targetId = Guid.NewGuid();

    public ImageLibraryTests() => Directory.CreateDirectory(_directory);

    public void Dispose()
    {
        // Only IOException is swallowed, so a leftover open file does not fail the run while other
        // exceptions still surface.
        try { Directory.Delete(_directory, recursive: true); } catch (IOException) { }
    }

    /// <summary>
    /// The primary handler of both named clients: it logs each request, then lets Answer choose the
    /// reply.
    /// </summary>
    private sealed class Backend : HttpMessageHandler
    {
        /// <summary>
        /// With the default delegate every request gets 404 until a test assigns its own.
        /// </summary>
        public Func<HttpRequestMessage, string?, (HttpStatusCode, string)?> Answer { get; set; } = (_, _) => null;
        public List<(HttpMethod Method, string Path, string? Body)> Requests { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before Answer runs so that the delegate and the log both get it as
            // text; requests without content log null.
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            // Reads in Sent take the same lock, because the page may send while a test is polling.
            lock (Requests)
                Requests.Add((request.Method, request.RequestUri!.AbsolutePath, body));
            var answer = Answer(request, body);
            // A null answer becomes 404; otherwise the text goes out as UTF-8 JSON with the given
            // status, e.g. (OK, "false") for check-import.
            return answer is { } a
                ? new HttpResponseMessage(a.Item1) { Content = new StringContent(a.Item2, Encoding.UTF8, "application/json") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Matches the method and an ordinal path prefix and returns a copy. For example, Put with
        /// "/api/astroimage/" catches "/api/astroimage/{id}".
        /// </summary>
        public List<(HttpMethod Method, string Path, string? Body)> Sent(HttpMethod method, string pathStart)
        {
            lock (Requests)
                return Requests.Where(r => r.Method == method && r.Path.StartsWith(pathStart, StringComparison.Ordinal)).ToList();
        }
    }

    /// <summary>
    /// Loose JS mode makes unplanned JS calls return defaults instead of throwing. The empty
    /// configuration, logging and localization are supplied before the app's own registrations are
    /// added.
    /// </summary>
    private Backend Register(BunitContext ctx)
    {
        var backend = new Backend();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        ctx.Services.AddLogging();
        ctx.Services.AddLocalization();
        // Both names share one handler and base address, so calls from either client end up in the
        // same log.
        ctx.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClient("PublicAPI", client => client.BaseAddress = new Uri("https://backend.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => backend);
        ctx.Services.AddHttpClientServices();
        ctx.Services.AddLocalServices();
        return backend;
    }

    private static string Serialize<T>(T value) => JsonSerializer.Serialize(value, Json);

    /// <summary>
    /// Any pickDirectory call, whatever its arguments, resolves to the given path; this is what the
    /// Browse button receives.
    /// </summary>
    private void PickDirectory(BunitContext ctx, string directory)
    {
        var module = ctx.JSInterop.SetupModule("./js/fileInterop.js");
        module.Setup<string?>("pickDirectory", _ => true).SetResult(directory);
    }

    /// <summary>
    /// Answers the three calls an import makes: the target list, check-import (answered false) and
    /// the image POST. Any other path falls through to 404.
    /// </summary>
    private (HttpStatusCode, string)? ImportBackend(HttpRequestMessage request, string? body)
    {
        var path = request.RequestUri!.AbsolutePath;
        if (request.Method == HttpMethod.Get && path == "/api/targets")
            return (HttpStatusCode.OK, Serialize(new[] { new TargetDto { Id = _targetId, Name = "M42" } }));
        if (request.Method == HttpMethod.Get && path == "/api/astroimage/check-import")
            return (HttpStatusCode.OK, "false");
        if (request.Method == HttpMethod.Post && path == "/api/astroimage")
        {
            // The posted DTO is echoed back with a new Id, so the page gets a record shaped like a
            // stored one.
            var posted = JsonSerializer.Deserialize<AstroImageDto>(body!, Json)!;
            posted.Id = Guid.NewGuid();
            return (HttpStatusCode.OK, Serialize(posted));
        }
        return null;
    }

    [Fact]
    public async Task Import_reads_the_frame_header_shows_it_and_posts_the_image_to_the_backend()
    {
        // Text cards are quoted and numeric ones bare; each value reappears in the assertions on
        // the row and on the posted body.
        WriteFits(Path.Combine(_directory, "M42_Ha_0001.fits"), StarField(96, 80), 96, 80,
            ("DATE-OBS", "'2026-01-15T22:30:00'"), ("EXPTIME", "120.0"), ("FILTER", "'Ha'"),
            ("OBJECT", "'M42'"), ("GAIN", "100"), ("STARCNT", "42"));

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = ImportBackend;
        PickDirectory(ctx, _directory);

        var page = ctx.Render<ImportImages>();
        // The target list loads asynchronously, so the select is polled until the option exists
        // before it is changed.
        page.WaitForAssertion(() => Assert.Contains("M42", page.Find("select").InnerHtml));
        page.Find("select").Change(_targetId.ToString());
        page.FindAll("button").First(b => b.TextContent.Contains("Browse")).Click();
        // The readonly input showing the directory confirms that the picked path reached the page
        // before Import is clicked.
        page.WaitForAssertion(() => Assert.Equal(_directory, page.Find("input[readonly]").GetAttribute("value")));

        page.FindAll("button").First(b => b.TextContent.Contains("Import Images")).Click();

        // The import runs asynchronously, and the longer timeout leaves room for the file work
        // before the summary line appears.
        page.WaitForAssertion(() => Assert.Contains("1 imported, 0 skipped, 0 failed", page.Markup), TimeSpan.FromSeconds(10));
        var row = page.FindAll("tbody tr").Single().TextContent;
        Assert.Contains("M42_Ha_0001.fits", row);
        // EXPTIME 120.0 is displayed with an "s" suffix.
        Assert.Contains("120.0s", row);
        Assert.Contains("Ha", row);

        // Exactly one POST is allowed; its body is decoded to check how each header card was
        // mapped to a DTO field.
        var post = Assert.Single(backend.Sent(HttpMethod.Post, "/api/astroimage"));
        var sent = JsonSerializer.Deserialize<AstroImageDto>(post.Body!, Json)!;
        Assert.Equal(_targetId, sent.ScheduledTargetId);
        Assert.Equal("M42_Ha_0001.fits", sent.FileName);
        Assert.Equal("Ha", sent.Filter);
        Assert.Equal(120f, sent.ExposureTime);
        Assert.Equal(100f, sent.Gain);
        Assert.Equal("M42", sent.ObjectName);
        // DateTime equality ignores Kind, so this holds whether DATE-OBS was read as UTC or
        // unspecified.
        Assert.Equal(new DateTime(2026, 1, 15, 22, 30, 0), sent.CaptureDate);
        // Star metrics already written into the frame travel with the import.
        Assert.Equal(42, sent.StarCount);
    }

    [Fact]
    public async Task A_file_that_is_not_an_image_is_listed_as_failed_and_nothing_is_posted()
    {
        // Only the extension looks like a frame; the content is plain text, so it must be counted
        // as failed, named in the warning and never posted.
        File.WriteAllText(Path.Combine(_directory, "notes.fits"), "these are observing notes, not a frame");

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = ImportBackend;
        PickDirectory(ctx, _directory);

        var page = ctx.Render<ImportImages>();
        page.WaitForAssertion(() => Assert.Contains("M42", page.Find("select").InnerHtml));
        page.Find("select").Change(_targetId.ToString());
        page.FindAll("button").First(b => b.TextContent.Contains("Browse")).Click();
        page.WaitForAssertion(() => Assert.Equal(_directory, page.Find("input[readonly]").GetAttribute("value")));
        page.FindAll("button").First(b => b.TextContent.Contains("Import Images")).Click();

        page.WaitForAssertion(() => Assert.Contains("0 imported, 0 skipped, 1 failed", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Failed to import 1 files", page.Markup);
        Assert.Contains("notes.fits", page.Find(".alert-warning").TextContent);
        Assert.Empty(backend.Sent(HttpMethod.Post, "/api/astroimage"));
    }

    [Fact]
    public async Task Target_images_lists_what_the_backend_holds_and_measures_stars_of_a_selected_frame()
    {
        // Large enough that all six Stars fall inside; the farthest is at (170.4, 135.3).
        const int width = 200, height = 160;
        WriteFits(Path.Combine(_directory, "M42_L_0001.fits"), StarField(width, height), width, height, ("EXPTIME", "300.0"));

        // The frame record has a file on disk and an object name that matches the target; the
        // other record names a different object and has no file.
        var frame = new AstroImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = _targetId, FileName = "M42_L_0001.fits", FilePath = _directory,
            Filter = "L", ExposureTime = 300, Gain = 100, Offset = 50, ObjectName = "M42",
            CaptureDate = new DateTime(2026, 1, 15, 22, 30, 0, DateTimeKind.Utc)
        };
        var other = new AstroImageDto
        {
            Id = Guid.NewGuid(), ScheduledTargetId = _targetId, FileName = "M42_R_0002.fits", FilePath = _directory,
            Filter = "R", ExposureTime = 180, Gain = 100, Offset = 50, ObjectName = "Orion",
            CaptureDate = new DateTime(2026, 1, 15, 23, 0, 0, DateTimeKind.Utc)
        };

        await using var ctx = new BunitContext();
        var backend = Register(ctx);
        backend.Answer = (request, body) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            // Each route the page calls is answered, and PUT echoes the body, so the page receives
            // back exactly the record it sent.
            if (request.Method == HttpMethod.Get && path == $"/api/astroimage/target/{_targetId}")
                return (HttpStatusCode.OK, Serialize(new[] { frame, other }));
            if (request.Method == HttpMethod.Get && path == $"/api/astroimage/{frame.Id}")
                return (HttpStatusCode.OK, Serialize(frame));
            if (request.Method == HttpMethod.Put && path == $"/api/astroimage/{frame.Id}")
                return (HttpStatusCode.OK, body!);
            if (request.Method == HttpMethod.Get && path == $"/api/targets/{_targetId}")
                return (HttpStatusCode.OK, Serialize(new TargetDto { Id = _targetId, Name = "M42" }));
            // Statistics routes match by prefix whatever follows; the totals agree with the two
            // records, 300 + 180 = 480.
            if (path.StartsWith("/api/ImageStatistics/exposure-summary/", StringComparison.Ordinal))
                return (HttpStatusCode.OK, Serialize(new Dictionary<string, double> { ["L"] = 300, ["R"] = 180 }));
            if (path.StartsWith("/api/ImageStatistics/total-exposure/", StringComparison.Ordinal))
                return (HttpStatusCode.OK, "480");
            return null;
        };

        // Opened by its address, through the router, as a link opens it.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"/targets/{_targetId}");
        // Found wraps each match in a RouteView built by hand, so the page receives its route
        // parameters the way it does in the app.
        var page = ctx.Render<Router>(p => p
            .Add(r => r.AppAssembly, typeof(TargetImages).Assembly)
            .Add(r => r.Found, (RouteData route) => builder =>
            {
                builder.OpenComponent<RouteView>(0);
                builder.AddComponentParameter(1, nameof(RouteView.RouteData), route);
                builder.CloseComponent();
            }));

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), TimeSpan.FromSeconds(10));
        var rows = page.FindAll("tbody tr").Select(r => r.TextContent).ToList();
        // File names appear shortened with an ellipsis, so the rows are matched on the shortened
        // text.
        Assert.Contains(rows, r => r.Contains("M42_L_0001...") && r.Contains("M42"));
        Assert.Contains(rows, r => r.Contains("M42_R_0002...") && r.Contains("Orion"));
        // The object name that differs from the target's name is flagged.
        Assert.Single(page.FindAll("td.text-warning"));

        // Selects only the record whose file exists, by the checkbox id built from its Id.
        page.Find($"#img-{frame.Id}").Change(true);
        page.FindAll("button").First(b => b.TextContent.Contains("Calculate Quality Metrics")).Click();

        // The PUT marks that measuring is finished; the wide timeout covers star analysis of a
        // 200×160 frame.
        page.WaitForAssertion(() => Assert.Single(backend.Sent(HttpMethod.Put, "/api/astroimage/")), TimeSpan.FromSeconds(20));
        var updated = JsonSerializer.Deserialize<AstroImageDto>(backend.Sent(HttpMethod.Put, "/api/astroimage/").Single().Body!, Json)!;
        Assert.Equal(frame.Id, updated.Id);
        // Six stars are written but the count only has to fall between 4 and 8. The FWHM range 2
        // to 6 brackets 2.3548 × 1.7 ≈ 4.0 px.
        Assert.InRange(updated.StarCount ?? 0, 4, 8);
        Assert.InRange(updated.AverageFwhm ?? 0, 2.0, 6.0);
        Assert.NotNull(updated.LastAnalyzedDate);
    }

    #region Frame writing

    /// <summary>
    /// Star centres and peak heights above the background; fractional centres put each peak between
    /// pixels.
    /// </summary>
    private static readonly (double X, double Y, double Amplitude)[] Stars =
    [
        (30.3, 25.6, 9000), (70.0, 40.2, 4000), (150.7, 30.4, 12000),
        (45.5, 120.1, 5000), (110.2, 100.8, 6000), (170.4, 135.3, 7000)
    ];

    /// <summary>
    /// Gaussian stars (sigma 1.7 px, FWHM about 4 px) on a noisy background; stars that fall
    /// outside a smaller frame simply add nothing to it.
    /// </summary>
    private static ushort[] StarField(int width, int height)
    {
        // Sigma 1.7 gives an FWHM of 2.3548 × 1.7 ≈ 4.0 px; background and noise are in pixel
        // counts.
        const double sigma = 1.7, background = 1200, noise = 20;
        // The fixed seed makes the noise, and so the detections, identical on every run.
        var random = new Random(7);
        var pixels = new ushort[width * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var value = background;
                foreach (var (sx, sy, amplitude) in Stars)
                {
                    // Every star is summed at every pixel; distant ones add almost nothing, e.g.
                    // r2 = 100 gives exp(-100 / 5.78) ≈ 3e-8.
                    var r2 = (x - sx) * (x - sx) + (y - sy) * (y - sy);
                    value += amplitude * Math.Exp(-r2 / (2 * sigma * sigma));
                }

                // Box-Muller turns two uniform draws into one standard normal value; 1 −
                // NextDouble lies in (0, 1], so the log never sees zero.
                var gaussian = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                // Rounding and clamping to 0..65535 happen before the cast, so an out-of-range sum
                // cannot wrap.
                pixels[y * width + x] = (ushort)Math.Clamp(Math.Round(value + noise * gaussian), 0, 65535);
            }
        }

        return pixels;
    }

    /// <summary>
    /// BITPIX 16 with BZERO 32768, as unsigned 16-bit camera frames are written.
    /// </summary>
    private static void WriteFits(string path, ushort[] pixels, int width, int height, params (string Key, string Value)[] cards)
    {
        var header = new StringBuilder();
        // Each card is the key padded to 8 columns, then "= " and the value, padded to 80
        // characters, e.g. "EXPTIME = 120.0" followed by spaces.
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
        // END closes the header, which is then space-padded to a multiple of 2880 bytes, the FITS
        // block size.
        header.Append("END".PadRight(80));
        while (header.Length % 2880 != 0)
            header.Append(' ');

        // The data area is rounded up to whole 2880-byte blocks: 96×80 pixels take 15360 bytes,
        // which becomes 6 blocks or 17280 bytes, and the tail stays zero.
        var data = new byte[(pixels.Length * 2 + 2879) / 2880 * 2880];
        for (var i = 0; i < pixels.Length; i++)
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(i * 2), (short)(pixels[i] - 32768));

        File.WriteAllBytes(path, [.. Encoding.ASCII.GetBytes(header.ToString()), .. data]);
    }

    #endregion
}
