/*
 * Angle and rotation helpers for 2D vectors, plus a sector test on the XZ plane. Both GetAngle
 * overloads return degrees from 0 to 360 but turn opposite ways in a y-up frame: the vector-pair
 * version goes clockwise from the first vector, and the coordinate version goes counterclockwise
 * from +X. IsInsideSector builds the sector's two edge vectors and tests the target against them.
 * Sectors wider than 180 degrees are handled by testing the narrower complementary sector.
 */
using UnityEngine;

namespace CytaVan.Common.Utils
{
    public static class MathUtil
    {
        /// <summary>
        /// Vector2.Angle gives only 0 to 180; a positive cross z means to lies counterclockwise of
        /// from, so the angle becomes 360 minus it. E.g. from (1,0) to (0,1): Angle 90, cross z 1,
        /// result 270.
        /// </summary>
        public static float GetAngle(Vector2 from, Vector2 to)
        {
            float result = Vector2.Angle(from, to);
            var cross = Vector3.Cross(from, to);
            if (cross.z > 0)
                result = 360 - result;
            return result;
        }

        public static float GetAngle(float x, float y)
        {
            // 57.295 turns Atan2's radians into degrees. Negative results are shifted up, e.g.
            // (0,-1) gives -90, then 270.
            float result = Mathf.Atan2(y, x) * 57.295f;
            if (result < 0)
                result = 360 + result;
            return result;
        }

        /// <summary>
        /// Extension method that rotates counterclockwise by angle degrees using the standard
        /// rotation matrix; (1,0) rotated by 90 gives about (0,1).
        /// </summary>
        public static Vector2 Rotate(this Vector2 vector, float angle)
        {
            var radAngle = angle / 180 * Mathf.PI;
            var x = vector.x * Mathf.Cos(radAngle) - vector.y * Mathf.Sin(radAngle);
            var y = vector.x * Mathf.Sin(radAngle) + vector.y * Mathf.Cos(radAngle);
            return new Vector2(x, y);
        }

        /// <summary>
        /// Ignores y. True when v2 lies clockwise of v1 seen with +X right and +Z up, e.g. v1
        /// (0,0,1) and v2 (1,0,0) give 1 &gt; 0.
        /// </summary>
        private static bool AreClockwise(Vector3 v1, Vector3 v2)
        {
            return -v1.x * v2.z + v1.z * v2.x > 0;
        }

        /// <summary>
        /// Compares squared lengths in XZ, so no square root is taken; a point exactly on the
        /// radius counts as inside.
        /// </summary>
        private static bool IsWithinRadius(Vector3 v, float radius)
        {
            return v.x * v.x + v.z * v.z <= radius * radius;
        }

        /// <summary>
        /// baseAngle is in degrees from +Z toward +X, since X uses sine and Z uses cosine, and the
        /// sector spans sectorAngle centred on it. Height differences are ignored.
        /// </summary>
        public static bool IsInsideSector(
            Vector3 basePosition, Vector3 targetPosition, float baseAngle, float sectorAngle, float radius)
        {
            if (sectorAngle <= 180)
            {
                var startAngle = (baseAngle - sectorAngle / 2) * Mathf.Deg2Rad;
                var sectorStart = new Vector3(radius * Mathf.Sin(startAngle), 0, radius * Mathf.Cos(startAngle));
                var endAngle = (baseAngle + sectorAngle / 2) * Mathf.Deg2Rad;
                var sectorEnd = new Vector3(radius * Mathf.Sin(endAngle), 0, radius * Mathf.Cos(endAngle));

                return IsInsideSector(targetPosition, basePosition, sectorStart, sectorEnd, radius);
            }

            // A wider sector is tested through its complement, which points the opposite way with
            // 360 minus sectorAngle. E.g. base 0 with 270 becomes base 180 with 90, and the target
            // must be within radius but outside that quarter.
            baseAngle = (baseAngle >= 180) ? baseAngle - 180 : baseAngle + 180;
            return IsWithinRadius(targetPosition - basePosition, radius)
                && !IsInsideSector(basePosition, targetPosition, baseAngle, 360 - sectorAngle, radius);
        }

        /// <summary>
        /// The point must be clockwise of the start edge and not clockwise of the end edge, which
        /// bounds a wedge of at most 180 degrees.
        /// </summary>
        private static bool IsInsideSector(
            Vector3 point, Vector3 center, Vector3 sectorStart, Vector3 sectorEnd, float radius)
        {
            Vector3 relPoint = point - center;
            return AreClockwise(sectorStart, relPoint) && !AreClockwise(sectorEnd, relPoint) && IsWithinRadius(relPoint, radius);
        }
    }
}
