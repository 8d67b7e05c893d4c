/*
 * Logs gamepad input to the Unity console every frame, for checking input mappings. Buttons are
 * logged only on the frame they go down, and axes whenever their value is nonzero, each under a
 * fixed label. Every button and axis name used here must be defined in the project's input
 * settings, since Unity's Input calls reject unknown names.
 */
using UnityEngine;

public class XboxControllerInterface : MonoBehaviour {


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Runs once per frame, so a held stick or trigger produces one log line per frame.
        WriteInputToConsole();
	}

    private void WriteInputToConsole()
    {
        // GetButtonDown is true only on the frame the press starts, so the value printed inside
        // each button branch is always True.
        if (Input.GetButtonDown("XboxA"))
        {
            Debug.Log("input xbox_A: " + Input.GetButtonDown("XboxA"));
        }
        if (Input.GetButtonDown("XboxB"))
        {
            Debug.Log("input xbox_B: " + Input.GetButtonDown("XboxB"));
        }
        if (Input.GetButtonDown("XboxX"))
        {
            Debug.Log("input xbox_X: " + Input.GetButtonDown("XboxX"));
        }
        if (Input.GetButtonDown("XboxY"))
        {
            Debug.Log("input xbox_Y: " + Input.GetButtonDown("XboxY"));
        }
        // Each axis is read twice, once for the test and once for the message. Both reads fall in
        // the same frame and return the same value.
        if (Input.GetAxis("XboxLeftJoystickX") != 0)
        {
            Debug.Log("input xbox_leftjoystick_X: " + Input.GetAxis("XboxLeftJoystickX"));
        }
        if (Input.GetAxis("XboxLeftJoystickY") != 0)
        {
            Debug.Log("input xbox_leftjoystick_Y: " + Input.GetAxis("XboxLeftJoystickY"));

        }
        if (Input.GetButtonDown("XboxLeftJoystickClick"))
        {
            Debug.Log("input xbox_leftjoystick_click: " + Input.GetButtonDown("XboxLeftJoystickClick"));
        }

        if (Input.GetAxis("XboxRightJoystickX") != 0)
        {
            Debug.Log("input xbox_rightjoystick_X: " + Input.GetAxis("XboxRightJoystickX"));
        }
        if (Input.GetAxis("XboxRightJoystickY") != 0)
        {
            Debug.Log("input xbox_rightjoystick_Y: " + Input.GetAxis("XboxRightJoystickY"));

        }
        if (Input.GetButtonDown("XboxRightJoystickClick"))
        {
            Debug.Log("input xbox_rightjoystick_click: " + Input.GetButtonDown("XboxRightJoystickClick"));
        }

        if (Input.GetAxis("XboxDPadX") != 0)
        {
            Debug.Log("input xbox_dpad_X: " + Input.GetAxis("XboxDPadX"));
        }
        if (Input.GetAxis("XboxDPadY") != 0)
        {
            Debug.Log("input xbox_dpad_Y: " + Input.GetAxis("XboxDPadY"));

        }

        // The bumper is read as an axis rather than a button, so its raw value is logged every
        // frame it is nonzero instead of once per press.
        if (Input.GetAxis("XboxLeftBumper") != 0)
        {
            Debug.Log("input xbox_leftbumper axis value: " + Input.GetAxis("XboxLeftBumper"));
        }

        if (Input.GetAxis("XboxLeftTrigger") != 0)
        {
            Debug.Log("input xbox_lefttrigger: " + Input.GetAxis("XboxLeftTrigger"));
        }
        if (Input.GetAxis("XboxRightTrigger") != 0)
        {
            Debug.Log("input xbox_righttrigger: " + Input.GetAxis("XboxRightTrigger"));
        }

        if (Input.GetButtonDown("XboxSelect"))
        {
            Debug.Log("input xbox_select: " + Input.GetButtonDown("XboxSelect"));
        }
        if (Input.GetButtonDown("XboxStart"))
        {
            Debug.Log("input xbox_start: " + Input.GetButtonDown("XboxStart"));
        }

    }
}
