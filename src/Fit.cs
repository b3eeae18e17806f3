using System.Globalization;
using UnityEngine;

namespace TelmeRa.MasterOfDisguise
{
    /// Where a copy of the trophy sits on a character's body, and how it's
    /// turned. Stored as one "x,y,z,rx,ry,rz,scale[,bone]" string per
    /// trophy. bone is the name of an AttachPoint (absent means Head).
    internal struct Fit
    {
        public AttachPoint Bone;
        public Vector3 Offset;
        public Vector3 Euler;
        public float Scale;

        public static Fit Default =>
            new Fit { Bone = AttachPoint.Head, Offset = Vector3.zero, Euler = Vector3.zero, Scale = 1f };

        public string Serialize()
        {
            var ci = CultureInfo.InvariantCulture;
            // Bone is last so the 7-number form stays exactly what it was.
            return string.Join(",", new[]
            {
                Offset.x.ToString("0.###", ci), Offset.y.ToString("0.###", ci), Offset.z.ToString("0.###", ci),
                Euler.x.ToString("0.#", ci), Euler.y.ToString("0.#", ci), Euler.z.ToString("0.#", ci),
                Scale.ToString("0.###", ci)
            }) + (Bone != default(AttachPoint) ? "," + Bone.ToString() : "");
        }

        public static Fit Parse(string s)
        {
            var f = Default;
            if (string.IsNullOrEmpty(s))
            {
                return f;
            }
            var p = s.Split(',');
            // Any other count of fields gives the default fit as a whole, not a partial one.
            if (p.Length != 7 && p.Length != 8)
            {
                return f;
            }
            var n = new float[7];
            for (var i = 0; i < 7; i++)
            {
                if (!float.TryParse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i]))
                {
                    // A single bad number gives the whole default fit, so old fields are never
                    // mixed with defaults.
                    return Default;
                }
            }
            f.Offset = new Vector3(n[0], n[1], n[2]);
            f.Euler = new Vector3(n[3], n[4], n[5]);
            // Scale is held to 0.1–5, so "0" becomes 0.1 and "9" becomes 5.
            f.Scale = Mathf.Clamp(n[6], 0.1f, 5f);
            if (p.Length == 8)
            {
                try
                {
                    // Bone names are matched without regard to case, with spaces around them
                    // ignored.
                    f.Bone = (AttachPoint)System.Enum.Parse(typeof(AttachPoint), p[7].Trim(), true);
                }
                catch
                {
                    f.Bone = AttachPoint.Head; // An unknown bone name.
                }
            }
            return f;
        }
    }
}
