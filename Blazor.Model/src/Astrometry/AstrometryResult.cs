namespace Blazor.Model.Astrometry;

/// <summary>
/// Represents the result of astrometric analysis on an astronomical image.
/// Contains detected sources, WCS information, and quality metrics.
/// </summary>
public class AstrometryResult
{
    /// <summary>
    /// A default 0 for CenterRa and CenterDec is itself a valid sky position, so only Success tells
    /// whether a solution exists. ErrorMessage starts empty, not null.
    /// </summary>
    public bool Success { get; set; }
    public List<DetectedSource> DetectedSources { get; set; } = new();
    /// <summary>
    /// RA is in degrees, not hours: 5h30m is 5.5 × 15 = 82.5 degrees.
    /// </summary>
    public double CenterRa { get; set; } // RA coordinate of image center in degrees
    public double CenterDec { get; set; } // DEC coordinate of image center in degrees
    public double RotationAngle { get; set; } // Image rotation in degrees
    public double PixelScale { get; set; } // Arcseconds per pixel
    /// <summary>
    /// Width follows from pixel count and scale: 4000 px × 1.2 arcsec/px = 4800 arcsec = 80
    /// arcminutes.
    /// </summary>
    public double FieldWidth { get; set; } // Field width in arcminutes
    public double FieldHeight { get; set; } // Field height in arcminutes
    public string ErrorMessage { get; set; } = string.Empty;
    public long ProcessingTimeMs { get; set; }
}

/// <summary>
/// Represents a detected astronomical source (star, galaxy, etc.) with astrometric properties.
/// </summary>
public class DetectedSource
{
    public double X { get; set; } // X coordinate in image pixels
    public double Y { get; set; } // Y coordinate in image pixels
    public double Flux { get; set; } // Integrated flux
    public double Peak { get; set; } // Peak intensity
    public double Fwhm { get; set; } // Full Width at Half Maximum
    /// <summary>
    /// On the 0-to-1 scale above, axes of 4 and 3 give 1 − 3/4 = 0.25.
    /// </summary>
    public double Ellipticity { get; set; } // Shape ellipticity (0 = circular, 1 = linear)
    public double Theta { get; set; } // Rotation angle of the ellipse (ACP: orientation)
    public double SemiMajorAxis { get; set; } // Semi-major axis (ACP: semimajor)
    public double SemiMinorAxis { get; set; } // Semi-minor axis (ACP: semiminor)
    public double Background { get; set; } // Local background level
    public double SignalToNoise { get; set; } // SNR for detection
    /// <summary>
    /// A saturated star has a clipped peak, so its Peak, Flux and Fwhm understate the true profile.
    /// </summary>
    public bool IsSaturated { get; set; } // Whether source is saturated
}

/// <summary>
/// Represents image quality metrics derived from star detection analysis.
/// </summary>
public class ImageQualityMetrics
{
    // Star detection statistics
    public int SourceCount { get; set; }
    /// <summary>
    /// Average and median diverge when there are outliers: FWHMs of 2, 2, 3 and 10 average 4.25 but
    /// have a median of 2.5.
    /// </summary>
    public double AverageFwhm { get; set; }
    /// <summary>
    /// Seeing follows as FWHM in pixels times arcsec per pixel: 2.5 px × 1.2 = 3.0 arcseconds.
    /// </summary>
    public double MedianFwhm { get; set; }
    public double FwhmStdDev { get; set; }
    
    // Shape metrics
    public double AverageEllipticity { get; set; }
    public double MedianEllipticity { get; set; }
    
    // Background and noise
    public double BackgroundLevel { get; set; }
    /// <summary>
    /// This is the spread around BackgroundLevel. A bright but smooth sky has a high level with low
    /// noise.
    /// </summary>
    public double BackgroundNoise { get; set; }
    
    // SNR metrics
    public double AverageSignalToNoise { get; set; }
    public double MedianSignalToNoise { get; set; }
    
    // Saturation metrics
    public int SaturatedSources { get; set; }
    
    // Seeing estimate (derived from FWHM and pixel scale)
    public double SeeingArcseconds { get; set; }
}

/// <summary>
/// Represents the result of plate solving (WCS calibration) on an astronomical image.
/// </summary>
/// <remarks>
/// <para>
/// Contains the full astrometric solution including WCS coordinate transformation parameters.
/// The <see cref="Parity"/> field is critical for coordinate transformations.
/// </para>
/// </remarks>
public class PlateSolveResult
{
    /// <summary>
    /// Wcs, FieldCorners and Parity all have non-null defaults even when Success is false, so test
    /// Success rather than null. In the CD matrix, det = cd11·cd22 − cd12·cd21 sets Parity by its
    /// sign, and sqrt(|det|) × 3600 gives the scale. For example, cd11 = −0.0003, cd22 = 0.0003 and
    /// zero cross terms give det = −9e-8 and 0.0003 × 3600 = 1.08 arcsec/px. With cd21 = 0 and a
    /// negative cd11, −atan2(0, cd11) gives a rotation of −180 degrees.
    /// </summary>
    public bool Success { get; set; }
    
    /// <summary>
    /// Center RA coordinate in decimal degrees (ICRS).
    /// </summary>
    public double CenterRa { get; set; }
    
    /// <summary>
    /// Center Dec coordinate in decimal degrees (ICRS).
    /// </summary>
    public double CenterDec { get; set; }
    
