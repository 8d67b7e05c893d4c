using UnityEngine;
using System.Collections;

/// <summary>
/// DetectorController implements a controller for our belleII 
/// g4 simulation with basic movement functions:
/// - moving within a plane
/// - moving up/down
/// - rotating the object
/// - resetting the scene 
/// </summary> 
public class DetectorController : MonoBehaviour
{
    // public members
    public bool RelativeDetTranslation;
    /// <summary>
    /// Units per second of input; Move and MoveUpDown scale it by Time.deltaTime, so movement speed
    /// does not depend on frame rate.
    /// </summary>
    public float DetMovementSpeed = 2.5f;
    /// <summary>
    /// Degrees added per Rotate call, not per second; with a touch input of 1.0 the step is 1.25 *
    /// 0.5 = 0.625 degrees a frame.
    /// </summary>
    public float DetRotSpeed = 0.5f;

    // private members
    private bool _resettingScene;
    /// <summary>
    /// Starts true so that the first ToggleCrossSectionView opens the cut-away; ResetScene relies
    /// on this flag to close it again.
    /// </summary>
    private bool _covered = true;      // covered by default
    private readonly int scaleSteps = 100;      // Smoothness of the scene-reset movement steps
    /// <summary>
    /// Only _absoluteRotZ starts here; the reset coroutine turns Z back toward the object's
    /// original euler z, not toward this value.
    /// </summary>
    private readonly float initialZRotation = 45f; // initial z rotation to provide a better bird's eye view
    private float _absoluteRotY;
    private float _absoluteRotZ;
    private Vector3 _origPos;
    private Vector3 _origRot;
    private Transform _belle2Transform;
    private Quaternion _detRotation;       // current detector rotation
    private Camera _mainCamera;
    private GameObject[] _detectorEnclosure;
    private GameObject[] _crossSecViewDetComponents;
    private PathLinesManager _pathLinesManager;
    private ParticleTrailsManager _particleTrailsManager;
    private ParticleSystemsManager _particleSystemsManager;
    private DistanceCalculator _distanceCalculator;

    private void Awake()
    {
        _detectorEnclosure = GameObject.FindGameObjectsWithTag("DetectorEnclosure");
        _crossSecViewDetComponents = GameObject.FindGameObjectsWithTag("CrossSectionView");
    }

    // Use this for initialization
    private void Start()
    {
        _belle2Transform = Utility.GetBelleIIObject().transform;
        _pathLinesManager = Utility.GetPathLinesManager();
        _particleTrailsManager = Utility.GetParticleTrailsManager();
        _particleSystemsManager = Utility.GetParticleSystemsManager();
        _distanceCalculator = Utility.GetDistanceCalculator();
        _mainCamera = Camera.main;

        _origPos = _belle2Transform.position;
        _origRot = _belle2Transform.eulerAngles;
        _absoluteRotY = _origRot.y;
        _absoluteRotZ = initialZRotation;
    }

    /// Movement Function for a velocity vector based movement system
    public void Move(Vector3 input)
    {
        // The input is remapped: -z is the strafe axis and x is the forward axis, matching the
        // detX/detZ pairing in the two-float Move.
        Move(-input.z, input.x);
        MoveUpDown(input.y);
    }

