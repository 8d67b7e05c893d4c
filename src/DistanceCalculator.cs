using UnityEngine;

/// <summary>
/// Put this script onto an empty GameObject, and assign the 6 restricting hangar Objects to it.
/// The script will check the Players movements and restricts him, so that he cannot move through the Detector or outside of the defined hangar
/// </summary>
public class DistanceCalculator : MonoBehaviour
{
    /// <summary>
    /// The enum values index both PlaneObjects and _planeNormals, so their order must match the
    /// hangar objects assigned in the inspector.
    /// </summary>
    public enum Directions
    {
        Left,
        Front,
        Top,
        Right,
        Bottom,
        Back
    }

    [Tooltip("Minimal distance")]
    public float MinDistance = 0.5f;

    [Tooltip("Insert restricting hangar GameObjects")]
    public GameObject[] PlaneObjects = new GameObject[Size];
    /// <summary>
    /// Fixes the length of the inspector array and the plane arrays; Start reads all six
    /// PlaneObjects.
    /// </summary>
    private const int Size = 6;
    private readonly Plane[] _planes = new Plane[Size];
    private readonly Vector3[] _planeNormals = new Vector3[Size];
    private Transform _belleIITransform;
    private ControllManager _controllManager;

    // Use this for initialization
    private void Start()
    {
        _belleIITransform = Utility.GetBelleIIObject().transform;
        _controllManager = Utility.GetControllManager();

        // Define Normals
        _planeNormals[(int)Directions.Left] = new Vector3(0, 0, -1);
        // Opposite walls share a normal (Left/Right on z, Front/Back on x, Top/Bottom on y), so a
        // positive translation moves toward one wall and away from the other.
        _planeNormals[(int)Directions.Front] = new Vector3(1, 0, 0);
        _planeNormals[(int)Directions.Top] = new Vector3(0, 1, 0);
        _planeNormals[(int)Directions.Right] = new Vector3(0, 0, -1);
        _planeNormals[(int)Directions.Bottom] = new Vector3(0, 1, 0);
        _planeNormals[(int)Directions.Back] = new Vector3(1, 0, 0);

        // Initialize Planes
        for (var i = 0; i < Size; i++)
        {
            // Plane positions are taken once at Start; moving the hangar objects later has no
            // effect.
            _planes[i].SetNormalAndPosition(_planeNormals[i], PlaneObjects[i].transform.position);
        }
    }

    // Returns true if the player stays within restricted area
    public bool CheckDistance(float translation, Directions dir)
    {
        var allowed = true;

        // Get position to check
        var checkDetPos = _belleIITransform.position + translation * _planeNormals[(int)dir];

        // The absolute value is used, so being too near a plane from either side blocks the move.
        var dist = _planes[(int)dir].GetDistanceToPoint(checkDetPos);

        // Check for minimal distance
        if (Mathf.Abs(dist) < MinDistance)
        {
            allowed = false;

            //Trigger controller vibration upon collision
            _controllManager.TriggerHapticPulse(500);
        }

        return allowed;
    }
}
