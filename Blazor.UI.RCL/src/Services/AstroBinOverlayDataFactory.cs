/*
 * Turns AstroBin link records into overlay layers for a sky view. Links are first filtered by
 * whether CreateOverlayImage can convert them, then ranked by GetBestOverlayLink.
 * PrepareOverlayImageAsync converts the chosen link and, when running in the browser, embeds the
 * image bytes fetched through the API as base64. CreateOverlayData then works out the angular size
 * from the pixel dimensions and pixel scale, picks an image source, and returns an anonymous layer
 * object. Image lookup keys come from the hash, or are parsed out of astrobin.com URLs when there
 * is no hash. Every member is static and no state is shared between calls.
 */
using Blazor.Services.Api.AstroBin;
using Microsoft.AspNetCore.Components;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.AstroBin;
using System.Web;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// Creates deep-sky overlay configuration payloads from AstroBin image data.
/// </summary>
public static class AstroBinOverlayDataFactory
{
    /// <summary>
    /// Selects the best AstroBin link for overlay rendering, preferring preferred card previews
    /// and the most recently refreshed metadata.
    /// </summary>
    public static CommunityTargetAstroBinLinkDto? GetBestOverlayLink(IEnumerable<CommunityTargetAstroBinLinkDto>? links)
        => links?
            .Where(CanCreateOverlayData)
            .OrderByDescending(link => link.IsPreferredCardPreview)
            .ThenByDescending(link => link.MetadataUpdatedAt ?? link.CreatedAt)
            .FirstOrDefault();

    /// <summary>
    /// Builds a browser-safe overlay layer. In the browser the image is fetched through the API
    /// and stored as inline data; other clients keep using remote URLs.
    /// </summary>
    public static async Task<AstroBinImageDto?> PrepareOverlayImageAsync(
        CommunityTargetAstroBinLinkDto? link,
        IAstroBinApiService astroBinApiService,
        CancellationToken cancellationToken = default)
    {
        // A null link, or one without complete plate-solve data, yields no layer.
        if (link is null)
            return null;

        var overlayImage = CreateOverlayImage(link);
        if (overlayImage is null)
            return null;

        // In the browser the image bytes are fetched through the API. If that fetch returns
        // nothing, the whole layer is dropped rather than falling back to a remote URL.
        if (OperatingSystem.IsBrowser())
        {
            var lookupKey = GetAstroBinLookupKey(overlayImage);
            var imageFile = await astroBinApiService.GetBrowserSafeImageAsync(lookupKey, cancellationToken);
            if (imageFile is null)
                return null;

            // CreateOverlayData builds a data: URI only when both the base64 text and the content
            // type are non-blank, so both are stored together here.
            overlayImage.CachedImageDataBase64 = Convert.ToBase64String(imageFile.Value.Content);
            overlayImage.CachedImageContentType = imageFile.Value.ContentType;
            // This may be null for an unrecognised content type; CreateOverlayData then falls back
            // to "png".
            overlayImage.CachedImageFormat = GetImageFormatFromContentType(imageFile.Value.ContentType);
        }

        return overlayImage;
    }

