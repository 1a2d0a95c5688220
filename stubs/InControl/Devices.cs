// Stand-in for InControl's InputManager, InputDevice and InputControl: devices are attached by the host or a test and their control values set by hand.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        static InputDevice lastActive;
        internal static readonly List<PlayerActionSet> sets = new List<PlayerActionSet>();

        public static ReadOnlyCollection<InputDevice> Devices { get; } = devices.AsReadOnly();
        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        public static InputDevice ActiveDevice
        {
            get
            {
                if (lastActive != null && devices.Contains(lastActive)) return lastActive;
                return devices.Count > 0 ? devices[0] : InputDevice.Null;
            }
        }

        // Stand-in only: the host or a test plugs a device in or out.
        public static void AttachDevice(InputDevice device)
        {
            if (device == null || device == InputDevice.Null || devices.Contains(device)) return;
            devices.Add(device);
            OnDeviceAttached?.Invoke(device);
        }

        public static void DetachDevice(InputDevice device)
        {
            if (!devices.Remove(device)) return;
            if (lastActive == device) lastActive = null;
            OnDeviceDetached?.Invoke(device);
        }

        // Stand-in only: refreshes every live action set for this frame (optional; actions also refresh when read).
        public static void Update()
        {
            foreach (var set in sets.ToArray()) set.Update();
        }

        // Stand-in only: forgets devices, event handlers and action sets, for a fresh boot in tests.
        public static void Clear()
        {
            devices.Clear();
            lastActive = null;
            OnDeviceAttached = null;
            OnDeviceDetached = null;
            sets.Clear();
        }

        internal static void MarkActive(InputDevice device)
        {
            if (devices.Contains(device)) lastActive = device;
        }
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");

        static readonly InputControlType[][] axes =
        {
            new[] { InputControlType.LeftStickX, InputControlType.LeftStickLeft, InputControlType.LeftStickRight },
            new[] { InputControlType.LeftStickY, InputControlType.LeftStickDown, InputControlType.LeftStickUp },
            new[] { InputControlType.RightStickX, InputControlType.RightStickLeft, InputControlType.RightStickRight },
            new[] { InputControlType.RightStickY, InputControlType.RightStickDown, InputControlType.RightStickUp },
        };

        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name, InputDeviceStyle style = InputDeviceStyle.Unknown)
        {
            Name = name;
            DeviceStyle = style;
        }

        public string Name { get; }
        public InputDeviceStyle DeviceStyle { get; }
        // Stand-in only: the last strength passed to Vibrate (0 after StopVibration).
        public float Vibration { get; private set; }

        public InputControl LeftStickX => GetControl(InputControlType.LeftStickX);
        public InputControl LeftStickY => GetControl(InputControlType.LeftStickY);

        public InputControl GetControl(InputControlType type)
        {
            if (!controls.TryGetValue(type, out var control)) controls[type] = control = new InputControl(this, type);
            return control;
        }

        public void Vibrate(float intensity)
        {
            Vibration = intensity;
        }

        public void StopVibration()
        {
            Vibration = 0f;
        }

        // Stand-in only: sets a control's raw value (sticks: X/Y and their direction halves stay in step; up and right are positive).
        public void SetControl(InputControlType type, float value)
        {
            if (this == Null) return;
            GetControl(type).raw = value;
            foreach (var axis in axes)
            {
                if (type == axis[0])
                {
                    GetControl(axis[1]).raw = Math.Max(0f, -value);
                    GetControl(axis[2]).raw = Math.Max(0f, value);
                }
                else if (type == axis[1] || type == axis[2])
                {
                    // Setting LeftStickX to -0.7 makes LeftStickLeft 0.7 and LeftStickRight 0.
                    // Setting LeftStickRight to 0.4 afterwards then makes LeftStickX 0.4 - 0.7 =
                    // -0.3.
                    GetControl(axis[0]).raw = GetControl(axis[2]).raw - GetControl(axis[1]).raw;
                }
            }
            if (value != 0f) InputManager.MarkActive(this);
        }
    }

    public class InputControl
    {
        const float PressThreshold = 0.5f;
        readonly InputDevice device;
        internal float raw;
        float value;
        bool pressed, lastPressed;
        int frame = int.MinValue;

        internal InputControl(InputDevice device, InputControlType target)
        {
            this.device = device;
            Target = target;
        }

        public InputControlType Target { get; }

        public string Handle
        {
            get
            {
                int face = Target - InputControlType.Action1;
                if (face >= 0 && face < 4)
                {
                    switch (device.DeviceStyle)
                    {
                        case InputDeviceStyle.PlayStation3:
                        case InputDeviceStyle.PlayStation4:
                        case InputDeviceStyle.PlayStation5:
                            return new[] { "Cross", "Circle", "Square", "Triangle" }[face];
                        case InputDeviceStyle.NintendoSwitch:
                            return new[] { "B", "A", "Y", "X" }[face];
                        default:
                            return new[] { "A", "B", "X", "Y" }[face];
                    }
                }
                return BindingSource.Spaced(Target.ToString());
            }
        }

        public float Value { get { Sample(); return value; } }
        public bool IsPressed { get { Sample(); return pressed; } }
        public bool WasPressed { get { Sample(); return pressed && !lastPressed; } }
        public bool WasReleased { get { Sample(); return !pressed && lastPressed; } }

        /// <summary>
        /// InControl updates every control once per frame and applies dead zones. Here raw is
        /// copied as it is, and state moves on only on a frame when the control is read. So
        /// WasPressed compares with the last frame the control was read, not with the frame before.
        /// </summary>
        void Sample()
        {
            int now = Time.frameCount;
            if (now == frame) return;
            lastPressed = pressed;
            frame = now;
            value = raw;
            pressed = Math.Abs(raw) >= PressThreshold;
        }
    }
}
