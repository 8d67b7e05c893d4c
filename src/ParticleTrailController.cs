using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Records a particle's recent local positions each call and submits them as line segments to the
/// shared trails manager.
/// </summary>
public class ParticleTrailController : MonoBehaviour
{
    // how many are dispayed equal to length in particle system means no teleporting trail
    // also means more work. changing this and using GL draw instead might be quicker. maybe not. chamber grid for instance changes
    // every time it's toggled so seems like you need to do this otherwise none of its vertices move when colortype changes

    // ingest this from controllers


    [HideInInspector]
    public int Length = 20;
    [HideInInspector]
    public Color TrailColor;
    // only register a position if it is at least this much away from the previous position, do we get good efficiency but smooth curves  
    [HideInInspector]
    public float MinVertexDistance = 0.005f;

    private readonly List<Vector3> _previousPositions = new List<Vector3>();

    private ParticleController _particleController;
    private ParticleTrailsManager _particleTrailsManager;
    private GameObject BelleII;


    // when a particle measurement has a huge discrepancy from the previous measurement we need to draw a line for this but not maintain the gap
    [HideInInspector]
    private readonly float maxVertexDistanceDifference = 0.1f;

    // Use this for initialization
    void Start()
    {
        MinVertexDistance = 0.005f;
        // Start overrides whatever was set before it ran, so the length is 30, not the field's 20.
        Length = 30;
        _particleTrailsManager = Utility.GetParticleTrailsManager();
        BelleII = Utility.GetBelleIIObject();
        _particleController = GetComponent<ParticleController>();
    }

    public void RecordPosition()
    {
        Vector3 localPosition = transform.localPosition;
        var scale = BelleII.transform.localScale.x;
        // Recording and drawing only happen while Alive; nothing is drawn for Potential or Dead
        // particles.
        if (_particleController.CurrentState == ParticleState.Alive)
        {
            if (_previousPositions.Count > 0 && Vector3.Distance(localPosition, _previousPositions[_previousPositions.Count - 1]) > maxVertexDistanceDifference)
            {
                _previousPositions.Clear();
            }
            if (_previousPositions.Count <= 0)
            {
                _previousPositions.Add(localPosition);
            }
            else if (Vector3.Distance(localPosition, _previousPositions[_previousPositions.Count - 1]) * scale > MinVertexDistance)
            {

                _previousPositions.Add(localPosition);
            }
            // Remove old points until the length reaches our desired length
            while (_previousPositions.Count > Length)
            {
                _previousPositions.RemoveAt(0);
            }




            int positionCount = _previousPositions.Count;

            // Draw all of our lines
            if (_particleController.BDisplayState)
            {
                for (int i = 0; i < positionCount - 1; ++i)
                {
                    Vector3 first = _previousPositions[i] * scale;
                    Vector3 second = _previousPositions[i + 1] * scale;

                    TrailColor.a = Math.Min(1, i * 1.5f / positionCount);

                    // The fade computed just above is overwritten, so every segment is drawn at
                    // 0.75 alpha.
                    TrailColor.a = 0.75f;
                   _particleTrailsManager.AddLine(first, second, TrailColor);
                }

                // Draw last line segment from newest point to current position
                if (positionCount > 0)
                {
                    Vector3 previousPosition = _previousPositions[positionCount - 1] * scale;
                    Vector3 scaledLocalPosition = localPosition * scale;

                    _particleTrailsManager.AddLine(previousPosition, scaledLocalPosition, TrailColor);
                }
            }
        }
    }

    public Vector3 TransformPosition(Vector3 position, Vector3 offset, float scale)
    {
        return position * scale;
    }

    public void HandleTimeSkip()
    {
        _previousPositions.Clear();
    }

    public void Kill()
    {
        _previousPositions.Clear();
        // Resets the shared manager, so killing one particle clears the lines queued for all of
        // them.
        _particleTrailsManager.Kill();

    }
}