    /// Standard Movement Function
    public void Move(float strafe, float translation)
    {
        // Terminate here if there is no movement command
        if (Mathf.Approximately(strafe, 0f) && Mathf.Approximately(translation, 0f))
            return;

        // Scaling happens after the zero check, so a tiny but nonzero input still moves the
        // detector by a frame-scaled amount.
        strafe *= DetMovementSpeed * Time.deltaTime;
        translation *= DetMovementSpeed * Time.deltaTime;
        
        var detX = Vector3.right;
        var detZ = Vector3.back;

        // In relative mode the axes follow the camera's horizontal heading, so pushing forward
        // moves the detector away from the viewer whatever way they face.
        if (RelativeDetTranslation)
        {
            // specify normalized vectors
            // if a vector has a y component, this would destroy any movement in front- or back direction
            // because of that y will be set to zero
            detX = _mainCamera.transform.forward;
            detZ = _mainCamera.transform.right;
            // Zeroing y before normalizing keeps a tilted camera from shrinking horizontal speed;
            // a camera looking straight down would leave a zero vector here.
            detX.y = 0;
            detZ.y = 0;
            detX.Normalize();
            detZ.Normalize();
        }

        // Both boundary pairs are checked with the scalar input, not the final direction, so in
        // relative mode the blocked world axis may not match the rotated input.
        var direction = detX * translation + detZ * strafe;
        // A blocked front or back plane clears only world x of the move; z is governed by the
        // left/right pair below.
        if (!_distanceCalculator.CheckDistance(translation, DistanceCalculator.Directions.Front) ||
            !_distanceCalculator.CheckDistance(translation, DistanceCalculator.Directions.Back))
        {
            // Can't move
            direction.x = 0;
        }

        if (!_distanceCalculator.CheckDistance(strafe, DistanceCalculator.Directions.Left) ||
            !_distanceCalculator.CheckDistance(strafe, DistanceCalculator.Directions.Right))
        {
            // Can't move
            direction.z = 0;
        }

        // Translate from detector perspective
        _belle2Transform.Translate(_belle2Transform.InverseTransformVector(direction));
    }

    /// MoveUpDown for a velocity based movement system
    public void MoveUpDown(float input)
    {
        // halved so that the up/down movement does not feel that much off
        float detY = input * DetMovementSpeed * Time.deltaTime / 2;

        // Both top and bottom must allow the step, otherwise no vertical movement happens this
        // frame.
        if (_distanceCalculator.CheckDistance(detY, DistanceCalculator.Directions.Top) &&
            _distanceCalculator.CheckDistance(detY, DistanceCalculator.Directions.Bottom))
        {
            _belle2Transform.Translate(Vector3.up * detY, Space.World);
        }
    }

    /// Quaternion-based Rotation function for an orientation-based movement system
    public void Rotate(Vector2 input, bool orientationMode = true)
    {
        // default mode: orientation-based movement

        Rotate(input.x, input.y, false, orientationMode);
    }

    /// Quaternion-based Rotation function for a velocity- (or fixed increment-)based movement system
    public void Rotate(float yRot, float zRot, bool keyboard, bool orientationMode = true)
    {
        // Default mode: fixed increments (e.g., for arrow key based control)

        var rotFactor = 1f;

        // Keyboard input skips the dead zone and keeps rotFactor 1, so each press is a fixed
        // DetRotSpeed step.
        if (!keyboard)
        {
            // for orientationMode,
            // condition: when touchpad is (almost) not touched
            // const dead zone: of 0.1 (10%) around center
            if (Vector2.SqrMagnitude(new Vector2(yRot, zRot)) > 0.1)
            {
                // Only magnitude over the dead zone matters; the step size is still fixed, because
                // only the sign of each axis is used below.
                rotFactor = 1.25f;
                // gradient increase of detector rotation speed with touch distance from center
                if (Mathf.Abs(yRot) > Mathf.Abs(zRot))
                {
                    // Ensure, that the detRot rotates only 2 dimensional
                    zRot = 0f;
                }
                else
                {
                    // Ensure, that the detRot rotates only 2 dimensional
                    yRot = 0f;
                }
            }
            else
            {
                // nothing to do
                return;
            }
        }

        if (!Mathf.Approximately(yRot, 0))
        {
            // Angles are accumulated and unbounded; the reset coroutine takes them modulo 360 so
            // it does not unwind whole turns.
            _absoluteRotY -= rotFactor * DetRotSpeed * Mathf.Sign(yRot);
        }

        if (!Mathf.Approximately(zRot, 0))
        {
            _absoluteRotZ -= rotFactor * DetRotSpeed * Mathf.Sign(zRot);
        }

        _detRotation = CalculateRotation();

        // calculate and apply the resulting rotation for Belle
        _belle2Transform.localRotation = _detRotation;
    }

