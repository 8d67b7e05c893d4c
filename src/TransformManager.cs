using System.Globalization;
using UnityEngine;

// Responsible for the translation of Belle II
public class TransformManager : MonoBehaviour
{
    // Components
    private Transform _cameraTransform;
    private Transform _belleIiTransform;

    /// <summary>
    /// Local position and scale are captured at Start so that ResetBelleIITransform can restore
    /// them.
    /// </summary>
    private Vector3 _originalPosition;
    private Vector3 _originalScale;
    private Vector3 _originalCameraScale;


    private readonly float _buttonTranslationAmount = 1.5f;
    
    void Start ()
    {
        _cameraTransform = Utility.GetMainCamera().transform;
        _belleIiTransform = Utility.GetBelleIIObject().transform;

        _originalPosition = _belleIiTransform.localPosition;
        _originalScale = _belleIiTransform.localScale;
        _originalCameraScale = _cameraTransform.localScale;
    }

    // Update is called once per frame
    void Update () {
	
    }

    public void SetBelleIIXTranslation(string val)
    {
        // The text is read with a dot for the decimals, whatever the culture; text that is empty or
        // not a number throws.
        _belleIiTransform.localPosition = new Vector3(float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture), _belleIiTransform.localPosition.y, _belleIiTransform.localPosition.z);
    }

    public void SetBelleIIXTranslation(float val)
    {
        _belleIiTransform.localPosition = new Vector3(val, _belleIiTransform.localPosition.y, _belleIiTransform.localPosition.z);
    }

    public void SetBelleIIYTranslation(string val)
    {
        _belleIiTransform.localPosition = new Vector3(_belleIiTransform.localPosition.x, float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture), _belleIiTransform.localPosition.z);
    }
    
    public void SetBelleIIYTranslation(float val)
    {
        _belleIiTransform.localPosition = new Vector3(_belleIiTransform.localPosition.x, val, _belleIiTransform.localPosition.z);
    }
    
    public void SetBelleIIZTranslation(string val)
    {
        _belleIiTransform.localPosition = new Vector3(_belleIiTransform.localPosition.x, _belleIiTransform.localPosition.y, float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture));
    }
    
    public void SetBelleIIZTranslation(float val)
    {
        _belleIiTransform.localPosition = new Vector3(_belleIiTransform.localPosition.x, _belleIiTransform.localPosition.y, val);
    }

    public void ResetBelleIITransform()
    {
        _belleIiTransform.localPosition = _originalPosition;
        _belleIiTransform.localScale = _originalScale;
        _cameraTransform.localScale = _originalCameraScale;
    }

    /// <summary>
    /// The button versions move the model by 1.5 units; the relative versions below default to 0.1.
    /// </summary>
    public void TransformBelleIIDown() { TransformBelleIIDown(_buttonTranslationAmount); }
    public void TransformBelleIIDown(float amount) // Move away from user (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x, currentTransform.y - amount, currentTransform.z);
    }

    public void TransformBelleIIUp() { TransformBelleIIUp(_buttonTranslationAmount); }
    public void TransformBelleIIUp(float amount) // Move toward user (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x, currentTransform.y + amount, currentTransform.z);
    }

    public void TransformBelleIIRight() // Move right from user perspective (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x + _buttonTranslationAmount, currentTransform.y, currentTransform.z);
    }

    public void TransformBelleIILeft() // Move left from user perspective (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x - _buttonTranslationAmount, currentTransform.y, currentTransform.z);
    }

    public void TransformBelleIIForward() // Move away from user (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x, currentTransform.y, currentTransform.z + _buttonTranslationAmount);
    }

    public void TransformBelleIIBack() // Move toward user (world coords)
    {
        Vector3 currentTransform = _belleIiTransform.localPosition;
        _belleIiTransform.localPosition = new Vector3(currentTransform.x, currentTransform.y, currentTransform.z - _buttonTranslationAmount);
    }



    public void TransformBelleIIRelative_AwayFromUser() { TransformBelleIIRelative_AwayFromUser(.1f); }
    public void TransformBelleIIRelative_AwayFromUser(float amount) // Move away from user (world coords)
    {
        // A negative maxDistanceDelta makes MoveTowards move away from the camera; this distance
        // includes height, unlike the toward-user move.
        _belleIiTransform.position = Vector3.MoveTowards(_belleIiTransform.position, _cameraTransform.position, -amount);

        // If the model ends up exactly on the camera, it is nudged by 0.01 per axis so that later
        // moves still have a direction.
        if (Mathf.Approximately((_belleIiTransform.position - _cameraTransform.position).sqrMagnitude, 0f))
        {
            _belleIiTransform.position = _cameraTransform.position + new Vector3(.01f, .01f, .01f);
        }

        Debug.Log("belleIITransform.position: " + _belleIiTransform.position +
                  "  camTransform: " + _cameraTransform.position + " - amount: " + -amount
                  + " MoveTowards: " + Vector3.MoveTowards(_belleIiTransform.position, _cameraTransform.position, -amount));
    }


    public void TransformBelleIIRelative_TowardUser() { TransformBelleIIRelative_TowardUser(.1f); }
    public void TransformBelleIIRelative_TowardUser(float amount) // Move toward user (world coords)
    {
        Vector3 target = _cameraTransform.position;
        // Height is held fixed so that the approach happens in the horizontal plane only;
        // MoveTowards stops at the target rather than overshooting it.
        target.y = _belleIiTransform.position.y; // keep height
        _belleIiTransform.position = Vector3.MoveTowards(_belleIiTransform.position, target,
            amount);
    }


    public void TransformBelleIIRelative_RightFromUser() { TransformBelleIIRelative_RightFromUser(.1f); }
    public void TransformBelleIIRelative_RightFromUser(float amount) // Move right from user perspective (world coords)
    {
        Vector3 cameraToBelleII = _cameraTransform.right.normalized;
        // Because y is zeroed after normalizing, a tilted camera gives a shorter step: with the
        // right vector tilted 30°, the step is cos 30 ≈ 0.87 × amount.
        cameraToBelleII.y = 0; // lateral = parallel to xz-plane only

        _belleIiTransform.Translate(cameraToBelleII * amount, Space.World);
    }

    public void TransformBelleIIRelative_LeftFromUser() { TransformBelleIIRelative_LeftFromUser(.1f); }
    public void TransformBelleIIRelative_LeftFromUser(float amount) // Move left from user perspective (world coords)
    {
        Vector3 cameraToBelleII = _cameraTransform.right.normalized;
        cameraToBelleII.y = 0; // lateral = parallel to xz-plane only

        _belleIiTransform.Translate(cameraToBelleII * -amount, Space.World);
    }
}
