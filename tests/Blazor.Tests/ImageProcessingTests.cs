/*
 * Exercises the image services directly, without a UI. Frames are written into a per-test temp
 * directory as FITS or XISF with known header cards and pixels. They are then read back through
 * the metadata, pixel, analyzer and calibration services and checked against values worked out
 * from how they were written. The constructor builds the services in dependency order: metadata
 * over the FITS reader, and calibration over both, with the calibration library file kept in the
 * same directory. WriteFrame chooses the format from the extension, so each Theory runs one set of
 * assertions against both formats.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using Blazor.Model.AImage;
using Blazor.Services.Core.AImage;
using Blazor.Services.Core.FITS;
using Microsoft.Extensions.Logging.Abstractions;

namespace Blazor.Tests;

/// <summary>
/// FITS/XISF metadata, star analysis and local calibration on small frames written here.
/// </summary>
public sealed class ImageProcessingTests : IDisposable
{
    /// <summary>
    /// Shared by the generator and the HFR expectation; the FWHM is 2.3548 × 1.7 ≈ 4.0 px.
    /// </summary>
    private const double StarSigma = 1.7;

    /// <summary>
    /// Spread across a 200×160 frame with amplitudes from 2500 to 12000. The fractional centres
    /// test sub-pixel centroids to within 0.3 px.
    /// </summary>
    private static readonly (double X, double Y, double Amplitude)[] Stars =
    [
        (30.3, 25.6, 9000),
        (95.0, 40.2, 4000),
        (160.7, 30.4, 12000),
        (45.5, 120.1, 2500),
        (110.2, 100.8, 6000),
        (170.4, 135.3, 3000)
    ];

    /// <summary>
    /// A separate directory per test instance, removed in Dispose together with the calibration
    /// library file.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "image-processing-tests-" + Guid.NewGuid().ToString("N"));
    private readonly FitsService _fitsService = new(NullLogger<FitsService>.Instance);
    private readonly FitsImageService _fitsImageService = new(NullLogger<FitsImageService>.Instance);
    private readonly FitsMetadataService _metadataService;
    private readonly AstroImageAnalyzerService _analyzer = new(NullLogger<AstroImageAnalyzerService>.Instance);
    private readonly LocalCalibrationService _calibrationService;

    public ImageProcessingTests()
    {
        Directory.CreateDirectory(_directory);
        _metadataService = new FitsMetadataService(_fitsService, NullLogger<FitsMetadataService>.Instance);
        // The library file sits under the temp directory, so the registered masters disappear
        // along with it.
        _calibrationService = new LocalCalibrationService(
            _fitsImageService,
            _metadataService,
            NullLogger<LocalCalibrationService>.Instance,
            Path.Combine(_directory, "library.json"));
    }

    public void Dispose()
    {
        Directory.Delete(_directory, recursive: true);
    }

    [Theory]
    [InlineData(".fits")]
    [InlineData(".xisf")]
    public async Task HeaderValuesAreReadIntoImageMetadata(string extension)
    {
        var path = Path.Combine(_directory, "light" + extension);
        // The cards include a quoted value with a space, a float written as "120." and a negative
        // temperature.
        WriteFrame(path, new ushort[16 * 8], 16, 8,
            ("OBJECT", "'M 42'"),
            ("IMAGETYP", "'Light Frame'"),
            ("EXPTIME", "120."),
            ("FILTER", "'Ha'"),
            ("GAIN", "100"),
            ("CCD-TEMP", "-10.5"),
            ("DATE-OBS", "'2024-03-01T21:15:30'"),
            ("OBJCTRA", "'05 35 18.0'"));
        var targetId = Guid.NewGuid();

        // The target id and checksum passed in are only carried through; the test asserts they
        // come back unchanged.
        var image = await _metadataService.ReadFitsMetadataAsync(path, targetId, "abc123");

        Assert.NotNull(image);
        Assert.Equal("M 42", image.ObjectName);
        Assert.Equal(120f, image.ExposureTime);
        Assert.Equal("Ha", image.Filter);
        Assert.Equal(100f, image.Gain);
        Assert.Equal(-10.5f, image.SensorTemperature);
        Assert.Equal(new DateTime(2024, 3, 1, 21, 15, 30, DateTimeKind.Utc), image.CaptureDate);
        // OBJCTRA is in hours, minutes and seconds: 5 + 35/60 + 18/3600 = 5.5883 hours, compared
        // to 3 decimals.
        Assert.Equal(5.5883, image.RightAscension!.Value, 3);
        // IMAGETYP "Light Frame" must not be treated as a calibration frame.
        Assert.False(image.IsCalibrationFrame);
        Assert.Equal(targetId, image.ScheduledTargetId);
        Assert.Equal("abc123", image.Checksum);
        Assert.Equal("light" + extension, image.FileName);
        Assert.Equal(_directory, image.FilePath);
    }

    [Fact]
    public async Task HeaderBatchIsWrittenIntoFitsAndReadBack()
    {
        var fitsPath = Path.Combine(_directory, "frame.fits");
        var xisfPath = Path.Combine(_directory, "frame.xisf");
        WriteFrame(fitsPath, new ushort[16 * 8], 16, 8, ("OBJECT", "'M 42'"));
        WriteFrame(xisfPath, new ushort[16 * 8], 16, 8, ("OBJECT", "'M 42'"));
        var id = Guid.NewGuid();

        // One call writes the id, the checksum and an extra HFR card. Each is then read back by a
        // different route, and the existing OBJECT card must still be there.
        var written = await _metadataService.UpdateFitsHeaderBatchAsync(
            fitsPath, id, "sum-1", null, new Dictionary<string, object> { ["HFR"] = 2.25 });

        Assert.True(written);
        Assert.Equal("sum-1", await _metadataService.GetChecksumFromHeaderAsync(fitsPath));
        var headers = await _metadataService.ReadEmbeddedHeadersAsync(fitsPath);
        // The id is stored in the hyphenated D format under AM_ID.
        Assert.Equal(id.ToString("D"), headers["AM_ID"]);
        Assert.Equal(2.25, double.Parse(headers["HFR"], CultureInfo.InvariantCulture));
        Assert.Equal("M 42", headers["OBJECT"]);
        // XISF headers are read but never rewritten.
        Assert.False(await _metadataService.UpdateFitsHeaderBatchAsync(xisfPath, id, "sum-1"));
    }

    [Theory]
    [InlineData(".fits")]
    [InlineData(".xisf")]
    public async Task AnalyzerFindsTheSyntheticStarsWithTheirHfr(string extension)
    {
        const int width = 200;
        const int height = 160;
        var path = Path.Combine(_directory, "stars" + extension);
        // With seed 7, background 1000 and noise 15, the assertions below expect a background
        // within 995..1005 and noise within 13..17.
        WriteFrame(path, SyntheticStarField(width, height, background: 1000, noise: 15, seed: 7), width, height);

        // Pixels go through the same reader as the services, so the FITS BZERO offset and the XISF
        // little-endian UInt16 block are both decoded.
        var (pixels, readWidth, readHeight) = await _fitsImageService.ReadRawPixelDataAsync(path);
        var result = await _analyzer.AnalyzeImageAsync(pixels, readWidth, readHeight);

        Assert.Equal(Stars.Length, result.StarCount);
        foreach (var star in Stars)
        {
            // Each written star must have a detection within 0.3 px on both axes.
            Assert.Contains(result.DetectedStars, found => Math.Abs(found.X - star.X) < 0.3 && Math.Abs(found.Y - star.Y) < 0.3);
        }

        // A Gaussian's half-flux radius is half its FWHM: 2.3548 × 1.7 / 2 ≈ 2.0 px.
        var expectedHfr = 2.3548 * StarSigma / 2;
        // AverageHfd is halved to compare with the 2.0 px radius within ±10%; the FWHM may vary by
        // ±15% around 4.0 px.
        Assert.InRange(result.AverageHfd / 2, expectedHfr * 0.9, expectedHfr * 1.1);
        Assert.InRange(result.AverageFwhm, 2 * expectedHfr * 0.85, 2 * expectedHfr * 1.15);
        // The stars are round, so the eccentricity stays low.
        Assert.InRange(result.AverageEccentricity, 0, 0.45);
        Assert.InRange(result.BackgroundLevel, 995, 1005);
        Assert.InRange(result.NoiseLevel, 13, 17);
    }

    [Fact]
    public async Task ElongatedStarHasItsAxisRatioAsEccentricity()
    {
        const int width = 64;
        const int height = 64;
        var pixels = new ushort[width * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // σx = 3, σy = 1.5: axes 2 : 1, so eccentricity sqrt(1 − 1/4) ≈ 0.87.
                var dx = x - 32.0;
                var dy = y - 32.0;
                // The exponent divisors 18 and 4.5 are 2σ² for σx 3 and σy 1.5. The (x + y) % 3
                // term adds a 0–2 ripple to the 500 background, and the peak is 8000.
                pixels[y * width + x] = (ushort)Math.Round(500 + (x + y) % 3 + 8000 * Math.Exp(-(dx * dx / 18 + dy * dy / 4.5)));
            }
        }

        var result = await _analyzer.AnalyzeImageForReviewAsync(pixels, width, height);

        var star = Assert.Single(result.DetectedStars);
        Assert.InRange(star.Eccentricity, 0.8, 0.93);
        Assert.InRange(star.SemiMajorAxis / star.SemiMinorAxis, 1.8, 2.2);
        // The long axis lies along x, so the angle must be within 5 of zero.
        Assert.InRange(Math.Abs(star.Theta), 0, 5);
    }

    [Fact]
    public async Task CalibrationSubtractsTheMatchingDarkAndDividesTheFlat()
    {
        const int width = 8;
        const int height = 4;
        var lightPath = Path.Combine(_directory, "light.fits");
        var darkPath = Path.Combine(_directory, "dark120.fits");
        var longDarkPath = Path.Combine(_directory, "dark300.fits");
        var flatPath = Path.Combine(_directory, "flat.fits");

        // Both ramps rise by 10 per index, so light − dark is exactly 1000 at every pixel.
        var light = Enumerable.Range(0, width * height).Select(i => (ushort)(1500 + 10 * i)).ToArray();
        var dark = Enumerable.Range(0, width * height).Select(i => (ushort)(500 + 10 * i)).ToArray();
        // Alternating 10000/30000 has mean 20000, so a flat pixel doubles or two-thirds the light.
        var flat = Enumerable.Range(0, width * height).Select(i => (ushort)(i % 2 == 0 ? 10000 : 30000)).ToArray();

        WriteFrame(lightPath, light, width, height, ("IMAGETYP", "'Light Frame'"), ("EXPTIME", "120."), ("GAIN", "100"), ("FILTER", "'Ha'"));
        WriteFrame(darkPath, dark, width, height, ("IMAGETYP", "'Dark Frame'"), ("EXPTIME", "120."), ("GAIN", "100"));
        // A 300 s dark with the same gain; the 120 s dark that matches the light's EXPTIME must be
        // chosen over it.
        WriteFrame(longDarkPath, Enumerable.Repeat((ushort)900, width * height).ToArray(), width, height, ("IMAGETYP", "'Dark Frame'"), ("EXPTIME", "300."), ("GAIN", "100"));
        // The flat's FILTER matches the light's Ha, which is what lets it be picked.
        WriteFrame(flatPath, flat, width, height, ("IMAGETYP", "'Flat Frame'"), ("FILTER", "'Ha'"));

        // The light passed among the masters is rejected with a message naming it; the other three
        // register.
        var registration = await _calibrationService.RegisterMasterFilesAsync([darkPath, longDarkPath, flatPath, lightPath]);
        Assert.Equal(3, registration.RegisteredEntries.Count);
        Assert.Contains(registration.SkippedMessages, message => message.Contains("light.fits"));

        var set = await _calibrationService.ResolveBestMatchAsync(new LocalCalibrationMatchRequest { SourceFilePath = lightPath });
        Assert.Equal("dark120.fits", set.DarkEntry?.FileName);
        Assert.Equal("flat.fits", set.FlatEntry?.FileName);
        Assert.Null(set.BiasEntry);

        // The out subdirectory does not exist beforehand; the assertion expects the write to
        // succeed anyway and shows its message if not.
        var write = await _calibrationService.WriteCalibratedImageAsync(lightPath, Path.Combine(_directory, "out", "light_cal.fits"), set);
        Assert.True(write.Success, write.Message);

        var (calibrated, calibratedWidth, calibratedHeight) = await _fitsImageService.ReadRawPixelDataAsync(write.OutputPath!);
        Assert.Equal((width, height), (calibratedWidth, calibratedHeight));
        // Even indices give 1000 × 20000 / 10000 = 2000; odd ones give 1000 × 20000 / 30000 =
        // 666.7, which is rounded to 667.
        for (var i = 0; i < calibrated.Length; i++)
        {
            // light − dark is 1000 everywhere; the flat scales it by 20000 / flat.
            Assert.Equal(i % 2 == 0 ? 2000 : 667, calibrated[i]);
        }

        // Header cards from the light, such as FILTER, must carry over into the calibrated output.
        var outputHeaders = await _metadataService.ReadEmbeddedHeadersAsync(write.OutputPath!);
        Assert.Equal("Ha", outputHeaders["FILTER"]);
    }

    [Fact]
    public async Task AFileThatIsNotFitsGivesNoMetadata()
    {
        var path = Path.Combine(_directory, "notes.fits");
        // The text is 41 characters × 200 = 8200 bytes, more than one 2880-byte block, yet it is
        // not a frame. All three readers must return null or empty for it.
        await File.WriteAllTextAsync(path, string.Concat(Enumerable.Repeat("This is a plain text file, not an image. ", 200)));

        Assert.Null(await _metadataService.ReadFitsMetadataAsync(path, Guid.NewGuid(), "abc"));
        Assert.Empty(await _metadataService.ReadEmbeddedHeadersAsync(path));
        Assert.Null(await _metadataService.GetChecksumFromHeaderAsync(path));
    }

    #region Frame writing

    /// <summary>
    /// Same generator as the import tests but with parameters; the seed fixes the noise so that
    /// results repeat.
    /// </summary>
    private static ushort[] SyntheticStarField(int width, int height, double background, double noise, int seed)
    {
        var random = new Random(seed);
        var pixels = new ushort[width * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var value = background;
                foreach (var (sx, sy, amplitude) in Stars)
                {
                    var r2 = (x - sx) * (x - sx) + (y - sy) * (y - sy);
                    value += amplitude * Math.Exp(-r2 / (2 * StarSigma * StarSigma));
                }

                // Box-Muller normal noise.
                var gaussian = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                // Clamped before the cast so that the sum cannot wrap outside 0..65535.
                pixels[y * width + x] = (ushort)Math.Clamp(Math.Round(value + noise * gaussian), 0, 65535);
            }
        }

        return pixels;
    }

    private static void WriteFrame(string path, ushort[] pixels, int width, int height, params (string Key, string Value)[] cards)
    {
        // Ordinal and case-sensitive, so only a lowercase .xisf gets the XISF writer.
        if (path.EndsWith(".xisf", StringComparison.Ordinal))
            WriteXisf(path, pixels, width, height, cards);
        else
            WriteFits(path, pixels, width, height, cards);
    }

    /// <summary>
    /// BITPIX 16 with BZERO 32768, the usual layout of unsigned 16-bit camera frames.
    /// </summary>
    private static void WriteFits(string path, ushort[] pixels, int width, int height, (string Key, string Value)[] cards)
    {
        var header = new StringBuilder();
        // Key padded to 8 columns, then "= " and the value, the whole card padded to 80
        // characters.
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
        // END, then space padding to a multiple of 2880 bytes.
        header.Append("END".PadRight(80));
        while (header.Length % 2880 != 0)
            header.Append(' ');

        // Whole 2880-byte blocks: 16×8 pixels take 256 bytes, which is rounded up to one block.
        var data = new byte[(pixels.Length * 2 + 2879) / 2880 * 2880];
        for (var i = 0; i < pixels.Length; i++)
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(i * 2), (short)(pixels[i] - 32768));

        File.WriteAllBytes(path, [.. Encoding.ASCII.GetBytes(header.ToString()), .. data]);
    }

    /// <summary>
    /// A monolithic XISF file: signature, header length, reserved word, XML header padded with
    /// NUL bytes, then the UInt16 pixel block (little-endian) as an attachment.
    /// </summary>
    private static void WriteXisf(string path, ushort[] pixels, int width, int height, (string Key, string Value)[] cards)
    {
        // The header space is fixed at 4096 bytes, so the pixels start at 16 + 4096 = 4112, the
        // offset recorded in the attachment location.
        const int headerLength = 4096;
        var dataPosition = 16 + headerLength;
        var keywords = string.Concat(cards.Select(card =>
            $"<FITSKeyword name=\"{card.Key}\" value=\"{System.Security.SecurityElement.Escape(card.Value)}\" comment=\"\"/>"));
        var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + "<xisf version=\"1.0\" xmlns=\"http://www.pixinsight.com/xisf\">"
            + $"<Image geometry=\"{width}:{height}:1\" sampleFormat=\"UInt16\" colorSpace=\"Gray\" location=\"attachment:{dataPosition}:{pixels.Length * 2}\">"
            + keywords
            + "</Image></xisf>";
        var xmlBytes = Encoding.UTF8.GetBytes(xml);
        // The XML must fit the fixed header space, or it would run into the pixel block.
        Assert.True(xmlBytes.Length <= headerLength);

        var file = new byte[dataPosition + pixels.Length * 2];
        // Bytes 0–7 hold the signature and 8–11 the header length in little-endian order; 12–15
        // stay zero as the reserved word. The XML starts at byte 16, and unused header bytes
        // remain zero.
        Encoding.ASCII.GetBytes("XISF0100").CopyTo(file, 0);
        BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(8), headerLength);
        xmlBytes.CopyTo(file, 16);
        for (var i = 0; i < pixels.Length; i++)
            BinaryPrimitives.WriteUInt16LittleEndian(file.AsSpan(dataPosition + i * 2), pixels[i]);

        File.WriteAllBytes(path, file);
    }

    #endregion
}
