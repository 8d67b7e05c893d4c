/*
 * Collects math helpers for interpolation, sorted-array searching, coordinate conversion and
 * colour. It also holds lazy accessors that locate scene singletons by tag or name and cache them
 * in static fields. Each accessor searches the scene only when its cached field tests false under
 * Unity's object comparison. That test is also false after the cached object has been destroyed,
 * so a replacement is picked up on the next call. Several components share the object tagged
 * AppController, and the transform manager lives on the object tagged BelleII.
 */
using UnityEngine;

public static class Utility
{
    /// <summary>
    /// Caches for the accessors below. They are static, so they outlive any one component and are
    /// shared by every caller.
    /// </summary>
    static GameObject _privateMainCamera;
    static GameObject _privateBelleIIObject;
    static TransformManager _privateTransformManager;
    static EventManager _privateEventManager;
    static DetectorConstantsManager _privateDetectorConstantsManager;
    static ParticleConstantsManager _privateParticleConstantsManager;
    static ParticleSystemsManager _privateParticleSystemsManager;
    static ParticleTrailsManager _privateParticleTrailsManager;
    static PathLinesManager _privatePathLinesManager;
    static ModelManager _privateModelManager;
    static TimeManager _privateTimeManager;
    static InterfaceManager _privateInterfaceManager;
    static GameObject _privateEventCanvasI;
    static GameObject _privateEventCanvasII;
    static EventController _privateEventController;
    static DetectorController _privateDetectorController;
    static DistanceCalculator _privateDistanceCalculator;
    static InputHandler _inputHandler;
    static ControllManager _controllManager;


    // Cubic Spline Interpolation: between p1 and p2 using v1 and v2.  t is current parameter (from 0 to 1)
    public static Vector3 SplineInterpolation(Vector3 p1, Vector3 p2, Vector3 v1, Vector3 v2, float t)
    {
        // Horner form of the cubic Hermite curve p1 + v1*t + (3(p2 - p1) - 2v1 - v2)*t^2 + (2p1 -
        // 2p2 + v1 + v2)*t^3. At t = 0 it yields p1, and at t = 1 the terms sum to p2, with v1 and
        // v2 acting as the tangents at those ends.
        return  p1 + t * (v1 + t * ((p2 - p1) * 3 - v1 - v1 - v2 + t * (p1 + p1 - p2 - p2 + v1 + v2)));
    }

    public static Vector3 NormalizeVector(Vector3 inputVector)
    {
        return inputVector.normalized;
    }

    public static float Map(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        // Linear rescale from one range to another. For example, Map(5, 0, 10, 0, 100) gives 5 *
        // 100 / 10 + 0 = 50. Values outside the old range are extrapolated, not clamped, and equal
        // oldMin and oldMax divide by zero.
        return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
    }

    /// <summary>
    /// Finds the row i whose value in columnIndex satisfies row i &lt;= goal &lt; row i + 1,
    /// assuming that column rises row by row, by halving the range between bottomIndex and
    /// topIndex. Example with column values 0, 1, 2, 3, goal 2.5, bottom 0 and top 3: row 1 fails,
    /// goal &gt;= 2 so the search moves to 1..3, then row 2 holds 2 &lt;= 2.5 &lt; 3 and 2 is
    /// returned. Arrays with fewer than two rows return 0.
    /// </summary>
    public static int BinarySearchWithinGivenColumnIn2DArray(float[,] inArray, int columnIndex, float goal, int bottomIndex, int topIndex, int recursionDepth)
    {
        if (inArray.GetLength(0) > 1)
        {
            int result = -1;
            // The operands are ints, so the division truncates. With bottom 0 and top 10, row 5 is
            // checked against row 6.
            int indexToCheck = (topIndex - bottomIndex) / 2 + bottomIndex;
            // Gives up with -1 once more than 25 nested calls have been made; each recursive call
            // passes recursionDepth incremented by one.
            if (recursionDepth > 25)
            {
                return -1;
            }

            float valueAtIndex = inArray[indexToCheck, columnIndex];
            float valueAtNextIndex = inArray[indexToCheck + 1, columnIndex];
            // if the goal is greater than or equal to the value at our current index and less than the value at the next index, we found the index so far.
            if (goal >= valueAtIndex && goal < valueAtNextIndex)
            {
                result = indexToCheck;
            }
            // if less, need to check lower values
            else if (goal < valueAtIndex)
            {
                result = BinarySearchWithinGivenColumnIn2DArray(inArray, columnIndex, goal, bottomIndex, bottomIndex + (topIndex - bottomIndex) / 2, ++recursionDepth);
            }
            // if greater than or equal to the next index, need to check higher values
            else if (goal >= valueAtNextIndex)
            {
                result = BinarySearchWithinGivenColumnIn2DArray(inArray, columnIndex, goal, bottomIndex + (topIndex - bottomIndex) / 2, topIndex, ++recursionDepth);
            }
            // A NaN goal fails every comparison above, so result keeps its -1.
            return result;
        }
        return 0;
    }