    /// <summary>
    /// Creates overlay data from AstroBin image data.
    /// </summary>
    public static object? CreateOverlayData(
        AstroBinImageDto imageData,
        NavigationManager navigationManager,
        bool useFullQuality,
        double opacity,
        bool disableAutoFocus = false,
        bool recenterOnShow = true,
        string? overlayId = null,
        string? overlayName = null)
    {
        // RA, Dec and pixel scale are required; without any one of them no position or size can be
        // computed.
        if (imageData.RightAscension is null || imageData.Declination is null || imageData.PixelScale is null)
            return null;

        // Full-resolution dimensions are used only outside the browser, with useFullQuality set
        // and both Width and Height known. Otherwise the code tries HD, then full, then 1024. The
        // same condition guards the height so the two values come from the same size tier.
        var imageWidth = !OperatingSystem.IsBrowser() && useFullQuality && imageData.Width is not null && imageData.Height is not null
            ? imageData.Width.Value
            : (imageData.Width_HD ?? imageData.Width ?? 1024);

        var imageHeight = !OperatingSystem.IsBrowser() && useFullQuality && imageData.Width is not null && imageData.Height is not null
            ? imageData.Height.Value
            : (imageData.Height_HD ?? imageData.Height ?? 1024);

        // Pixel scale is in arcseconds per pixel. For example, 2000 px × 1.5 = 3000 arcsec, and
        // 3000 / 3600 ≈ 0.833 degrees.
        var widthArcsec = (double)imageWidth * imageData.PixelScale.Value;
        var heightArcsec = (double)imageHeight * imageData.PixelScale.Value;
        var widthDeg = widthArcsec / 3600.0;
        var heightDeg = heightArcsec / 3600.0;
        string imageSource;
        string? imageFormat;

        // The source is chosen in this order: browser inline data, the browser API endpoint, the
        // full-quality UrlReal, then the best available sized URL.
        if (OperatingSystem.IsBrowser())
        {
            if (!string.IsNullOrWhiteSpace(imageData.CachedImageDataBase64) &&
                !string.IsNullOrWhiteSpace(imageData.CachedImageContentType))
            {
                imageSource = $"data:{imageData.CachedImageContentType};base64,{imageData.CachedImageDataBase64}";
                imageFormat = GetImageFormatFromContentType(imageData.CachedImageContentType) ?? "png";
            }
            else
            {
                // Without cached bytes, the browser loads the image through the API route keyed by
                // the escaped lookup key. The format is assumed to be png.
                var lookupKey = GetAstroBinLookupKey(imageData);
                imageSource = navigationManager.ToAbsoluteUri($"/api/astrobin/image-file/{Uri.EscapeDataString(lookupKey)}").ToString();
                imageFormat = "png";
            }
        }
        else if (useFullQuality && !string.IsNullOrWhiteSpace(imageData.UrlReal))
        {
            imageSource = imageData.UrlReal;
            imageFormat = GetImageFormatFromUrl(imageSource);
        }
        else
        {
            // If no URL is present this becomes an empty string, which the check below turns into
            // a null result.
            imageSource = imageData.UrlHd ?? imageData.UrlRegular ?? imageData.UrlGallery ?? imageData.UrlThumb ?? string.Empty;
            imageFormat = GetImageFormatFromUrl(imageSource);
        }

        if (string.IsNullOrWhiteSpace(imageSource))
        {
            return null;
        }

        // Orientations within ±0.01 degrees, or null, mean no rotation. Any other value is
        // negated, so 30 becomes -30.
        var rotationAngle = imageData.Orientation is > 0.01 or < -0.01
            ? imageData.Orientation.Value * -1
            : (double?)null;

        // Writes one diagnostic line to the console. Data URIs are labelled inline-data, and the
        // source is shortened by GetUrlPrefixForDebug.
        Console.WriteLine(
            $"[AstroBinDebug] CreateOverlayData layerId={imageData.Id} hash={imageData.Hash} source={(imageSource.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? "inline-data" : "remote-url")} format={imageFormat} rotationRaw={imageData.Orientation} rotationFinal={rotationAngle} width={imageWidth} height={imageHeight} widthFull={imageData.Width} heightFull={imageData.Height} pixelScale={imageData.PixelScale} urlPrefix={GetUrlPrefixForDebug(imageSource)}");

        // The id defaults to "astrobin_{Id}". sensorWidth and sensorHeight report the
        // full-resolution size when it is known, while widthPixels and heightPixels report the
        // size actually chosen above.
        return new
        {
            id = overlayId ?? $"astrobin_{imageData.Id}",
            name = overlayName ?? imageData.Title,
            imageSource,
            ra = imageData.RightAscension.Value,
            dec = imageData.Declination.Value,
            widthDeg,
            heightDeg,
            rotationAngle,
            opacity,
            sensorWidth = imageData.Width ?? imageWidth,
            sensorHeight = imageData.Height ?? imageHeight,
            widthPixels = imageWidth,
            heightPixels = imageHeight,
            pixelScale = imageData.PixelScale.Value,
            imageFormat,
            disableAutoFocus,
            recenterOnShow
        };
    }

