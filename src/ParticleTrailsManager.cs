using DigitalRuby.FastLineRenderer;
using UnityEngine;

/// <summary>
/// Collects segments from every trail during a frame; Update hands them to the renderer, applies
/// them and resets the counter.
/// </summary>
public class ParticleTrailsManager : MonoBehaviour
{
    public FastLineRenderer FastLineRenderer;
    public Material LineMaterial;
    [HideInInspector]
    public int TrailLength;
    [HideInInspector]
    public float TrailVertexDistance;

    //memory manager that stores the lines.
    private int _highestIndex = 0;
    /// <summary>
    /// Fixed capacity of ten million segments per frame; AddLine does no bounds check, so exceeding
    /// it throws.
    /// </summary>
    private readonly Vector3[] _startPoints = new Vector3[10000000];
    private readonly Vector3[] _endPoints = new Vector3[10000000];
    private readonly Color[] _colors = new Color[10000000];

    public void AddLine(Vector3 startPoint, Vector3 endPoint, Color color)
    {
        _startPoints[_highestIndex] = startPoint;
        _endPoints[_highestIndex] = endPoint;
        _colors[_highestIndex] = color;
        _highestIndex++;
    }

    void Update()
    {
        FastLineRenderer.Reset();
        var properties = new FastLineRendererProperties();
        for (var i = 0; i < _highestIndex; i++)
        {
            properties.Start = _startPoints[i];
            properties.End = _endPoints[i];
            properties.Color = _colors[i];
            FastLineRenderer.AddLine(properties, false, false);
        }
        FastLineRenderer.Apply();
        _highestIndex = 0;
    }

    public void Kill()
    {
        FastLineRenderer.Reset();
        _highestIndex = 0;
    }


}
