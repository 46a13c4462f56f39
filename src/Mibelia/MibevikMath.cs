/*
 * Static random helpers: one returns a clamped, normally distributed value within a range, the
 * other a random direction within a cone around a given direction.
 */
using UnityEngine;

namespace Mibelia
{
    public static class MibevikMath
    {
        public static float RandomGaussian(float minValue = 0.0f, float maxValue = 1.0f)
        {
            float u, v, S;

            do
            {
                u = 2.0f * UnityEngine.Random.value - 1.0f;
                v = 2.0f * UnityEngine.Random.value - 1.0f;
                S = u * u + v * v;
            }
            while (S >= 1.0f);

            // Marsaglia polar method: a point accepted inside the unit circle gives u times
            // sqrt(-2 ln S / S) as a standard normal sample.
            float fac = u * Mathf.Sqrt(-2.0f * Mathf.Log(S) / S);

            float mean = (minValue + maxValue) / 2.0f;
            // Sigma is a sixth of the range, so the range spans plus or minus three sigma: for 0
            // to 1, the mean is 0.5 and sigma about 0.167, and the rare values beyond the range
            // are clamped.
            float sigma = (maxValue - mean) / 3.0f;
            return Mathf.Clamp(fac * sigma + mean, minValue, maxValue);
        }

        public static Vector3 GetPointOnUnitSphereCap(Quaternion targetDirection, float angle)
        {
            // The tilt from the forward axis is drawn uniformly in degrees between 0 and angle,
            // and a random direction around that axis is then picked. Together they build a unit
            // vector about +Z that the rotation turns toward the target.
            var angleInRad = UnityEngine.Random.Range(0.0f, angle) * Mathf.Deg2Rad;
            var PointOnCircle = (UnityEngine.Random.insideUnitCircle.normalized) * Mathf.Sin(angleInRad);
            var V = new Vector3(PointOnCircle.x, PointOnCircle.y, Mathf.Cos(angleInRad));
            return targetDirection * V;
        }

        public static Vector3 GetPointOnUnitSphereCap(Vector3 targetDirection, float angle)
        {
            // LookRotation maps +Z onto targetDirection, so the cone is centred on that direction.
            return GetPointOnUnitSphereCap(Quaternion.LookRotation(targetDirection), angle);
        }
    }

}
