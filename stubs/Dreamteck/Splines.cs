// Stand-in for Dreamteck Splines (not the library's code): a small working spline library. A
// SplineComputer holds control points local to its transform and evaluates a Catmull-Rom curve
// through them by percent 0..1, the percent running in proportion to distance along the curve.
// SplineFollower moves its transform along its computer by followSpeed (units per second),
// SplinePositioner puts its transform at a percent.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;
        public SplinePoint(Vector3 position) : this(position, Vector3.up) { }
        public SplinePoint(Vector3 position, Vector3 normal) { this.position = position; this.normal = normal; }
    }

    /// <summary>A point on a spline, in world space.</summary>
    public class SplineResult
    {
        public Vector3 position, direction, normal;
        public double percent;
        public Quaternion rotation => Quaternion.LookRotation(direction, normal);
    }

    public class SplineComputer : MonoBehaviour
    {
        const int Steps = 12; // curve samples per segment between two points
        [SerializeField] SplinePoint[] points = new SplinePoint[0];
        // The curve sampled local to the transform; a sample's percent is its share of the length.
        Vector3[] samplePos, sampleDir, sampleNormal;
        double[] samplePercent;
        // The samples in world space with the distance to each, redone when the transform moves.
        Vector3[] worldPos;
        float[] worldDistance;
        Vector3 keyPosition, keyScale;
        Quaternion keyRotation;

        /// <summary>Points are local to this transform.</summary>
        public int pointCount => points.Length;
        public SplinePoint[] GetPoints() => (SplinePoint[])points.Clone();
        public void SetPoints(SplinePoint[] points)
        {
            this.points = (SplinePoint[])points.Clone();
            samplePercent = null;
        }

        public SplineResult Evaluate(double percent)
        {
            Build();
            percent = percent < 0 ? 0 : percent > 1 ? 1 : percent;
            var r = new SplineResult { percent = percent };
            if (samplePos.Length == 0) { r.position = transform.position; r.direction = transform.forward; r.normal = transform.up; return r; }
            Locate(percent, out int i, out int j, out float t);
            r.position = transform.TransformPoint(Vector3.LerpUnclamped(samplePos[i], samplePos[j], t));
            r.direction = transform.TransformVector(Vector3.Lerp(sampleDir[i], sampleDir[j], t)).normalized;
            r.normal = transform.TransformDirection(Vector3.Lerp(sampleNormal[i], sampleNormal[j], t)).normalized;
            return r;
        }

        public Vector3 EvaluatePosition(double percent) => Evaluate(percent).position;

        /// <summary>World length of the curve between two percents.</summary>
        public float CalculateLength(double from = 0.0, double to = 1.0) => Mathf.Abs(DistanceAt(to) - DistanceAt(from));

        /// <summary>The percent, between from and to, of the curve point nearest a world point.</summary>
        public double Project(Vector3 point, int subdivide = 4, double from = 0.0, double to = 1.0)
        {
            BuildWorld();
            double best = from;
            float bestDistance = float.MaxValue;
            for (int i = 0; i + 1 < worldPos.Length; i++)
            {
                double p0 = samplePercent[i], p1 = samplePercent[i + 1];
                if (p1 < from || p0 > to) continue;
                Vector3 a = worldPos[i], ab = worldPos[i + 1] - a;
                float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0;
                double p = t >= 1 ? p1 : t <= 0 ? p0 : p0 + (p1 - p0) * t;
                if (p < from || p > to)
                {
                    p = p < from ? from : to;
                    t = p1 > p0 ? (float)((p - p0) / (p1 - p0)) : 0;
                }
                float d = (a + ab * t - point).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = p; }
            }
            return best;
        }

        /// <summary>The percent reached by going a world distance (negative: backwards) from a percent, kept in 0..1.</summary>
        internal double Travel(double start, float distance)
        {
            BuildWorld();
            int last = worldDistance.Length - 1;
            if (last < 1 || worldDistance[last] <= 0) return start;
            float target = Mathf.Clamp(DistanceAt(start) + distance, 0, worldDistance[last]);
            if (target >= worldDistance[last]) return 1;
            int k = Array.BinarySearch(worldDistance, target);
            if (k >= 0) return samplePercent[k];
            k = ~k;
            float span = worldDistance[k] - worldDistance[k - 1];
            return samplePercent[k - 1] + (samplePercent[k] - samplePercent[k - 1]) * (span > 0 ? (target - worldDistance[k - 1]) / span : 0);
        }

        float DistanceAt(double percent)
        {
            BuildWorld();
            if (worldDistance.Length == 0) return 0;
            Locate(percent < 0 ? 0 : percent > 1 ? 1 : percent, out int i, out int j, out float t);
            return worldDistance[i] + (worldDistance[j] - worldDistance[i]) * t;
        }

        /// <summary>The samples around a percent: i and j = i + 1 (or i at the end), and the fraction t from i to j.</summary>
        void Locate(double percent, out int i, out int j, out float t)
        {
            int last = samplePercent.Length - 1;
            int k = Array.BinarySearch(samplePercent, percent);
            if (k < 0) k = ~k - 1;
            i = Math.Max(0, Math.Min(k, last));
            j = Math.Min(i + 1, last);
            double span = samplePercent[j] - samplePercent[i];
            t = span > 0 ? (float)((percent - samplePercent[i]) / span) : 0;
        }

        Vector3 Normal(int k) => points[k].normal == Vector3.zero ? Vector3.up : points[k].normal;

        void Build()
        {
            if (samplePercent != null) return;
            int n = points.Length, count = n == 0 ? 0 : (n - 1) * Steps + 1;
            samplePos = new Vector3[count]; sampleDir = new Vector3[count]; sampleNormal = new Vector3[count];
            samplePercent = new double[count];
            worldPos = null;
            if (n == 1) { samplePos[0] = points[0].position; sampleDir[0] = Vector3.forward; sampleNormal[0] = Normal(0); }
            for (int i = 0; i < count && n > 1; i++)
            {
                int s = Math.Min(i / Steps, n - 2);
                float t = (i - s * Steps) / (float)Steps;
                Vector3 p0 = points[Math.Max(s - 1, 0)].position, p1 = points[s].position, p2 = points[s + 1].position, p3 = points[Math.Min(s + 2, n - 1)].position;
                Vector3 b = p2 - p0, c = 2 * p0 - 5 * p1 + 4 * p2 - p3, d = 3 * (p1 - p2) + p3 - p0;
                samplePos[i] = t <= 0 ? p1 : t >= 1 ? p2 : 0.5f * (2 * p1 + b * t + c * (t * t) + d * (t * t * t));
                Vector3 dir = 0.5f * (b + 2 * t * c + 3 * t * t * d);
                sampleDir[i] = dir.sqrMagnitude > 1e-12f ? dir.normalized : (p2 - p1).sqrMagnitude > 0 ? (p2 - p1).normalized : Vector3.forward;
                sampleNormal[i] = Vector3.Lerp(Normal(s), Normal(s + 1), t);
            }
            var length = new double[count];
            for (int i = 1; i < count; i++) length[i] = length[i - 1] + Vector3.Distance(samplePos[i - 1], samplePos[i]);
            for (int i = 0; i < count; i++) samplePercent[i] = length[count - 1] > 0 ? length[i] / length[count - 1] : count > 1 ? i / (double)(count - 1) : 0;
            if (count > 0) samplePercent[count - 1] = count > 1 ? 1 : 0;
        }

        void BuildWorld()
        {
            Build();
            var tr = transform;
            Vector3 position = tr.position, scale = tr.lossyScale;
            Quaternion rotation = tr.rotation;
            if (worldPos != null && position.Equals(keyPosition) && rotation.Equals(keyRotation) && scale.Equals(keyScale)) return;
            keyPosition = position; keyRotation = rotation; keyScale = scale;
            worldPos = new Vector3[samplePos.Length];
            worldDistance = new float[samplePos.Length];
            for (int i = 0; i < worldPos.Length; i++)
            {
                worldPos[i] = position + rotation * Vector3.Scale(scale, samplePos[i]);
                if (i > 0) worldDistance[i] = worldDistance[i - 1] + Vector3.Distance(worldPos[i - 1], worldPos[i]);
            }
        }
    }

    /// <summary>How a tracer places its transform on the sample: an offset (x right, y up) and a rotation offset.</summary>
    public class TransformModule
    {
        internal SplineTracer owner;
        public Vector2 offset;
        public Vector3 rotationOffset;
        public bool applyPositionY = true;

        internal TransformModule Copy() => (TransformModule)MemberwiseClone();

        internal void Apply(Transform target, SplineResult sample)
        {
            Quaternion rotation = sample.rotation;
            Vector3 position = sample.position + rotation * new Vector3(offset.x, offset.y, 0);
            if (!applyPositionY) position.y = target.position.y;
            target.position = position;
            target.rotation = rotation * Quaternion.Euler(rotationOffset);
        }
    }

    /// <summary>Base of the follower and the positioner: a percent on a computer, applied to the transform.</summary>
    public class SplineTracer : MonoBehaviour
    {
        [SerializeField] protected double percent;
        TransformModule motionModule = new TransformModule();

        public SplineComputer computer { get; set; }
        public double clampedPercent => percent;
        public TransformModule motion
        {
            get
            {
                // A copy made by Instantiate shares the module at first; it gets its own here.
                if (motionModule.owner != this)
                {
                    if (motionModule.owner != null) motionModule = motionModule.Copy();
                    motionModule.owner = this;
                }
                return motionModule;
            }
        }

        public void SetPercent(double percent, bool checkTriggers = false)
        {
            this.percent = percent < 0 ? 0 : percent > 1 ? 1 : percent;
            ApplyMotion();
        }

        protected void ApplyMotion()
        {
            if (computer) motion.Apply(transform, computer.Evaluate(percent));
        }

        protected virtual void Start() => ApplyMotion();
    }

    public class SplineFollower : SplineTracer
    {
        public float followSpeed = 1f;
        public bool autoFollow = true;
        /// <summary>On Start, begin at the point of the spline nearest the transform.</summary>
        public bool autoStartPosition;

        protected override void Start()
        {
            if (autoStartPosition && computer) percent = computer.Project(transform.position);
            ApplyMotion();
        }

        void Update()
        {
            if (!autoFollow || !computer) return;
            percent = computer.Travel(percent, followSpeed * Time.deltaTime);
            ApplyMotion();
        }
    }

    public class SplinePositioner : SplineTracer { }
}

namespace Dreamteck.Splines.Primitives
{
    // SplineChange.cs imports this namespace and uses nothing from it; the library keeps its
    // primitive shapes (line, ellipse, ...) here, and their base type stands for them.
    public abstract class SplinePrimitive { }
}
