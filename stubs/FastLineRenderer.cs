// Stand-in for the line renderer (FastLineRenderer), a renderer: nothing is drawn; Apply makes the
// lines added since Reset the drawn ones, which the host can read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
    public class FastLineRendererProperties
    {
        public Vector3 Start;
        public Vector3 End;
        public float Radius;
        public Color Color;
        public float GlowIntensityMultiplier;
        public float GlowWidthMultiplier;
    }

    public class FastLineRenderer : MonoBehaviour
    {
        readonly List<FastLineRendererProperties> _added = new List<FastLineRendererProperties>();

        public IReadOnlyList<FastLineRendererProperties> DrawnLines { get; private set; } = new FastLineRendererProperties[0];

        public void Reset()
        {
            _added.Clear();
        }

        /// <summary>
        /// Keeps a copy, since the callers reuse one properties object for every line.
        /// </summary>
        public void AddLine(FastLineRendererProperties props, bool startCap, bool endCap)
        {
            _added.Add(new FastLineRendererProperties
            {
                Start = props.Start, End = props.End, Radius = props.Radius, Color = props.Color,
                GlowIntensityMultiplier = props.GlowIntensityMultiplier, GlowWidthMultiplier = props.GlowWidthMultiplier
            });
        }

        public void Apply()
        {
            DrawnLines = _added.ToList();
        }
    }
}