    /// <summary>
    /// Image rotation angle in degrees (North = 0, East = 90).
    /// Astrometry.net convention: ANGLE = -atan2(cd21, cd11).
    /// </summary>
    public double RotationAngle { get; set; }
    
    /// <summary>
    /// Pixel scale in arcseconds per pixel.
    /// </summary>
    public double PixelScale { get; set; }
    
    /// <summary>
    /// Field width in arcminutes.
    /// </summary>
    public double FieldWidth { get; set; }
    
    /// <summary>
    /// Field height in arcminutes.
    /// </summary>
    public double FieldHeight { get; set; }
    
    /// <summary>
    /// Number of catalog stars matched during solve.
    /// </summary>
    public int MatchedStars { get; set; }
    
    /// <summary>
    /// Processing time in milliseconds.
    /// </summary>
    public long ProcessingTimeMs { get; set; }
    
    /// <summary>
    /// Error message if solve failed.
    /// </summary>
    public string ErrorMessage { get; set; } = string.Empty;
    
    /// <summary>
    /// Catalog used for solving (e.g., "gaia_dr3", "tycho2").
    /// </summary>
    public string Catalog { get; set; } = string.Empty;
    
    /// <summary>
    /// WCS parity: +1 = flipped coordinates, -1 = unflipped.
    /// CRITICAL for correct RA/Dec ↔ pixel transformations.
    /// Determined by sign of det(CD matrix).
    /// </summary>
    public int Parity { get; set; } = 1;
    
    /// <summary>
    /// Search radius used for solving in degrees (from hints if provided).
    /// </summary>
    public double FieldRadius { get; set; }
    
    /// <summary>
    /// Field corner coordinates [TopLeft, TopRight, BottomRight, BottomLeft].
    /// Each corner is (RA, Dec) in degrees.
    /// </summary>
    public List<(double Ra, double Dec)> FieldCorners { get; set; } = new();
    
    /// <summary>
    /// Complete WCS information for coordinate transformations.
    /// </summary>
    public WcsInfo Wcs { get; set; } = new();
}

/// <summary>
/// Complete WCS (World Coordinate System) information for coordinate transformation.
/// </summary>
/// <remarks>
/// <para>
/// The CD matrix defines the linear transformation between pixel and sky coordinates.
/// </para>
/// </remarks>
public class WcsInfo
{
    /// <summary>
    /// Coordinate type for axis 1 (e.g., "RA---TAN" for TAN projection).
    /// </summary>
    public string Ctype1 { get; set; } = "RA---TAN";
    
    /// <summary>
    /// Coordinate type for axis 2 (e.g., "DEC--TAN").
    /// </summary>
    public string Ctype2 { get; set; } = "DEC--TAN";
    
    /// <summary>
    /// Reference pixel RA (usually image center) in degrees.
    /// </summary>
    public double Crval1 { get; set; }
    
    /// <summary>
    /// Reference pixel Dec (usually image center) in degrees.
    /// </summary>
    public double Crval2 { get; set; }
    
    /// <summary>
    /// Reference pixel X coordinate (usually image center) in pixels.
    /// </summary>
    public double Crpix1 { get; set; }
    
    /// <summary>
    /// Reference pixel Y coordinate (usually image center) in pixels.
    /// </summary>
    public double Crpix2 { get; set; }
    
    /// <summary>
    /// 2x2 Coordinate Description matrix for linear transformation.
    /// [0,0] = cd11, [0,1] = cd12, [1,0] = cd21, [1,1] = cd22.
    /// </summary>
    public double[,] CdMatrix { get; set; } = new double[2, 2];
    
    /// <summary>
    /// Unit for axis 1 (typically "deg").
    /// </summary>
    public string Cunit1 { get; set; } = "deg";
    
    /// <summary>
    /// Unit for axis 2 (typically "deg").
    /// </summary>
    public string Cunit2 { get; set; } = "deg";
}

/// <summary>
/// Hint parameters to guide plate solving (improves speed and reliability).
/// All fields are optional; provide what you know for best results.
/// </summary>
public class PlateSolveHint
{
    /// <summary>
    /// Approximate RA center in decimal degrees.
    /// Provide from FITS headers, SIMBAD lookup, or previous solve.
    /// </summary>
    public double? Ra { get; set; }
    
    /// <summary>
    /// Approximate Dec center in decimal degrees.
    /// </summary>
    public double? Dec { get; set; }
    
    /// <summary>
    /// Search radius in degrees around hint coordinates.
    /// Use smaller values (0.5-2°) for wide FOV lenses, or larger (>5°) if uncertain.
    /// </summary>
    public double? RadiusDegrees { get; set; }
    
    /// <summary>
    /// Expected pixel scale in arcsec/pixel.
    /// If provided, skips FFT estimation and saves time.
    /// </summary>
    public double? PixelScale { get; set; }
    
    /// <summary>
    /// Pixel scale range (min, max) in arcsec/pixel.
    /// Alternative to PixelScale for uncertain scale.
    /// </summary>
    public (double Min, double Max)? PixelScaleRange { get; set; }
    
    /// <summary>
    /// Image width in pixels (enables scale prediction).
    /// </summary>
    public int? ImageWidth { get; set; }
    
    /// <summary>
    /// Image height in pixels (enables scale prediction).
    /// </summary>
    public int? ImageHeight { get; set; }
}
