using Shared.Model.DTO.Settings;

namespace Shared.Services.Astronomy;

/// <summary>
/// Service for calculating mosaic panel coordinates and layouts
/// </summary>
public class MosaicCalculationService
{
    /// <summary>
    /// Calculates mosaic panel coordinates for a grid layout
    /// </summary>
    /// <param name="centerRA">Center Right Ascension in degrees</param>
    /// <param name="centerDec">Center Declination in degrees</param>
    /// <param name="fovWidthArcmin">FOV width in arcminutes</param>
    /// <param name="fovHeightArcmin">FOV height in arcminutes</param>
    /// <param name="panelsX">Number of panels horizontally</param>
    /// <param name="panelsY">Number of panels vertically</param>
    /// <param name="overlapPercent">Overlap percentage between panels (0-100)</param>
    /// <param name="rotationDegrees">Mosaic rotation in degrees</param>
    /// <param name="useRotator">Whether camera rotator is available</param>
    /// <returns>List of mosaic panel coordinates</returns>
    public List<MosaicPanel> CalculateMosaicPanels(
        double centerRA,
        double centerDec,
        double fovWidthArcmin,
        double fovHeightArcmin,
        int panelsX,
        int panelsY,
        double overlapPercent,
        double rotationDegrees = 0.0,
        bool useRotator = false)
    {
        // Panels are emitted row by row from the top, each row right to left, so Index 0 is the
        // top-right panel and Index runs 0 to panelsX*panelsY-1.
        var panels = new List<MosaicPanel>();

        // Convert to radians for calculations
        double centerDecRad = centerDec * Math.PI / 180.0;
        double rotationRad = rotationDegrees * Math.PI / 180.0;

        // Convert FOV from arcminutes to degrees
        double fovWidthDeg = fovWidthArcmin / 60.0;
        double fovHeightDeg = fovHeightArcmin / 60.0;

        // Calculate effective FOV considering overlap
        double overlapFactor = (100.0 - overlapPercent) / 100.0;
        double effectiveWidthDeg = fovWidthDeg * overlapFactor;
        double effectiveHeightDeg = fovHeightDeg * overlapFactor;

        // Calculate total mosaic dimensions
        double totalWidthDeg = (panelsX - 1) * effectiveWidthDeg;
        double totalHeightDeg = (panelsY - 1) * effectiveHeightDeg;

        int panelIndex = 0;

        // Generate panels in a grid pattern
        for (int gridY = 0; gridY < panelsY; gridY++)
        {
            // Going right to left means GridX still counts from the left while Index counts from
            // the right; callers reading either must not assume they match.
            for (int gridX = panelsX - 1; gridX >= 0; gridX--) // Right-to-left order
            {
                // Calculate panel offset from center
                double offsetX = (gridX * effectiveWidthDeg) - (totalWidthDeg / 2.0);
                // Y is inverted so row 0 has the largest positive offset, i.e. the top row is
                // north of centre before rotation.
                double offsetY = (totalHeightDeg / 2.0) - (gridY * effectiveHeightDeg);

                // Convert offsets to radians
                double offsetXRad = offsetX * Math.PI / 180.0;
                double offsetYRad = offsetY * Math.PI / 180.0;

                // RA calculation accounting for declination (convergence of RA lines at poles)
                double panelRA;
                double panelDec;
                double panelRotation;
                
                if (useRotator)
                {
                    // With rotator: RA and Dec are calculated independently
                    // The camera rotator allows each panel to maintain the same orientation
                    double rotatedOffsetXReverse = (offsetXRad * Math.Cos(rotationRad)) - (offsetYRad * Math.Sin(rotationRad));
                    double rotatedOffsetYReverse = (offsetXRad * Math.Sin(rotationRad)) + (offsetYRad * Math.Cos(rotationRad));
                    double angularDistance = Math.Sqrt(rotatedOffsetXReverse * rotatedOffsetXReverse + rotatedOffsetYReverse * rotatedOffsetYReverse);
                    // Atan2(x, y) measures the bearing from the +Y axis towards +X, matching the
                    // north-based bearing used in the spherical step below.
                    double bearing = Math.Atan2(rotatedOffsetXReverse, rotatedOffsetYReverse);
                    
                    // The centre panel of an odd grid has zero distance; it keeps the centre
                    // coordinates instead of going through the trig.
                    if (angularDistance > 0.0)
                    {
                        // Destination point on the sphere from the centre, distance and bearing;
                        // this handles RA lines converging away from the equator instead of adding
                        // flat offsets.
                        double panelDecLocal = Math.Asin(Math.Sin(centerDecRad) * Math.Cos(angularDistance) +
                                                    Math.Cos(centerDecRad) * Math.Sin(angularDistance) * Math.Cos(bearing));
                        double deltaRALocal = Math.Atan2(Math.Sin(bearing) * Math.Sin(angularDistance) * Math.Cos(centerDecRad),
                                                      Math.Cos(angularDistance) - Math.Sin(centerDecRad) * Math.Sin(panelDecLocal));
                        // deltaRA may be negative, so panelRA can fall below 0 or above 360 and is
                        // wrapped after both branches.
                        panelRA = centerRA + (deltaRALocal * 180.0 / Math.PI);
                        panelDec = panelDecLocal * 180.0 / Math.PI;
                        // With camera rotator, all panels keep the same rotation angle
                        panelRotation = rotationDegrees; // Camera rotator maintains same orientation
                    }
                    else
                    {
                        panelRA = centerRA;
                        panelDec = centerDec;
                        panelRotation = rotationDegrees;
                    }
                }
                else
                {
                    // Without rotator: RA calculation depends on panel position
                    double rotatedOffsetXReverse = (offsetXRad * Math.Cos(rotationRad)) - (offsetYRad * Math.Sin(rotationRad));
                    double rotatedOffsetYReverse = (offsetXRad * Math.Sin(rotationRad)) + (offsetYRad * Math.Cos(rotationRad));
                    double angularDistance = Math.Sqrt(rotatedOffsetXReverse * rotatedOffsetXReverse + rotatedOffsetYReverse * rotatedOffsetYReverse);
                    double bearing = Math.Atan2(rotatedOffsetXReverse, rotatedOffsetYReverse);
                    
                    // Unlike the rotator branch this uses a tolerance, so offsets under 1e-10 rad
                    // are treated as the exact centre.
                    if (angularDistance > 1e-10) // Use small epsilon instead of 0 for better precision
                    {
                        double panelDecLocal = Math.Asin(Math.Sin(centerDecRad) * Math.Cos(angularDistance) +
                                                    Math.Cos(centerDecRad) * Math.Sin(angularDistance) * Math.Cos(bearing));
                        double deltaRALocal = Math.Atan2(Math.Sin(bearing) * Math.Sin(angularDistance) * Math.Cos(centerDecRad),
                                                      Math.Cos(angularDistance) - Math.Sin(centerDecRad) * Math.Sin(panelDecLocal));
                        panelRA = centerRA + (deltaRALocal * 180.0 / Math.PI);
                        panelDec = panelDecLocal * 180.0 / Math.PI;
                        
                        // Without rotator: panels outside the center column pick up an extra rotation
                        // proportional to their RA offset scaled by the sine of the center declination
                        int centerColumn = (int)Math.Floor(panelsX / 2.0);
                        // Extra rotation = deltaRA × sin(centre Dec): zero on the equator, the
                        // full RA offset near the poles.
                        double rotationOffsetRad = gridX != centerColumn ? deltaRALocal * Math.Sin(centerDecRad) : 0.0;
                        panelRotation = rotationDegrees + (rotationOffsetRad * 180.0 / Math.PI);
                    }
                    else
                    {
                        panelRA = centerRA;
                        panelDec = centerDec;
                        panelRotation = rotationDegrees;
                    }
                }

                // Ensure coordinates are in valid ranges
                if (panelRA < 0)
                {
                    panelRA += 360.0;
                }

                if (panelRA >= 360.0)
                {
                    panelRA -= 360.0;
                }

                // Clamp declination to valid range
                if (panelDec > 90.0)
                {
                    panelDec = 90.0;
                }

                if (panelDec < -90.0)
                {
                    panelDec = -90.0;
                }

                panels.Add(new MosaicPanel
                {
                    Index = panelIndex,
                    RA = panelRA,
                    Dec = panelDec,
                    Rotation = panelRotation,
                    GridX = gridX,
                    GridY = gridY
                });

                panelIndex++;
            }
        }

        return panels;
    }

