/*
 * Turns SteamVR controller state into the simple queries the rest of the app uses: button presses,
 * touchpad zones, touchpad circling, grip holds and hand motion. Start finds the two controller
 * objects under the object tagged CameraRig. Each Update either picks a fixed device (DebugMode)
 * or runs CheckControllers, which counts active controllers, binds a device handle to each active
 * side and shows a warning text. LateUpdate stores hand positions, and TranslationDirection
 * compares against them on the next frame. Every query is indexed by ControllerMode and reads
 * _devices, so it needs a device bound to that slot by an earlier Update.
 */
using UnityEngine;
using Valve.VR;

public class InputHandler : MonoBehaviour
{
	/// <summary>
	/// Must carry a TextMesh, because CheckControllers writes the warning text through
	/// GetComponent&lt;TextMesh&gt;().
	/// </summary>
	public GameObject WarningMessage;
	/// <summary>
	/// Set to 0, 1 or 2 by CheckControllers, or forced to 1 in DebugMode; LateUpdate takes a
	/// snapshot only when it is nonzero.
	/// </summary>
	private int _numberOfActiveControllers = 0;
	/// <summary>
	/// Latches after the first CheckControllerID call, so ViveMode is decided once and kept even if
	/// the controllers change later.
	/// </summary>
	private bool _idAlreadySet = false;

	/// <summary>
	/// Multiplies the per-frame hand movement in TranslationDirection: a 0.01 step between frames
	/// becomes 5 units.
	/// </summary>
	public float ControllerAcceleration = 500.0f;

	private bool[] _found = new bool[2];
	/// <summary>
	/// Seconds the grip has been held on each side, used by GripButtonTimer.
	/// </summary>
	private float[] gripTimer = new float[2];

	/// <summary>
	/// The last touchpad point read by GetTouchPadRevolve on each side; it is compared with the new
	/// point on the next call.
	/// </summary>
	private Vector2[] _touchpadInputOld = new Vector2[2];
	private Vector3[] _controllerPos = new Vector3[3];
	private Vector3[] _controllerPosOld = new Vector3[3];

	private SteamVR_TrackedObject[] _trackedObjects = new SteamVR_TrackedObject[2];
	private SteamVR_RenderModel[] _trackedObjectIDs = new SteamVR_RenderModel[2];
	/// <summary>
	/// Slot 0 is left and slot 1 is right. CheckControllers refreshes only the slots of the
	/// controllers it finds, so an inactive side keeps whatever handle it held before, or null.
	/// </summary>
	private SteamVR_Controller.Device[] _devices = new SteamVR_Controller.Device[2];

	public static class ButtonMask
	{
		public const ulong Touchpad = SteamVR_Controller.ButtonMask.Touchpad;
		public const ulong Grip = SteamVR_Controller.ButtonMask.Grip;
		public const ulong Trigger = SteamVR_Controller.ButtonMask.Trigger;
		public const ulong Menu = SteamVR_Controller.ButtonMask.ApplicationMenu;
	}

	/// <summary>
	/// Arb gets 0 implicitly and Left is set to 0 explicitly, so both select slot 0; Right follows
	/// Left and is 1.
	/// </summary>
	public enum ControllerMode
	{
		Arb,
		Left = 0,
		Right
	}

	public int NumberOfActiveControllers()
	{
		return _numberOfActiveControllers;
	}

	public bool DebugMode { get; set; }

	public bool ViveMode { get; set; }

	public bool SingleControllerMode { get; set; }

	void Start()
	{
		// Needs a scene object tagged CameraRig that has a SteamVR_ControllerManager with its left
		// and right objects assigned.
		SteamVR_ControllerManager cameraRig = GameObject.FindWithTag("CameraRig").GetComponent<SteamVR_ControllerManager>();
		var left = cameraRig.left;
		var right = cameraRig.right;

		_trackedObjects[(int)ControllerMode.Left] = left.GetComponent<SteamVR_TrackedObject>();
		_trackedObjects[(int)ControllerMode.Right] = right.GetComponent<SteamVR_TrackedObject>();
		// The render model sits on a child object, hence GetComponentInChildren; CheckControllerID
		// later reads its model name.
		_trackedObjectIDs[(int)ControllerMode.Left] = left.GetComponentInChildren<SteamVR_RenderModel>();
		_trackedObjectIDs[(int)ControllerMode.Right] = right.GetComponentInChildren<SteamVR_RenderModel>();
	}