    /// <summary>
    /// Applies the detector's current rotation once to the particle, line and trail roots; a second
    /// call adds the rotation again, since Rotate is additive.
    /// </summary>
    public void RotateParticles()
    {
        var rot = _detRotation.eulerAngles;

        _particleSystemsManager.transform.Rotate(rot, Space.World);

        _pathLinesManager.transform.Rotate(rot, Space.World);

        _particleTrailsManager.transform.Rotate(rot, Space.World);
    }

    public void ResetPosition()
    {
        // Started by name so the coroutine can be found by the same string; like ResetScene, it
        // starts no second reset while one is running.
        if (!_resettingScene)
        {
            StartCoroutine("MoveToOriginalPositon");
        }
    }

    private IEnumerator MoveToOriginalPositon()
    {
        _resettingScene = true;

        // The reset always takes this many frames, so a short and a long way back last the same
        // time.
        var steps = scaleSteps;

        // normalize the steps
        var stepSizeMove = (_origPos - _belle2Transform.position).magnitude / steps;
        // Example: a y angle of 400 against an original 0 gives 40 % 360 / 100 = 0.4 degrees per
        // frame, undoing the excess without spinning a full turn.
        var stepSizeRotY = (_absoluteRotY - _origRot.y) % 360f / steps;
        var stepSizeRotZ = (_absoluteRotZ - _origRot.z) % 360f / steps;

        for (var i = 0; i < steps; ++i)
        {
            _absoluteRotY -= stepSizeRotY;
            _absoluteRotZ -= stepSizeRotZ;

            // MoveTowards never overshoots, so rounding error in the step size cannot push the
            // detector past its original spot.
            _belle2Transform.position = Vector3.MoveTowards(_belle2Transform.position, _origPos, stepSizeMove);

            // Same axis product as CalculateRotation, written inline because the angles change
            // every frame of the loop.
            _belle2Transform.localRotation = Quaternion.AngleAxis(_absoluteRotY, transform.InverseTransformDirection(Vector3.up))
                                           * Quaternion.AngleAxis(_absoluteRotZ, transform.InverseTransformDirection(Vector3.forward));

            yield return null;
        }

        _resettingScene = false;

        // _detRotation is only refreshed at the end; RotateParticles reads it, so a call during
        // the reset sees the rotation from before the reset.
        _detRotation = CalculateRotation();
    }

    public void ToggleCrossSectionView()
    {
        // Each object is flipped, not set; the enclosure and cut-away parts stay in opposite
        // states only if they started that way.
        foreach (var encl in _detectorEnclosure)
        {
            encl.SetActive(!encl.activeSelf);
        }

        foreach (var comp in _crossSecViewDetComponents)
        {
            comp.SetActive(!comp.activeSelf);
        }

        _covered = !_covered;
    }

    public void ResetScene()
    {
        // Guards against starting a second reset coroutine while one is running, which would stack
        // up angle steps.
        if (!_resettingScene)
        {
            // Closes the cut-away first so the reset returns to the covered view.
            if (!_covered)
            {
                ToggleCrossSectionView();
            }
            StartCoroutine("MoveToOriginalPositon");
        }
    }

    /// <summary>
    /// The axes come from this controller's own transform, not from the detector's, so the same
    /// angles give the same result wherever the detector has been moved.
    /// </summary>
    private Quaternion CalculateRotation()
    {
        // x-axis rotation is around the world x-axis, y-axis rotation is around the 'local' y-axis, etc.
        return Quaternion.AngleAxis(_absoluteRotY, transform.InverseTransformDirection(Vector3.up))
               * Quaternion.AngleAxis(_absoluteRotZ, transform.InverseTransformDirection(Vector3.forward));
    }
}
