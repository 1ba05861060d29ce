// Stand-in for the FitsLibrary package, which no registry serves: only the members this program calls.
using System.Numerics;

namespace FitsLibrary.DocumentParts.Objects
{
    /// <summary>
    /// The pixel values of an image unit as stored in the file, without BZERO/BSCALE.
    /// </summary>
    public class DataContent<T> where T : struct, INumber<T>
    {
        private readonly T[] _values;
        private readonly int[] _axisSizes;

        internal DataContent(T[] values, int[] axisSizes)
        {
            _values = values;
            _axisSizes = axisSizes;
        }

        /// <summary>
        /// Coordinates run from axis 1 (along a row) upward; axes left out count as 0, so [x, y]
        /// on a three-axis cube reads the first plane.
        /// </summary>
        public T GetValueAt(int[] coordinates)
        {
            if (coordinates.Length > _axisSizes.Length)
                throw new ArgumentException($"The image has {_axisSizes.Length} axes, {coordinates.Length} coordinates were given.", nameof(coordinates));

            long index = 0;
            long stride = 1;
            for (var axis = 0; axis < coordinates.Length; axis++)
            {
                if (coordinates[axis] < 0 || coordinates[axis] >= _axisSizes[axis])
                    throw new ArgumentOutOfRangeException(nameof(coordinates), $"Coordinate {coordinates[axis]} lies outside axis {axis + 1} (size {_axisSizes[axis]}).");

                index += coordinates[axis] * stride;
                stride *= _axisSizes[axis];
            }

            return _values[index];
        }
    }
}
