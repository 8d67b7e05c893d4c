/*
 * Moves the Belle II model, either along its parent's axes or relative to the main camera. Start
 * records the model's local position and scale and the camera's local scale for
 * ResetBelleIITransform, and the other methods assume it has run. Axis setters take text or a
 * number, and button moves shift the local position by a fixed step. The Relative moves work in
 * world space, along the line to the camera or sideways along the camera's right direction.
 */
using System.Globalization;
using UnityEngine;

// Responsible for the translation of Belle II
public class TransformManager : MonoBehaviour
{
    // Components
    private Transform _cameraTransform;
    private Transform _belleIITransform;

    private Vector3 _originalPosition;
    private Vector3 _originalScale;
    private Vector3 _originalCameraScale;


    /// <summary>
    /// The step used by the parameterless button moves, in units of the model's parent.
    /// </summary>
    private readonly float _buttonTranslationAmount = 1.5f;
    
    void Start ()
    {
        _cameraTransform = Utility.GetMainCamera().transform;
        _belleIITransform = Utility.GetBelleIIObject().transform;

        _originalPosition = _belleIITransform.localPosition;
        _originalScale = _belleIITransform.localScale;
        _originalCameraScale = _cameraTransform.localScale;
    }

    // Update is called once per frame
    void Update () {
	
    }

    public void SetBelleIIXTranslation(string val)
    {
        // The text is read with a dot for the decimals, whatever the culture; text that is empty or
        // not a number throws.
        _belleIITransform.localPosition = new Vector3(float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture), _belleIITransform.localPosition.y, _belleIITransform.localPosition.z);
    }

    public void SetBelleIIXTranslation(float val)
    {
        // Only X changes; Y and Z are read back from the current position.
        _belleIITransform.localPosition = new Vector3(val, _belleIITransform.localPosition.y, _belleIITransform.localPosition.z);
    }

    public void SetBelleIIYTranslation(string val)
    {
        // Parsed the same way as the X text, so empty or non-numeric text throws here too.
        _belleIITransform.localPosition = new Vector3(_belleIITransform.localPosition.x, float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture), _belleIITransform.localPosition.z);
    }
    
    public void SetBelleIIYTranslation(float val)
    {
        _belleIITransform.localPosition = new Vector3(_belleIITransform.localPosition.x, val, _belleIITransform.localPosition.z);
    }
    
    public void SetBelleIIZTranslation(string val)
    {
        _belleIITransform.localPosition = new Vector3(_belleIITransform.localPosition.x, _belleIITransform.localPosition.y, float.Parse(val, NumberStyles.Float, CultureInfo.InvariantCulture));
    }
    
    public void SetBelleIIZTranslation(float val)
    {
        _belleIITransform.localPosition = new Vector3(_belleIITransform.localPosition.x, _belleIITransform.localPosition.y, val);
    }

    public void ResetBelleIITransform()
    {
        // Restores the values Start recorded; the camera scale is included, though no method here
        // changes it.
        _belleIITransform.localPosition = _originalPosition;
        _belleIITransform.localScale = _originalScale;
        _cameraTransform.localScale = _originalCameraScale;
    }

    public void TransformBelleIIDown() { TransformBelleIIDown(_buttonTranslationAmount); }
    /// <summary>
    /// Lowers local Y by amount; the parameterless form uses 1.5.
    /// </summary>
    public void TransformBelleIIDown(float amount) // Move away from user (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x, currentTransform.y - amount, currentTransform.z);
    }

    public void TransformBelleIIUp() { TransformBelleIIUp(_buttonTranslationAmount); }
    /// <summary>
    /// Raises local Y by amount, or by 1.5 when called without one.
    /// </summary>
    public void TransformBelleIIUp(float amount) // Move toward user (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x, currentTransform.y + amount, currentTransform.z);
    }

    /// <summary>
    /// These shifts act on localPosition, so they follow world axes only when the parent has no
    /// rotation or scale.
    /// </summary>
    public void TransformBelleIIRight() // Move right from user perspective (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x + _buttonTranslationAmount, currentTransform.y, currentTransform.z);
    }

    public void TransformBelleIILeft() // Move left from user perspective (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x - _buttonTranslationAmount, currentTransform.y, currentTransform.z);
    }

    public void TransformBelleIIForward() // Move away from user (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x, currentTransform.y, currentTransform.z + _buttonTranslationAmount);
    }

    public void TransformBelleIIBack() // Move toward user (world coords)
    {
        Vector3 currentTransform = _belleIITransform.localPosition;
        _belleIITransform.localPosition = new Vector3(currentTransform.x, currentTransform.y, currentTransform.z - _buttonTranslationAmount);
    }



    public void TransformBelleIIRelative_AwayFromUser() { TransformBelleIIRelative_AwayFromUser(.1f); }
    public void TransformBelleIIRelative_AwayFromUser(float amount) // Move away from user (world coords)
    {
        // A negative step makes MoveTowards push away from the camera: a model 2 units away with
        // amount 0.1 ends up 2.1 units away.
        _belleIITransform.position = Vector3.MoveTowards(_belleIITransform.position, _cameraTransform.position, -amount);

        // When the model sits exactly at the camera, MoveTowards has no direction and the model
        // could never move away, so it is nudged by 0.01 on each axis.
        if (Mathf.Approximately((_belleIITransform.position - _cameraTransform.position).sqrMagnitude, 0f))
        {
            _belleIITransform.position = _cameraTransform.position + new Vector3(.01f, .01f, .01f);
        }

        // Logs every call; the last value is where the next step would land.
        Debug.Log("belleIITransform.position: " + _belleIITransform.position +
                  "  camTransform: " + _cameraTransform.position + " - amount: " + -amount
                  + " MoveTowards: " + Vector3.MoveTowards(_belleIITransform.position, _cameraTransform.position, -amount));
    }


    public void TransformBelleIIRelative_TowardUser() { TransformBelleIIRelative_TowardUser(.1f); }
    public void TransformBelleIIRelative_TowardUser(float amount) // Move toward user (world coords)
    {
        Vector3 target = _cameraTransform.position;
        // Keeping the model's height makes the move horizontal, and MoveTowards stops at the
        // target: a model 0.05 away with amount 0.1 ends directly above or below the camera.
        target.y = _belleIITransform.position.y; // keep height
        _belleIITransform.position = Vector3.MoveTowards(_belleIITransform.position, target,
            amount);
    }


    public void TransformBelleIIRelative_RightFromUser() { TransformBelleIIRelative_RightFromUser(.1f); }
    public void TransformBelleIIRelative_RightFromUser(float amount) // Move right from user perspective (world coords)
    {
        Vector3 cameraToBelleII = _cameraTransform.right.normalized;
        // Dropping Y leaves a shorter vector when the camera is tilted or rolled: a right vector
        // with y 0.6 keeps length 0.8, so amount 0.1 moves only 0.08.
        cameraToBelleII.y = 0; // lateral = parallel to xz-plane only

        _belleIITransform.Translate(cameraToBelleII * amount, Space.World);
    }

    public void TransformBelleIIRelative_LeftFromUser() { TransformBelleIIRelative_LeftFromUser(.1f); }
    public void TransformBelleIIRelative_LeftFromUser(float amount) // Move left from user perspective (world coords)
    {
        Vector3 cameraToBelleII = _cameraTransform.right.normalized;
        cameraToBelleII.y = 0; // lateral = parallel to xz-plane only

        // The same sideways vector, negated, moves left with the same shortening.
        _belleIITransform.Translate(cameraToBelleII * -amount, Space.World);
    }
}