    /// <summary>
    /// Returns the index of the last element not greater than value in an ascending array. For {0,
    /// 1, 2} and 1.5, Array.BinarySearch gives ~2, which becomes 2 and then 1. A value below the
    /// first element yields -1, and a value above the last yields -2.
    /// </summary>
    public static int BinarySearch(float[] arrayToSearch, float value)
    {
        int index = System.Array.BinarySearch(arrayToSearch, value);  // returns the index at which value would have been inserted and then bit complemented if not found exactly, or the index at which found and not bit complemented.
        if (index >= 0)                                       // found exactly
        {
            return index;
        }
        else                                                  // if returned a negative number
        {
            index = ~index;                                   // then convert back to a normal index.
            if (index == arrayToSearch.Length)                // if the index is the length, it would have been inserted at the end
            {   
                return -2;                                    // which means it is already at the last value.  There is no next
            }
            return index -1;                                  // since it returns the index at which the value would be inserted, subtract 1 to get to the current value and current index.
        }
    }



    // MVector3 uses clockwise convention.  Apparently unity provides a counter-clockwise convention.  So polar = 90 - atan(x,z)
    public static void CartesianToSpherical(Vector3 cartCoords, out float outRadius, out float outPolar, out float outElevation)
    {
        // Points with x exactly zero are nudged to Mathf.Epsilon before the angles are computed.
        if (cartCoords.x == 0)
            cartCoords.x = Mathf.Epsilon;
        outRadius = Mathf.Sqrt((cartCoords.x * cartCoords.x) + (cartCoords.y * cartCoords.y) + (cartCoords.z * cartCoords.z));
        // Atan2(x, z) measures from +z toward +x, so (1, 0, 0) gives 90 - 90 = 0 and (0, 0, 1)
        // gives about 90. Results span roughly -90 to 270 degrees.
        outPolar = 90 - Mathf.Atan2(cartCoords.x, cartCoords.z) * Mathf.Rad2Deg;                        //calculate. using x,z for clockwise.
        // Angle from the +y axis: 0 straight up, 90 in the horizontal plane, 180 straight down.
        outElevation = Mathf.Atan2(Hypot(cartCoords.x, cartCoords.z), cartCoords.y) * Mathf.Rad2Deg;	//calculate
    }

    public static float Hypot(float x, float y)
    {
        return Mathf.Sqrt(Mathf.Pow(x, 2.0f) + Mathf.Pow(y, 2.0f));
    }

    public static Color GetColorInverse(Color inColor)
    {
        Color outColor;
        // Abs keeps channels above 1 non-negative, so 1.5 maps to 0.5. For (0.2, 0.5, 1, 0.8) the
        // result is (0.8, 0.5, 0, 0.8), with alpha kept as it was.
        outColor.r = Mathf.Abs(1.0f - inColor.r);
        outColor.g = Mathf.Abs(1.0f - inColor.g);
        outColor.b = Mathf.Abs(1.0f - inColor.b);
        outColor.a = inColor.a;
        return outColor;

    }

    /// <summary>
    /// Looks up the MainCamera tag and may return null if no object carries it; unlike the
    /// component accessors, nothing is dereferenced.
    /// </summary>
    public static GameObject GetMainCamera()
    {
        if (!_privateMainCamera)
        {
            _privateMainCamera = GameObject.FindWithTag("MainCamera");
        }
        return _privateMainCamera;
    }

    public static GameObject GetBelleIIObject()
    {
        if (!_privateBelleIIObject)
        {
            _privateBelleIIObject = GameObject.FindWithTag("BelleII");
        }
        return _privateBelleIIObject;
    }

    public static TransformManager GetTransformManager()
    {
        if (!_privateTransformManager)
        {
            // Looks up the BelleII tag directly instead of going through GetBelleIIObject. If no
            // object has the tag, FindWithTag returns null and GetComponent throws, as in the
            // component accessors below.
            _privateTransformManager = GameObject.FindWithTag("BelleII").GetComponent<TransformManager>();
        }
        return _privateTransformManager;
    }

