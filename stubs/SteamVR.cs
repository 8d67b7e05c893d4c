// Stand-in for the VR controllers (SteamVR), a device: the host, or a test, sets each controller's
// buttons and touchpad for a frame and reads back the haptic pulses that the scripts send.
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Valve.VR
{
    public enum EVRButtonId
    {
        k_EButton_ApplicationMenu = 1,
        k_EButton_Grip = 2,
        k_EButton_Axis0 = 32,
        k_EButton_Axis1 = 33
    }
}

public static class SteamVR_Controller
{
    static readonly Dictionary<int, Device> Devices = new Dictionary<int, Device>();

    public static class ButtonMask
    {
        public const ulong ApplicationMenu = 1ul << (int)EVRButtonId.k_EButton_ApplicationMenu;
        public const ulong Grip = 1ul << (int)EVRButtonId.k_EButton_Grip;
        public const ulong Touchpad = 1ul << (int)EVRButtonId.k_EButton_Axis0;
        public const ulong Trigger = 1ul << (int)EVRButtonId.k_EButton_Axis1;
    }

    public static Device Input(int deviceIndex)
    {
        Device device;
        if (!Devices.TryGetValue(deviceIndex, out device))
        {
            Devices[deviceIndex] = device = new Device();
        }
        return device;
    }

    public static void Reset()
    {
        Devices.Clear();
    }

    public class Device
    {
        ulong _state;
        ulong _previous;
        int _stateFrame = -1;
        Vector2 _touchpad;

        /// <summary>
        /// The durations of the pulses sent to this device, oldest first.
        /// </summary>
        public readonly List<ushort> HapticPulses = new List<ushort>();

        /// <summary>
        /// Sets the buttons held (a mask) and the touchpad axis from the next frame on.
        /// </summary>
        public void SetState(ulong pressed, Vector2 touchpad)
        {
            if (_stateFrame != Time.frameCount + 1)
            {
                _previous = _state;
            }
            _state = pressed;
            _touchpad = touchpad;
            _stateFrame = Time.frameCount + 1;
        }

        public bool GetPress(ulong buttonMask)
        {
            return (_state & buttonMask) != 0;
        }

        public bool GetPressDown(ulong buttonMask)
        {
            return _stateFrame == Time.frameCount && (_state & ~_previous & buttonMask) != 0;
        }

        public Vector2 GetAxis(EVRButtonId buttonId)
        {
            return buttonId == EVRButtonId.k_EButton_Axis0 ? _touchpad : Vector2.zero;
        }

        public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId)
        {
            HapticPulses.Add(durationMicroSec);
        }
    }
}

/// <summary>
/// A controller is connected while this is active and enabled.
/// </summary>
public class SteamVR_TrackedObject : MonoBehaviour
{
    public int index;
}

public class SteamVR_RenderModel : MonoBehaviour
{
    public string renderModelName = string.Empty;
}

public class SteamVR_ControllerManager : MonoBehaviour
{
    public GameObject left;
    public GameObject right;
}

public class SteamVR_TrackedController : MonoBehaviour
{
    public bool triggerPressed;
}