	// Update is called once per frame
	void Update()
	{
		if (DebugMode)
		{
			// Debug mode skips detection entirely: device index 0 is bound to the left slot and
			// one controller is reported.
			_devices[(int)ControllerMode.Left] = SteamVR_Controller.Input(0);
			_numberOfActiveControllers = 1;
		}
		else
		{
			CheckControllers(_trackedObjects[(int)ControllerMode.Left], _trackedObjects[(int)ControllerMode.Right]);
		}
	}

	void LateUpdate()
	{
		// Runs after every Update of the frame, so calls to TranslationDirection during the next
		// frame measure against this frame's end position.
		if (NumberOfActiveControllers() != 0)
		{
			_controllerPosOld[(int)ControllerMode.Left] = _trackedObjects[(int)ControllerMode.Left].transform.position;
			_controllerPosOld[(int)ControllerMode.Right] = _trackedObjects[(int)ControllerMode.Right].transform.position;
		}
	}

	// Check wether there is 0, 1 or 2 active controllers. Store the corresponding SteamVR_Controller.Input in the _device array.
	public void CheckControllers(SteamVR_TrackedObject left, SteamVR_TrackedObject right)
	{
		// The warning is hidden and both found flags are cleared every frame, so each branch below
		// starts from a clean state.
		WarningMessage.SetActive(false);
		_found[(int)ControllerMode.Left] = false;
		_found[(int)ControllerMode.Right] = false;

		if (!left.isActiveAndEnabled && !right.isActiveAndEnabled)
		{
			WarningMessage.SetActive(true);
			WarningMessage.GetComponent<TextMesh>().text = "No controllers connected!";
			_numberOfActiveControllers = 0;
		}
		else if (left.isActiveAndEnabled && !right.isActiveAndEnabled)
		{
			// The device handle comes from the tracked object's index, which SteamVR assigns when
			// the controller is tracked.
			_devices[(int)ControllerMode.Left] = SteamVR_Controller.Input((int)_trackedObjects[(int)ControllerMode.Left].index);
			_found[(int)ControllerMode.Left] = true;

			_numberOfActiveControllers = 1;

			CheckControllerID(_trackedObjectIDs[(int)ControllerMode.Left]);

			// With SingleControllerMode on, one controller counts as a normal setup and no warning
			// is shown.
			if (!SingleControllerMode)
			{
				WarningMessage.SetActive(true);
				WarningMessage.GetComponent<TextMesh>().text = "Only one controller connected!";
			}
		}
		else if (!left.isActiveAndEnabled && right.isActiveAndEnabled)
		{
			_devices[(int)ControllerMode.Right] = SteamVR_Controller.Input((int)_trackedObjects[(int)ControllerMode.Right].index);
			_found[(int)ControllerMode.Right] = true;

			_numberOfActiveControllers = 1;

			CheckControllerID(_trackedObjectIDs[(int)ControllerMode.Right]);

			if (!SingleControllerMode)
			{
				WarningMessage.SetActive(true);
				WarningMessage.GetComponent<TextMesh>().text = "Only one controller connected!";
			}
		}
		else if (left.isActiveAndEnabled && right.isActiveAndEnabled)
		{
			_devices[(int)ControllerMode.Left] = SteamVR_Controller.Input((int)_trackedObjects[(int)ControllerMode.Left].index);
			_devices[(int)ControllerMode.Right] = SteamVR_Controller.Input((int)_trackedObjects[(int)ControllerMode.Right].index);

			// With both controllers present only the left render model decides ViveMode.
			CheckControllerID(_trackedObjectIDs[(int)ControllerMode.Left]);

			_found[(int)ControllerMode.Left] = true;
			_found[(int)ControllerMode.Right] = true;

			_numberOfActiveControllers = 2;
		}
	}

	void CheckControllerID(SteamVR_RenderModel model)
	{
		if (_idAlreadySet)
		{
			return;
		}
		// Contains is case-sensitive, so only a model name with lowercase "oculus" turns ViveMode
		// off; every other name turns it on.
		if (model.renderModelName.Contains("oculus"))
		{
			ViveMode = false;
		}
		else
		{
			ViveMode = true;
		}
		_idAlreadySet = true;
	}

