/*
 * Maps keyboard keys and VR controller buttons each frame onto calls to the detector controller
 * (move, rotate, view toggles, reset) and the event controller (event stepping, time, slow
 * motion). Start fetches the three collaborators through Utility and pushes DebugMode and
 * SingleControllerMode into them. Update then handles the keyboard every frame, and controller
 * input only while at least one controller is active. Controller input runs in single mode, or in
 * dual mode when exactly two controllers are active. The first dual-mode frame latches the input
 * handler's ViveMode, which then fixes the button layout for the rest of the run.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class ControllManager : MonoBehaviour {
	public bool DebugMode;
	public bool CrossSectionView = true; // set default view
	/// <summary>
	/// Scales every ChangeTime call: held +/- keys shift time by ±1.25 per frame, and controller
	/// values are multiplied by it, so a touchpad value of 0.4 gives 0.5.
	/// </summary>
	public float FastForwardSpeed = 1.25f; // arbitrary unit, controller only
	public bool SingleControllerMode;
	private bool _timeChanged; // hack2: timer issue on while continuous moving
	private bool _viveMode; // selected controller
	/// <summary>
	/// Guards the one-time latch in ControllerInputDualMode, so later changes to
	/// InputHandler.ViveMode are never picked up.
	/// </summary>
	private bool _viveModeSet;

	private DetectorController _detectorController;
	private EventController _eventController;
	private InputHandler _inputHandler;


	/// <summary>
	/// DebugMode and SingleControllerMode are copied to the event controller and input handler
	/// only here, so changing them later has no effect on them.
	/// </summary>
	void Start() {
		_detectorController = Utility.GetDetectorController ();
		_eventController = Utility.GetEventController ();
		_eventController.DebugMode = DebugMode;
		_inputHandler = Utility.GetInputHandler ();
		_inputHandler.DebugMode = DebugMode;
		_inputHandler.SingleControllerMode = SingleControllerMode;
		// cross-section view = yz plane
		if (CrossSectionView) {
			// ToggleCrossSectionView flips the current view rather than setting it, so one call
			// here switches the detector away from whatever view it starts in.
			_detectorController.ToggleCrossSectionView ();
		}
	}


	void Update() {
		// quit application by pressing escape on event display
		if (Input.GetKey (KeyCode.Escape)) {
			Application.Quit();
		}

		// 2-key-handler 
		KeyboardInput ();

		// With no active controller, the controller paths are skipped and only the keyboard drives
		// the scene.
		if (_inputHandler.NumberOfActiveControllers () != 0) {
			ControllerInput ();
		}
	}


	/// <summary>
	/// GetKey is true on every frame a key is held, so moves and rotations repeat each frame.
	/// Opposing keys held together both run in the same frame.
	/// </summary>
	void KeyboardInput() {
		if (Input.GetKey(KeyCode.W)) {
			_detectorController.Move(0, 1);
		}
		if (Input.GetKey(KeyCode.S)) {
			_detectorController.Move(0, -1);
		}
		if (Input.GetKey(KeyCode.A)) {
			_detectorController.Move(-1, 0);
		}
		if (Input.GetKey(KeyCode.D)) {
			_detectorController.Move(1, 0);
		}
		if (Input.GetKey(KeyCode.R)) {
			_detectorController.Rotate(0f, 1f, true, true);
		}
		if (Input.GetKey(KeyCode.F)) {
			_detectorController.Rotate(0f, -1f, true, true);
		}
		if (Input.GetKey(KeyCode.Q)) {
			_detectorController.Rotate(-1, 0, true, true);
		}
		if (Input.GetKey(KeyCode.E)) {
			_detectorController.Rotate(1, 0, true, true);
		}
		if (Input.GetKey(KeyCode.Z)) {
			_detectorController.MoveUpDown(-1);
		}
		if (Input.GetKey(KeyCode.X)) {
			_detectorController.MoveUpDown(1);
		}

		KeyboardOptions ();
	}


	/// <summary>
	/// GetKeyDown fires once per press, so each toggle flips once however long the key is held.
	/// Only the +/- time keys use GetKey and keep changing time on each held frame.
	/// </summary>
	void KeyboardOptions() {
		//***** display *****
		if (Input.GetKeyDown (KeyCode.C)) {
			_detectorController.ToggleCrossSectionView ();
		}
		if (Input.GetKeyDown (KeyCode.N)) {
			_eventController.NextEvent ();
		}
		if (Input.GetKeyDown (KeyCode.P)) {
			_eventController.PreviousEvent ();
		}
		if (Input.GetKeyDown (KeyCode.B)) {
			_eventController.LoadBEvent ();
		}
		// time
		if (Input.GetKeyDown (KeyCode.T)) {
			_eventController.ToggleTime ();
		}
		// slow motion
		if (Input.GetKeyDown(KeyCode.G)){
			_eventController.ToggleSlowMotion();
		}
		if (Input.GetKeyDown (KeyCode.V)) {
			_detectorController.ResetPosition ();
		}
		if (Input.GetKey (KeyCode.KeypadPlus) || Input.GetKey (KeyCode.Equals)) {
			_eventController.ChangeTime (FastForwardSpeed);
		}
		if (Input.GetKey (KeyCode.KeypadMinus) || Input.GetKey (KeyCode.Minus)) {
			_eventController.ChangeTime (-FastForwardSpeed);
		}
	}


	void ControllerInput() {	
		if (SingleControllerMode) {
			ControllerInputSingleMode();
			return;
		}
		// In dual mode a lone controller does nothing, and the message is logged on every frame
		// until a second one connects.
		if (_inputHandler.NumberOfActiveControllers () != 2) {
			UnityEngine.Debug.Log ("Only one controller connected...");
			return; // ignore single controller mode
		} 
		ControllerInputDualMode ();
	}


	void ControllerInputSingleMode() {
		InputHandler.ControllerMode controllerMode = InputHandler.ControllerMode.Arb;

		// rotation via track pad
		if (_inputHandler.GetPress (InputHandler.ButtonMask.Touchpad, controllerMode)) {
			// translation via grip button
			if (_inputHandler.GetPress (InputHandler.ButtonMask.Grip, controllerMode)) {
				_detectorController.Move (_inputHandler.TranslationDirection (controllerMode));	
			} else {
				_detectorController.Rotate (_inputHandler.GetTouchInput (controllerMode), true);
			}
			return; // rotation-thumbpad mode only
		}
		// Option buttons are read only on frames where the touchpad is not held.
		ControllerOptionsSingleMode ();
	}


	void ControllerInputDualMode() {		
		// Dual mode rotates from the Arb touch input on every frame, with no button needed.
		// Translation is added only while grip is held.
		_detectorController.Rotate (_inputHandler.GetTouchInput (InputHandler.ControllerMode.Arb), true);
		// mb for implementation of zoom on the GPU
		if (_inputHandler.GetPress (InputHandler.ButtonMask.Grip, InputHandler.ControllerMode.Arb)) {
			_detectorController.Move (_inputHandler.TranslationDirection (InputHandler.ControllerMode.Arb));
		}
		// Runs once, on the first dual-mode frame, which is also when the time canvas is
		// repositioned for the chosen layout.
		if (!_viveModeSet) {
			_viveMode = _inputHandler.ViveMode;
			_eventController.RepositionTimeCanvas();
			_viveModeSet = true;
		}
		ControllerOptionsDualMode ();
	}


	void ControllerOptionsSingleMode() {
		InputHandler.ControllerMode controllerMode = InputHandler.ControllerMode.Arb;
		if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Trigger, controllerMode)) {
			_detectorController.ToggleCrossSectionView ();
		}
		if (_inputHandler.GetTouchClickTopSector (controllerMode)) { // vive
			_eventController.NextEvent ();
		}
		if (_inputHandler.GetTouchClickBottomSector (controllerMode)) { // vive
			_eventController.PreviousEvent ();
		}
		if (_inputHandler.GetTouchClickLeftSector (controllerMode)) { // vive
			_eventController.ToggleTime ();
		}
		if (_inputHandler.GetTouchClickRightSector (controllerMode)) { // vive
			_eventController.ToggleSlowMotion();
		}
		// change time when dragging
		// NOTE: the "release" button is not working on the wmr and the steam controller
		if (_inputHandler.GetPress(InputHandler.ButtonMask.Grip, controllerMode)) {
			_eventController.ChangeTime (_inputHandler.GetTouchPadRevolve (controllerMode) * FastForwardSpeed);
		}		
	}


	void ControllerOptionsDualMode() {
		// Vive layout: the Arb trigger and touchpad handle reset and view, and the Right touchpad
		// sectors handle events and time. Otherwise, trigger and menu buttons on the Arb and Right
		// controllers take those roles. The Right touch x value scaled by FastForwardSpeed is
		// applied to time on every frame, even with no button pressed.
		if (_viveMode) {
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Trigger, InputHandler.ControllerMode.Arb)) {
				_detectorController.ResetPosition ();
			}
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Touchpad, InputHandler.ControllerMode.Arb)) {
				_detectorController.ToggleCrossSectionView ();
			}
			if (_inputHandler.GetTouchClickTopSector (InputHandler.ControllerMode.Right)) { // vive
				_eventController.NextEvent ();
			}
			if (_inputHandler.GetTouchClickBottomSector (InputHandler.ControllerMode.Right)) { // vive
				_eventController.PreviousEvent ();
			}
			if (_inputHandler.GetTouchClickLeftSector (InputHandler.ControllerMode.Right)) { // vive
				_eventController.ToggleTime ();
			}
			if (_inputHandler.GetTouchClickRightSector (InputHandler.ControllerMode.Right)) { // vive
				_eventController.ToggleSlowMotion();
			}
			// change time when dragging
			if (_inputHandler.GetPress(InputHandler.ButtonMask.Touchpad, InputHandler.ControllerMode.Right)) {
				_eventController.ChangeTime (_inputHandler.GetTouchPadRevolve (InputHandler.ControllerMode.Right) * FastForwardSpeed);
			}
		} else {
			// Reset is gated by GripButtonTimer with a 2f argument, not by a plain press.
			if (_inputHandler.GripButtonTimer (InputHandler.ControllerMode.Arb, 2f)) {
				_detectorController.ResetPosition ();
			}
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Trigger, InputHandler.ControllerMode.Arb)) {
				_eventController.NextEvent ();
			}
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Menu, InputHandler.ControllerMode.Arb)) {
				_eventController.PreviousEvent ();
			}
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Trigger, InputHandler.ControllerMode.Right)) {
				_eventController.ToggleTime ();
			}
			if (_inputHandler.GetPressDown (InputHandler.ButtonMask.Menu, InputHandler.ControllerMode.Right)) {
				_eventController.ToggleSlowMotion();
			}
			// change time when dragging
			_eventController.ChangeTime (_inputHandler.GetTouchInput (InputHandler.ControllerMode.Right).x * FastForwardSpeed);
		}
	}


	// haptic feedback
	public void TriggerHapticPulse(ushort duration) {
		// Pulses the Arb controller when one or two controllers are active. Any other count sends
		// no pulse.
		if (_inputHandler.NumberOfActiveControllers () == 1) {
			_inputHandler.TriggerHapticPulse(duration, InputHandler.ControllerMode.Arb);
		} else if (_inputHandler.NumberOfActiveControllers () == 2) {
			_inputHandler.TriggerHapticPulse(duration, InputHandler.ControllerMode.Arb);
		}
	}


	public void ResetScene(){
		// Resets the event state first, then the detector scene.
		_eventController.ResetEvent ();
		_detectorController.ResetScene ();
	}
}