    /// <summary>
    /// Creates overlay data from a community target AstroBin preview.
    /// </summary>
    public static object? CreateOverlayData(
        CommunityTargetAstroBinLinkDto link,
        NavigationManager navigationManager,
        double opacity,
        bool disableAutoFocus = true,
        bool recenterOnShow = false,
        string? overlayId = null,
        string? overlayName = null)
    {
        // This overload always passes useFullQuality false. Its defaults turn auto-focus off and
        // recentering off, the opposite of the other overload's defaults.
        var imageData = CreateOverlayImage(link);
        if (imageData is null)
            return null;

        return CreateOverlayData(imageData, navigationManager, false, opacity, disableAutoFocus, recenterOnShow, overlayId, overlayName);
    }

    /// <summary>
    /// Checks whether a community AstroBin link contains all plate-solved metadata required for
    /// overlay rendering.
    /// </summary>
    public static bool CanCreateOverlayData(CommunityTargetAstroBinLinkDto link)
        => CreateOverlayImage(link) is not null;

    /// <summary>
    /// A link qualifies only with RA, Dec, pixel scale, width, height and a usable image URL.
    /// CanCreateOverlayData and GetBestOverlayLink rely on exactly this test.
    /// </summary>
    public static AstroBinImageDto? CreateOverlayImage(CommunityTargetAstroBinLinkDto link)
    {
        if (link.ImageRightAscension is null ||
            link.ImageDeclination is null ||
            link.ImagePixelScaleArcsecPerPixel is null ||
            link.ImageWidthPixels is null ||
            link.ImageHeightPixels is null)
        {
            return null;
        }

        // Only the first non-null URL in this chain is checked, so a blank value there rejects the
        // link even if a later URL is filled.
        if (string.IsNullOrWhiteSpace(link.FullscreenImageUrl ?? link.RegularImageUrl ?? link.ImageUrl ?? link.GalleryImageUrl ?? link.ThumbnailUrl))
            return null;

        // Id stays 0 when AstroBinImageId is not an integer; Hash keeps the raw string, and
        // GetAstroBinLookupKey prefers the Hash.
        _ = int.TryParse(link.AstroBinImageId, out var parsedAstroBinImageId);

        // Each URL slot prefers its own size but borrows the others as fallbacks. HD dimensions
        // default to the full dimensions.
        var imageData = new AstroBinImageDto
        {
            Id = parsedAstroBinImageId,
            Hash = link.AstroBinImageId ?? string.Empty,
            Title = link.Title ?? (string.IsNullOrWhiteSpace(link.AstroBinImageId) ? "AstroBin image" : $"AstroBin image {link.AstroBinImageId}"),
            Link = link.AstroBinUrl,
            UrlReal = link.FullscreenImageUrl ?? link.RegularImageUrl ?? link.ImageUrl,
            UrlHd = link.FullscreenImageUrl ?? link.RegularImageUrl ?? link.ImageUrl,
            UrlRegular = link.RegularImageUrl ?? link.ImageUrl ?? link.FullscreenImageUrl,
            UrlGallery = link.GalleryImageUrl ?? link.ThumbnailUrl ?? link.ImageUrl ?? link.FullscreenImageUrl,
            UrlThumb = link.ThumbnailUrl ?? link.GalleryImageUrl ?? link.ImageUrl,
            RightAscension = link.ImageRightAscension,
            Declination = link.ImageDeclination,
            PixelScale = link.ImagePixelScaleArcsecPerPixel,
            Orientation = link.ImageOrientationDegrees,
            Width = link.ImageWidthPixels,
            Height = link.ImageHeightPixels,
            Width_HD = link.HdImageWidthPixels ?? link.ImageWidthPixels,
            Height_HD = link.HdImageHeightPixels ?? link.ImageHeightPixels
        };
        return imageData;
    }

