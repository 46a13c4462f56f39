/*
 * Offers editor gizmo helpers that live only as static methods, which is why the constructor is
 * private.
 */
using UnityEngine;

public class GizmosExtensions {
    /// <summary>
    /// Draws a flat fan in the XZ plane. A line runs from the center to the arc's start, then
    /// maxSteps chords follow the arc, then a line runs back to the center. For example, a range of
    /// 90 with 20 steps draws 4.5 degree chords from 45 degrees before dir's heading to 45 degrees
    /// after it.
    /// </summary>
    public static void DrawWireArc(Vector3 position, Vector3 dir, float anglesRange, float radius, float maxSteps = 20) {
        var srcAngles = GetAnglesFromDir(position, dir);
        var initialPos = position;
        var posA = initialPos;
        var stepAngles = anglesRange / maxSteps;
        var angle = srcAngles - anglesRange / 2;
        for(var i = 0; i <= maxSteps; i++) {
            var rad = Mathf.Deg2Rad * angle;
            var posB = initialPos;
            posB += new Vector3(radius * Mathf.Cos(rad), 0, radius * Mathf.Sin(rad));

            Gizmos.DrawLine(posA, posB);

            angle += stepAngles;
            posA = posB;
        }
        Gizmos.DrawLine(posA, initialPos);
    }

    /// <summary>
    /// Position cancels out, so this is atan2 of dir.z over dir.x in degrees, measured from +X
    /// toward +Z to match the cos and sin used for x and z.
    /// </summary>
    static float GetAnglesFromDir(Vector3 position, Vector3 dir) {
        var forwardLimitPos = position + dir;
        var srcAngles = Mathf.Rad2Deg * Mathf.Atan2(forwardLimitPos.z - position.z, forwardLimitPos.x - position.x);
        return srcAngles;
    }

    private GizmosExtensions() { }
}
