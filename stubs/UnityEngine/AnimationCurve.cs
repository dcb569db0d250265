// Plain stand-in for the Unity engine's animation curves (no rendering): Keyframe and AnimationCurve, keys kept
// sorted by time, evaluated as cubic Hermite segments and clamped outside the key range like Unity's default.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                 "Keyframe(time={0}, value={1}, in={2}, out={3})", time, value, inTangent, outTangent);
        }
    }

    public sealed class AnimationCurve
    {
        private Keyframe[] mKeys = new Keyframe[4];
        private int mCount;
        private int mLastInterval; // Evaluate is mostly called with nearby times: try the last interval first

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // A copy of the keys; setting replaces them all (sorted by time, stable).
        public Keyframe[] keys
        {
            get
            {
                var copy = new Keyframe[mCount];
                Array.Copy(mKeys, copy, mCount);
                return copy;
            }
            set
            {
                mCount = 0;
                if (value == null) return;
                foreach (Keyframe k in value) Insert(UpperBound(k.time), k);
            }
        }

        public int length { get { return mCount; } }

        public Keyframe this[int index]
        {
            get
            {
                if ((uint)index >= (uint)mCount) throw new IndexOutOfRangeException("Index out of bounds.");
                return mKeys[index];
            }
        }

        // Index of the new key, or -1 when a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            int i = LowerBound(key.time);
            if (i < mCount && mKeys[i].time == key.time) return -1;
            Insert(i, key);
            return i;
        }

        // Like Unity, the added key gets smooth (auto) tangents computed from its neighbours.
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i >= 0) SmoothTangentsOf(i);
            return i;
        }

        // Replaces the key at index; keeps the old time if another key already sits at key.time.
        // Returns the new index of the key.
        public int MoveKey(int index, Keyframe key)
        {
            if ((uint)index >= (uint)mCount) throw new IndexOutOfRangeException("Index out of bounds.");
            int n = mCount;
            float t = key.time;
            if (t == mKeys[index].time
                || ((index == 0 || mKeys[index - 1].time < t) && (index == n - 1 || t < mKeys[index + 1].time)))
            {
                mKeys[index] = key;
                return index;
            }
            int j = LowerBound(t);
            if (j < n && mKeys[j].time == t)
            {
                key.time = mKeys[index].time;
                mKeys[index] = key;
                return index;
            }
            if (j > index) j--;
            if (j > index) Array.Copy(mKeys, index + 1, mKeys, index, j - index);
            else Array.Copy(mKeys, j, mKeys, j + 1, index - j);
            mKeys[j] = key;
            return j;
        }

        public float Evaluate(float time)
        {
            int n = mCount;
            Keyframe[] k = mKeys;
            if (n == 0) return 0f;
            if (n == 1 || !(time > k[0].time)) return k[0].value;
            if (time >= k[n - 1].time) return k[n - 1].value;

            int lo = mLastInterval, hi = lo + 1; // wanted: keys[lo].time <= time < keys[hi].time
            if (hi >= n || !(k[lo].time <= time && time < k[hi].time))
            {
                lo = 0;
                hi = n - 1;
                while (hi - lo > 1)
                {
                    int mid = (lo + hi) >> 1;
                    if (k[mid].time <= time) lo = mid; else hi = mid;
                }
                mLastInterval = lo;
            }
            Keyframe l = k[lo], r = k[hi];
            if (float.IsInfinity(l.outTangent) || float.IsInfinity(r.inTangent)) return l.value; // stepped

            float dx = r.time - l.time;
            if (dx == 0f) return l.value;
            float s = (time - l.time) / dx;
            float m0 = l.outTangent * dx, m1 = r.inTangent * dx;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * l.value + (s3 - 2f * s2 + s) * m0
                 + (s3 - s2) * m1 + (-2f * s3 + 3f * s2) * r.value;
        }

        // Unity's RecalculateSplineSlope with bias 0: one-sided slope at the ends, average slope inside.
        private void SmoothTangentsOf(int i)
        {
            int n = mCount;
            if (n < 2) return;
            Keyframe k = mKeys[i];
            float m;
            if (i == 0) m = Slope(k, mKeys[1]);
            else if (i == n - 1) m = Slope(mKeys[i - 1], k);
            else m = 0.5f * Slope(mKeys[i - 1], k) + 0.5f * Slope(k, mKeys[i + 1]);
            k.inTangent = m;
            k.outTangent = m;
            mKeys[i] = k;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dx = b.time - a.time;
            return Math.Abs(dx) > 1e-5f ? (b.value - a.value) / dx : 0f;
        }

        private void Insert(int index, Keyframe key)
        {
            if (mCount == mKeys.Length) Array.Resize(ref mKeys, mKeys.Length * 2);
            Array.Copy(mKeys, index, mKeys, index + 1, mCount - index);
            mKeys[index] = key;
            mCount++;
        }

        // First index whose time is >= t.
        private int LowerBound(float t)
        {
            int lo = 0, hi = mCount;
            while (lo < hi)
            {
                int mid = (lo + hi) >> 1;
                if (mKeys[mid].time < t) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        // First index whose time is > t.
        private int UpperBound(float t)
        {
            int lo = 0, hi = mCount;
            while (lo < hi)
            {
                int mid = (lo + hi) >> 1;
                if (mKeys[mid].time <= t) lo = mid + 1; else hi = mid;
            }
            return lo;
        }
    }
}