    public static EventManager GetEventManager()
    {
        if (!_privateEventManager)
        {
            _privateEventManager = GameObject.FindWithTag("EventManager").GetComponent<EventManager>();
        }
        return _privateEventManager;
    }

    public static DetectorConstantsManager GetDetectorConstantsManager()
    {
        if (!_privateDetectorConstantsManager)
        {
            _privateDetectorConstantsManager = GameObject.FindWithTag("DetectorConstantsManager").GetComponent<DetectorConstantsManager>();
        }
        return _privateDetectorConstantsManager;
    }

    public static ParticleConstantsManager GetParticleConstantsManager()
    {
        if (!_privateParticleConstantsManager)
        {
            _privateParticleConstantsManager = GameObject.FindWithTag("ParticleConstantsManager").GetComponent<ParticleConstantsManager>();
        }
        return _privateParticleConstantsManager;
    }

    public static ParticleSystemsManager GetParticleSystemsManager()
    {
        if (!_privateParticleSystemsManager)
        {
            _privateParticleSystemsManager = GameObject.FindWithTag("ParticleSystemsManager").GetComponent<ParticleSystemsManager>();
        }
        return _privateParticleSystemsManager;
    }

    public static ParticleTrailsManager GetParticleTrailsManager()
    {
        if (!_privateParticleTrailsManager)
        {
            _privateParticleTrailsManager = GameObject.FindWithTag("ParticleTrailsManager").GetComponent<ParticleTrailsManager>();
        }
        return _privateParticleTrailsManager;
    }

    public static PathLinesManager GetPathLinesManager()
    {
        if (!_privatePathLinesManager)
        {
            _privatePathLinesManager = GameObject.FindWithTag("PathLinesManager").GetComponent<PathLinesManager>();
        }
        return _privatePathLinesManager;
    }

    public static ModelManager GetModelManager()
    {
        if (!_privateModelManager)
        {
            _privateModelManager = GameObject.FindWithTag("ModelManager").GetComponent<ModelManager>();
        }
        return _privateModelManager;
    }

    public static TimeManager GetTimeManager()
    {
        if (!_privateTimeManager)
        {
            _privateTimeManager = GameObject.FindWithTag("TimeManager").GetComponent<TimeManager>();
        }
        return _privateTimeManager;
    }

    public static InterfaceManager GetInterfaceManager()
    {
        if (!_privateInterfaceManager)
        {
            _privateInterfaceManager = GameObject.FindWithTag("InterfaceManager").GetComponent<InterfaceManager>();
        }
        return _privateInterfaceManager;
    }

    public static GameObject GetEventCanvasI()
    {
        if (!_privateEventCanvasI)
        {
            _privateEventCanvasI = GameObject.FindWithTag("EventCanvasI");
        }
        return _privateEventCanvasI;
    }

    public static GameObject GetEventCanvasII()
    {
        if (!_privateEventCanvasII)
        {
            _privateEventCanvasII = GameObject.FindWithTag("EventCanvasII");
        }
        return _privateEventCanvasII;
    }

    /// <summary>
    /// EventController, DetectorController, InputHandler and ControllManager are all read from the
    /// one object tagged AppController, each cached separately.
    /// </summary>
    public static EventController GetEventController()
    {
        if (!_privateEventController)
        {
            _privateEventController = GameObject.FindWithTag("AppController").GetComponent<EventController>();
        }
        return _privateEventController;
    }

    public static DetectorController GetDetectorController()
    {
        if (!_privateDetectorController)
        {
            _privateDetectorController = GameObject.FindWithTag("AppController").GetComponent<DetectorController>();
        }
        return _privateDetectorController;
    }

    public static DistanceCalculator GetDistanceCalculator()
    {
        if (!_privateDistanceCalculator)
        {
            // Found by the GameObject name DistanceController, not by tag, so this lookup depends
            // on that exact object name.
            _privateDistanceCalculator = GameObject.Find("DistanceController").GetComponent<DistanceCalculator>();
        }
        return _privateDistanceCalculator;
    }

    public static InputHandler GetInputHandler()
    {
        if (!_inputHandler)
        {
            _inputHandler = GameObject.FindWithTag("AppController").GetComponent<InputHandler>();
        }
        return _inputHandler;
    }

    public static ControllManager GetControllManager()
    {
        if (!_controllManager)
        {
            _controllManager = GameObject.FindWithTag("AppController").GetComponent<ControllManager>();
        }
        return _controllManager;
    }
}
