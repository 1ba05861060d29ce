/*
 * Maps an AstroBin image record from its JSON form, using snake_case property names, into a typed
 * object. It also defines a converter that turns numeric fields sent as strings into nullable
 * doubles. The solution fields use the converter, while the other numbers bind directly. A few
 * properties have no JSON name attribute: the HD dimensions and the locally cached image data.
 * With default serializer options these bind under their C# names instead of an AstroBin field
 * name. All list properties start empty.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.Model.DTO.AstroBin;

/// <summary>
/// Width and Height map to the short JSON keys "w" and "h".
/// </summary>
public class AstroBinImageDto
{
    /// <summary>
    /// Id is a non-nullable int, so a missing "id" key leaves it at zero.
    /// </summary>
    [JsonPropertyName("id")]                    public int      Id            { get; set; }
    [JsonPropertyName("hash")]                  public string   Hash          { get; set; } = string.Empty;
    [JsonPropertyName("title")]                 public string   Title         { get; set; } = string.Empty;
    [JsonPropertyName("description")]           public string?   Description   { get; set; }
    [JsonPropertyName("user")]                  public string   User          { get; set; } = string.Empty;
    [JsonPropertyName("uploaded")]              public DateTime? Uploaded      { get; set; }
    [JsonPropertyName("published")]             public DateTime? Published     { get; set; }
    [JsonPropertyName("url_duckduckgo")]        public string?   UrlDuckduckgo       { get; set; }
    [JsonPropertyName("url_duckduckgo_small")] public string?   UrlDuckduckgoSmall { get; set; }
    [JsonPropertyName("url_gallery")]           public string?   UrlGallery          { get; set; }
    [JsonPropertyName("url_hd")]                public string?   UrlHd               { get; set; }
    [JsonPropertyName("url_histogram")]         public string?   UrlHistogram        { get; set; }
    [JsonPropertyName("url_real")]              public string?   UrlReal             { get; set; }
    [JsonPropertyName("url_regular")]           public string?   UrlRegular          { get; set; }
    [JsonPropertyName("url_skyplot")]           public string?   UrlSkyplot          { get; set; }
    [JsonPropertyName("url_solution")]          public string?   UrlSolution         { get; set; }
    [JsonPropertyName("url_thumb")]             public string?   UrlThumb            { get; set; }
    [JsonPropertyName("w")]                     public int?      Width              { get; set; }
    [JsonPropertyName("h")]                     public int?      Height             { get; set; }
    [JsonPropertyName("animated")]              public bool      Animated          { get; set; }
    [JsonPropertyName("subjects")]              public List<string> Subjects       { get; set; } = new();
    [JsonPropertyName("license")]               public int?      License            { get; set; }
    [JsonPropertyName("is_final")]              public bool      IsFinal            { get; set; }
    [JsonPropertyName("is_solved")]             public bool      IsSolved           { get; set; }

    // Solution fields
    [JsonPropertyName("ra"), JsonConverter(typeof(StringToDoubleConverter))]            public double? RightAscension { get; set; }
    [JsonPropertyName("dec"), JsonConverter(typeof(StringToDoubleConverter))]           public double? Declination    { get; set; }
    [JsonPropertyName("pixscale"), JsonConverter(typeof(StringToDoubleConverter))]      public double? PixelScale     { get; set; }
    [JsonPropertyName("orientation"), JsonConverter(typeof(StringToDoubleConverter))]   public double? Orientation    { get; set; }
    [JsonPropertyName("radius"), JsonConverter(typeof(StringToDoubleConverter))]        public double? Radius         { get; set; }
    [JsonPropertyName("field_radius"), JsonConverter(typeof(StringToDoubleConverter))]  public double? FieldRadius    { get; set; }

    // Equipment
    [JsonPropertyName("imaging_telescopes")]    public List<string> ImagingTelescopes  { get; set; } = new();
    [JsonPropertyName("imaging_cameras")]       public List<string> ImagingCameras     { get; set; } = new();
    [JsonPropertyName("guiding_telescopes")]    public List<string> GuidingTelescopes  { get; set; } = new();
    [JsonPropertyName("guiding_cameras")]       public List<string> GuidingCameras     { get; set; } = new();
    [JsonPropertyName("mounts")]                public List<string> Mounts             { get; set; } = new();
    [JsonPropertyName("filters")]               public List<string> Filters            { get; set; } = new();
    [JsonPropertyName("accessories")]           public List<string> Accessories        { get; set; } = new();
    [JsonPropertyName("software")]              public List<string> Software           { get; set; } = new();

    // Metadata
    [JsonPropertyName("bookmarks")]             public int    Bookmarks         { get; set; }
    [JsonPropertyName("comments")]              public int    Comments          { get; set; }
    [JsonPropertyName("data_source")]           public string? DataSource        { get; set; }
    [JsonPropertyName("license_name")]          public string? LicenseName       { get; set; }
    [JsonPropertyName("likes")]                 public int    Likes             { get; set; }
    [JsonPropertyName("link")]                  public string? Link              { get; set; }
    [JsonPropertyName("link_to_fits")]          public string? LinkToFits        { get; set; }
    [JsonPropertyName("objects_in_field")]      public List<string> ObjectsInField { get; set; } = new();
    [JsonPropertyName("locations")]             public List<string> Locations     { get; set; } = new();
    [JsonPropertyName("remote_source")]         public string? RemoteSource     { get; set; }
    [JsonPropertyName("resource_uri")]          public string? ResourceUri       { get; set; }
    [JsonPropertyName("revisions")]             public List<string> Revisions     { get; set; } = new();
    [JsonPropertyName("solution_status")]       public string? SolutionStatus    { get; set; }
    [JsonPropertyName("updated")]               public DateTime? Updated        { get; set; }
    [JsonPropertyName("url_advanced_skyplot")]  public string? UrlAdvancedSkyplot  { get; set; }
    [JsonPropertyName("url_advanced_skyplot_small")] public string? UrlAdvancedSkyplotSmall { get; set; }
    [JsonPropertyName("url_advanced_solution")] public string? UrlAdvancedSolution { get; set; }
    [JsonPropertyName("user_tags")]             public List<string> UserTags      { get; set; } = new();
    [JsonPropertyName("views")]                 public int? Views               { get; set; }

    /// <summary>
    /// These carry no JsonPropertyName, so with default options they bind to keys named exactly
    /// "Height_HD" and "Width_HD".
    /// </summary>
    public int? Height_HD { get; set; }
    public int? Width_HD { get; set; }

    // Local cache
    public string? CachedImageDataBase64 { get; set; }
    /// <summary>
    /// The cache fields sit on the same DTO but have no JSON name attributes; CachedImageDataBase64
    /// holds the image bytes as Base64 text.
    /// </summary>
    public string? CachedImageContentType { get; set; }
    public string? CachedImageFormat { get; set; }
}

/// <summary>
/// Handles AstroBin numeric fields that are returned as JSON strings
/// (e.g. <c>"pixscale": "0.0000"</c>, <c>"ra": "266.416"</c>).
/// Deserializes them as <see cref="double"/>? without requiring
/// <c>JsonNumberHandling.AllowReadingFromString</c> at call sites.
/// </summary>
public class StringToDoubleConverter : JsonConverter<double?>
{
    /// <summary>
    /// Accepts JSON null, a string, or a number. A string is parsed with NumberStyles.Float and the
    /// invariant culture, so "266.416" becomes 266.416 on any machine, while "1,5" fails to parse
    /// and yields null instead of throwing. Blank or whitespace strings also yield null. Any other
    /// token type returns null.
    /// </summary>
    public override double? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return null;

        if (reader.TokenType == JsonTokenType.String)
        {
            var str = reader.GetString();
            if (string.IsNullOrWhiteSpace(str))
                return null;

            // Float permits surrounding whitespace, a leading sign, a decimal point and an
            // exponent, but not thousands separators.
            if (double.TryParse(str, System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out var result))
                return result;

            return null;
        }

        if (reader.TokenType == JsonTokenType.Number)
            return reader.GetDouble();

        return null;
    }

    /// <summary>
    /// Always writes a JSON number or null, so a value that arrived as a string goes back out as a
    /// number.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, double? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
            writer.WriteNumberValue(value.Value);
        else
            writer.WriteNullValue();
    }
}
