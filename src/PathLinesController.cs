/*
 * Draws the full paths of all particles of one type as thin lines with a FastLineRenderer, one
 * segment per measurement, from its PrePoint to its PostPoint. ReceiveData stores the data, takes
 * the colour from the type's constant colour at alpha 0.3, and draws. DrawLines can be called
 * again to redraw at the BelleII object's current scale.
 */
using DigitalRuby.FastLineRenderer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class PathLinesController : MonoBehaviour
{

    private GameObject BelleII;



    public Material LineMaterial;
    private ParticleConstantsManager _particleConstantsManager;
    public Color ParticleColor;
    public FastLineRenderer FastLineRenderer;
    public List<ParticleData> ParticlesData;

    // maintaining these states into the lines

    private bool _bDataReceived;

    /// <summary>
    /// Fixed at true, so DrawLines uses ParticleColor.
    /// </summary>
    private readonly bool _bUseColorfulLines = true;
    private readonly Color _defaultLineColor = new Color(1, 0, 1, 0.2f);


    public void ReceiveData(List<ParticleData> particlesData)
    {
        BelleII = Utility.GetBelleIIObject();
        _particleConstantsManager = Utility.GetParticleConstantsManager();

        ParticlesData = particlesData;

        _bDataReceived = true;

        // The object is named after the first entry's type, so an empty list throws here.
        gameObject.name = ParticlesData[0].ParticleType;


        ParticleColor = _particleConstantsManager.GetColorByParticleType(ParticlesData[0].ParticleType);
        ParticleColor.a = 0.3f;


        DrawLines();
    }

    public void DrawLines()
    {
        // Reset and Apply run even without data, so a call before ReceiveData leaves no lines
        // drawn.
        FastLineRenderer.Reset();

        if (_bDataReceived)
        {
            var args = new FastLineRendererProperties();
            // Only the x scale is read, and it scales all three coordinates alike.
            var scale = BelleII.transform.localScale.x;
            Color particleColor = _bUseColorfulLines ? ParticleColor : _defaultLineColor;

            for (var i = 0; i < ParticlesData.Count; i++)
            {
                ParticleDataMeasurement[] measurements = ParticlesData[i].Measurements;
                // use the starting measurement of each measurement pair, if the measurement time is less than the time requested
                for (var j = 0; j < measurements.Length - 1; j++)
                {
                    args.Start = measurements[j].PrePoint * scale;
                    args.End = measurements[j].PostPoint * scale;
                    args.Radius = 0.003f;
                    args.Color = particleColor;
                    // Glow multipliers of zero give plain lines.
                    args.GlowIntensityMultiplier = 0;
                    args.GlowWidthMultiplier = 0;
                    FastLineRenderer.AddLine(args, false, false);

                }
            }
        }
        FastLineRenderer.Apply();
    }




    public void SetDisplayState(bool bStateOnOff)
    {
        gameObject.SetActive(bStateOnOff);
    }


}