    /// <summary>
    /// Calculates mosaic panels using equipment's calculated FOV
    /// </summary>
    /// <param name="centerRA">Center Right Ascension in degrees</param>
    /// <param name="centerDec">Center Declination in degrees</param>
    /// <param name="equipment">The equipment with FOV calculations</param>
    /// <param name="panelsX">Number of panels horizontally</param>
    /// <param name="panelsY">Number of panels vertically</param>
    /// <param name="overlapPercent">Overlap percentage between panels (0-100)</param>
    /// <param name="rotationDegrees">Mosaic rotation in degrees</param>
    /// <param name="useRotator">Whether camera rotator is available</param>
    /// <returns>List of mosaic panel coordinates</returns>
    public List<MosaicPanel> CalculateMosaicPanelsFromEquipment(
        double centerRA,
        double centerDec,
        EquipmentDto equipment,
        int panelsX,
        int panelsY,
        double overlapPercent,
        double rotationDegrees = 0.0,
        bool useRotator = false)
    {
        // FOV width and height are passed on as arcminutes, the unit CalculateMosaicPanels
        // expects.
        var fov = equipment.CalculateEquipmentFOV();

        return CalculateMosaicPanels(
            centerRA,
            centerDec,
            fov.Width,
            fov.Height,
            panelsX,
            panelsY,
            overlapPercent,
            rotationDegrees,
            useRotator);
    }

    /// <summary>
    /// Represents a single mosaic panel with coordinates
    /// </summary>
    public class MosaicPanel
    {
        public int Index { get; set; }
        public double RA { get; set; }
        public double Dec { get; set; }
        public double Rotation { get; set; }
        public int GridX { get; set; }
        public int GridY { get; set; }
    }
}
