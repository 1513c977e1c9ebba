// Stand-in for the Curvy spline plug-in (CurvySpline), the path the AI drives along.
// The real Curvy package is not available here. This one is a closed Catmull-Rom spline through
// the child Transforms of its GameObject, in order. TF runs 0..1 over the whole loop; each segment
// gets a share of TF in proportion to its length, so a TF step of d / Length is about d metres.
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
    const int SamplesPerSegment = 16;

    Vector3[] points;      // control points (world) at cache time
    float[] segmentStart;  // TF where each segment starts
    float[] segmentTF;     // TF span of each segment
    float[] sampleTF;      // TF of every sample, ascending
    Vector3[] samples;     // position of every sample
    float length;

    public float Length
    {
        get { EnsureCache(); return length; }
    }

    // Rebuilds the cache from the children as they are now.
    public void Refresh()
    {
        int n = transform.childCount;
        points = new Vector3[n];
        for (int i = 0; i < n; i++)
            points[i] = transform.GetChild(i).position;

        segmentStart = new float[n];
        segmentTF = new float[n];
        float[] segmentLength = new float[n];
        length = 0f;
        for (int i = 0; i < n; i++)
        {
            Vector3 previous = points[i];
            for (int s = 1; s <= SamplesPerSegment; s++)
            {
                Vector3 p = Point(i, (float)s / SamplesPerSegment);
                segmentLength[i] += (p - previous).magnitude;
                previous = p;
            }
            length += segmentLength[i];
        }

        float start = 0f;
        for (int i = 0; i < n; i++)
        {
            segmentStart[i] = start;
            segmentTF[i] = length > 0f ? segmentLength[i] / length : 1f / n;
            start += segmentTF[i];
        }

        samples = new Vector3[n * SamplesPerSegment];
        sampleTF = new float[n * SamplesPerSegment];
        for (int i = 0; i < n; i++)
        {
            for (int s = 0; s < SamplesPerSegment; s++)
            {
                float f = (float)s / SamplesPerSegment;
                samples[i * SamplesPerSegment + s] = Point(i, f);
                sampleTF[i * SamplesPerSegment + s] = segmentStart[i] + f * segmentTF[i];
            }
        }
    }

    public Vector3 InterpolateFast(float tf)
    {
        EnsureCache();
        if (points.Length == 0)
            return transform.position;
        int segment;
        float f;
        Locate(tf, out segment, out f);
        return Point(segment, f);
    }

    public Vector3 GetTangentFast(float tf)
    {
        EnsureCache();
        if (points.Length < 2)
            return transform.forward;
        int segment;
        float f;
        Locate(tf, out segment, out f);
        Vector3 d = Derivative(segment, f);
        if (d.sqrMagnitude < 1e-12f)
            d = points[(segment + 1) % points.Length] - points[segment];
        return d.normalized;
    }

    // Nearest sample first, then a golden-section search between its neighbours.
    public float GetNearestPointTF(Vector3 position)
    {
        EnsureCache();
        int count = samples.Length;
        if (count < 2)
            return 0f;
        int best = 0;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < count; i++)
        {
            float d = (samples[i] - position).sqrMagnitude;
            if (d < bestDistance)
            {
                bestDistance = d;
                best = i;
            }
        }

        float lo = best == 0 ? sampleTF[count - 1] - 1f : sampleTF[best - 1];
        float hi = best == count - 1 ? 1f : sampleTF[best + 1];
        const float ratio = 0.618034f;
        float a = hi - ratio * (hi - lo);
        float b = lo + ratio * (hi - lo);
        float da = (InterpolateFast(a) - position).sqrMagnitude;
        float db = (InterpolateFast(b) - position).sqrMagnitude;
        for (int i = 0; i < 24; i++)
        {
            if (da < db)
            {
                hi = b;
                b = a;
                db = da;
                a = hi - ratio * (hi - lo);
                da = (InterpolateFast(a) - position).sqrMagnitude;
            }
            else
            {
                lo = a;
                a = b;
                da = db;
                b = lo + ratio * (hi - lo);
                db = (InterpolateFast(b) - position).sqrMagnitude;
            }
        }
        float result = Wrap((lo + hi) * 0.5f);
        return result >= 1f ? 0f : result;
    }

    void EnsureCache()
    {
        if (points == null || points.Length != transform.childCount)
            Refresh();
    }

    static float Wrap(float tf)
    {
        return tf - (float)System.Math.Floor(tf);
    }

    // Segment holding tf (wrapped into 0..1) and the local parameter 0..1 inside it.
    void Locate(float tf, out int segment, out float f)
    {
        tf = Wrap(tf);
        int n = points.Length;
        segment = n - 1;
        for (int i = 0; i < n - 1; i++)
        {
            if (tf < segmentStart[i + 1])
            {
                segment = i;
                break;
            }
        }
        f = segmentTF[segment] > 0f ? (tf - segmentStart[segment]) / segmentTF[segment] : 0f;
        f = Mathf.Clamp01(f);
    }

    void Controls(int segment, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
    {
        int n = points.Length;
        p0 = points[(segment - 1 + n) % n];
        p1 = points[segment];
        p2 = points[(segment + 1) % n];
        p3 = points[(segment + 2) % n];
    }

    // Catmull-Rom position on a segment (from point segment to point segment + 1).
    Vector3 Point(int segment, float t)
    {
        Vector3 p0, p1, p2, p3;
        Controls(segment, out p0, out p1, out p2, out p3);
        float t2 = t * t;
        float t3 = t2 * t;
        return (p1 * 2f
            + (p2 - p0) * t
            + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2
            + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
    }

    Vector3 Derivative(int segment, float t)
    {
        Vector3 p0, p1, p2, p3;
        Controls(segment, out p0, out p1, out p2, out p3);
        return ((p2 - p0)
            + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (2f * t)
            + (p1 * 3f - p0 - p2 * 3f + p3) * (3f * t * t)) * 0.5f;
    }
}
