// Stands in for the easing curves of iTween and DOTween: the in/out/in-out forms of quad, cubic, quart, quint,
// sine, expo and circ by name (e.g. "easeOutExpo", "OutCubic"); any other curve is linear.
using System;

namespace DG.Tweening.Core
{
    public static class Easing
    {
        public static float Evaluate(string name, float t)
        {
            string n = name.ToLowerInvariant();
            if (n.StartsWith("ease"))
            {
                n = n.Substring(4);
            }
            if (n.StartsWith("inout"))
            {
                n = n.Substring(5);
                return t < 0.5f ? In(n, t * 2f) / 2f : 1f - In(n, 2f - t * 2f) / 2f;
            }
            if (n.StartsWith("in"))
            {
                return In(n.Substring(2), t);
            }
            if (n.StartsWith("out"))
            {
                return 1f - In(n.Substring(3), 1f - t);
            }
            return t;
        }

        private static float In(string curve, float t)
        {
            switch (curve)
            {
                case "quad": return t * t;
                case "cubic": return t * t * t;
                case "quart": return t * t * t * t;
                case "quint": return t * t * t * t * t;
                case "sine": return 1f - (float)Math.Cos(t * Math.PI / 2);
                case "expo": return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case "circ": return 1f - (float)Math.Sqrt(1 - t * t);
                default: return t;
            }
        }
    }
}