	// Calculate the translation by which the camera rig should be moved.
	// The output value has to be multiplied with Time.Deltatime by the receiving funktion.
	public Vector3 TranslationDirection(ControllerMode mode)
	{
		var index = (int)mode;

		// The current position is written back into _controllerPos, but the reference stays the
		// LateUpdate snapshot, so several calls in one frame give the same result.
		_controllerPos[index] = _trackedObjects[index].transform.position;

		Vector3 direction = _controllerPos[index] - _controllerPosOld[index];

		return direction * ControllerAcceleration;
	}

	public bool GetPress(ulong id, ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPress(id);
	}

	public bool GetPressDown(ulong id, ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(id);
	}

	// Help method to rotate the camera rig aroun its horizontal axis when circling the right/left controller around the touchpad.
	public float GetTouchPadRevolve(ControllerMode mode)
	{
		var index = (int)mode;
		Vector2 touchpadInput = _devices[index].GetAxis(EVRButtonId.k_EButton_Axis0);
		Vector2 touchpadInputOld = _touchpadInputOld[index];

		// z is the 2D cross product of old and new points, nonzero when the finger moved around
		// the centre. With old (1,0) and new (0,1), z = 1 and SignedAngle(new, old) = -90, so
		// velocity is -1.5 and a pulse fires; a step of 10° or less returns 0.
		var z = touchpadInputOld.x * touchpadInput.y - touchpadInputOld.y * touchpadInput.x;  // cross product of new and old touchpad input z-value
		var angle = Vector2.SignedAngle(touchpadInput, touchpadInputOld);
		var velocity = 0.0f;
		if (!Mathf.Approximately(z, 0f) && Mathf.Abs(angle) > 10)
		{
			_devices[index].TriggerHapticPulse(150, EVRButtonId.k_EButton_Axis0);
			velocity = 1.5f * Mathf.Sign(angle);
		}

		// Saved on every call, even when no turn is reported, so the next call measures only the
		// movement since this one; calling it every frame keeps the steps small and even.
		_touchpadInputOld[index] = touchpadInput;

		return velocity;
	}

	public bool GetTouchClickTop(ControllerMode mode)
	{
		var index = (int)mode;
		// A click counts for a side when the touch point lies within 90° of that direction, which
		// is the half of the pad facing it; a point like (0.5, 0.5) counts for both top and right.
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.up) < 90;
	}

	public bool GetTouchClickBottom(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.down) < 90;
	}

	public bool GetTouchClickLeft(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.left) < 90;
	}

	public bool GetTouchClickRight(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.right) < 90;
	}

	public bool GetTouchClickTopSector(ControllerMode mode)
	{
		var index = (int)mode;
		// The Sector variants use 45°, which gives a quarter of the pad. At (0.5, 0.5) the angle
		// to up is exactly 45, so it falls in no sector.
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.up) < 45;
	}

	public bool GetTouchClickBottomSector(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.down) < 45;
	}

	public bool GetTouchClickLeftSector(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.left) < 45;
	}

	public bool GetTouchClickRightSector(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && Vector2.Angle(_devices[index].GetAxis(EVRButtonId.k_EButton_Axis0), Vector2.right) < 45;
	}

	public Vector2 GetTouchInput(ControllerMode mode)
	{
		var index = (int)mode;
		return _devices[index].GetAxis(EVRButtonId.k_EButton_Axis0);
	}

	public void TriggerHapticPulse(ushort duration, ControllerMode mode)
	{
		var index = (int)mode;
		// The pulse is sent on the touchpad axis, as in GetTouchPadRevolve.
		_devices[index].TriggerHapticPulse(duration, EVRButtonId.k_EButton_Axis0);
	}

	/// <summary>
	/// Returns true once each time the grip has been held for the given number of seconds, then
	/// starts counting again. With time 2 and frames of 0.5 s it fires on the fourth held frame and
	/// again on the eighth. Releasing the grip clears the count.
	/// </summary>
	public bool GripButtonTimer(ControllerMode mode, float time)
	{
		var value = false;
		var index = (int)mode;

		if (_devices[index].GetPress(SteamVR_Controller.ButtonMask.Grip))
		{
			gripTimer[index] += Time.deltaTime;

			if (gripTimer[index] < time)
			{
				value = false;
			}
			else
			{
				gripTimer[index] = 0.0f;
				value = true;
			}
		}
		else
		{
			// A release at any point discards the partial hold, so short presses never add up.
			gripTimer[index] = 0.0f;
		}
		return value;
	}
}