    /// <summary>
    /// Matching is by substring on the lowercased type, and png is tested first.
    /// </summary>
    private static string? GetImageFormatFromContentType(string? contentType)
    {
        if (string.IsNullOrWhiteSpace(contentType))
            return null;

        var normalized = contentType.ToLowerInvariant();
        if (normalized.Contains("png"))
            return "png";
        // The "tif" test already covers "tiff"; both map to "tif".
        if (normalized.Contains("tif") || normalized.Contains("tiff"))
            return "tif";
        if (normalized.Contains("jpeg") || normalized.Contains("jpg"))
            return "jpg";

        return null;
    }

    /// <summary>
    /// The extension may appear anywhere in the lowercased URL, including the query string, and the
    /// first match in png, tif, jpg order wins.
    /// </summary>
    private static string? GetImageFormatFromUrl(string? imageUrl)
    {
        if (string.IsNullOrWhiteSpace(imageUrl))
            return null;

        var normalized = imageUrl.ToLowerInvariant();
        if (normalized.Contains(".png"))
            return "png";
        if (normalized.Contains(".tif") || normalized.Contains(".tiff"))
            return "tif";
        if (normalized.Contains(".jpg") || normalized.Contains(".jpeg"))
            return "jpg";

        return null;
    }

    /// <summary>
    /// The key is resolved in this order: non-blank Hash, then a key extracted from each URL in
    /// turn, then Id as text (which is "0" when the id did not parse).
    /// </summary>
    public static string GetAstroBinLookupKey(AstroBinImageDto layer)
    {
        if (!string.IsNullOrWhiteSpace(layer.Hash))
            return layer.Hash;

        foreach (var candidateUrl in new[] { layer.Link, layer.UrlGallery, layer.UrlThumb, layer.UrlHd, layer.UrlRegular, layer.UrlReal })
        {
            var extracted = TryExtractAstroBinLookupKeyFromUrl(candidateUrl);
            if (!string.IsNullOrWhiteSpace(extracted))
                return extracted;
        }

        return layer.Id.ToString();
    }

    /// <summary>
    /// Only absolute URLs whose host contains astrobin.com are considered. An "i" query value wins.
    /// Otherwise the first path segment that is not a fixed keyword, not an integer and at least 5
    /// characters long is returned; for "/full/xyz12/0/", "full" is too short, so "xyz12" is
    /// returned.
    /// </summary>
    private static string? TryExtractAstroBinLookupKeyFromUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return null;
        if (!uri.Host.Contains("astrobin.com", StringComparison.OrdinalIgnoreCase))
            return null;

        var query = HttpUtility.ParseQueryString(uri.Query);
        var queryId = query["i"];
        if (!string.IsNullOrWhiteSpace(queryId))
            return queryId;

        foreach (var segment in uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (segment.Equals("u", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("search", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("api", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("v1", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("image", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("rawthumb", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("thumb", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("hd", StringComparison.OrdinalIgnoreCase))
                continue;
            if (segment.Equals("gallery", StringComparison.OrdinalIgnoreCase))
                continue;
            // Numeric segments are always skipped, so a purely numeric key never comes from a
            // path; callers then fall back to Id.
            if (int.TryParse(segment, out _))
                continue;
            if (segment.Length < 5)
                continue;

            return segment;
        }

        return null;
    }

    /// <summary>
    /// Data URIs are cut to 32 characters and other URLs to 96, so the log line stays short.
    /// </summary>
    private static string GetUrlPrefixForDebug(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return "empty";
        if (url.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            return url.Length <= 32 ? url : url[..32];
        return url.Length <= 96 ? url : url[..96];
    }
}
