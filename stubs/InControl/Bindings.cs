// Stand-in for InControl's binding sources, Key/control enums and listen options: key and device-control bindings compared by value.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        None, Shift, Alt, Command, Control,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        Space, Return, Escape, Backspace, Tab, Delete, Insert, Home, End, PageUp, PageDown, CapsLock,
        Minus, Equals, LeftBracket, RightBracket, Semicolon, Quote, Comma, Period, Slash, Backslash, Backquote,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9, PadEnter
    }

    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Back, Start, Options, Share, Menu, View, Command,
        LeftStickX, LeftStickY, RightStickX, RightStickY
    }

    public enum InputDeviceStyle { Unknown, Generic, Xbox360, XboxOne, XboxSeriesX, PlayStation3, PlayStation4, PlayStation5, NintendoSwitch, Steam }

    public enum InputDeviceClass { Unknown, Keyboard, Mouse, Controller }

    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource }

    public enum BindingSourceRejectionType { None, DuplicateBindingOnAction, DuplicateBindingOnActionSet }

    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeModifiersAsFirstClassKeys;
        public bool AllowDuplicateBindingsPerSet;
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }

    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        public abstract InputDeviceClass DeviceClass { get; }
        internal abstract float GetValue(InputDevice device);
        internal abstract string Token { get; }

        /// <summary>
        /// Token strings such as "K:Space" or "D:Action1" exist only in this stub, since InControl
        /// saves and loads bindings through binary readers and writers. A token with another
        /// prefix, or a name the enum lacks, gives null. Enum.TryParse also takes numeric text, so
        /// "K:5" gives Key.A.
        /// </summary>
        internal static BindingSource Parse(string token)
        {
            if (token.StartsWith("K:") && Enum.TryParse(token.Substring(2), out Key key)) return new KeyBindingSource(key);
            if (token.StartsWith("D:") && Enum.TryParse(token.Substring(2), out InputControlType control)) return new DeviceBindingSource(control);
            return null;
        }

        // "LeftStickLeft" -> "Left Stick Left", "DPadUp" -> "DPad Up", "F5" -> "F5".
        internal static string Spaced(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1])) sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }
    }

    public class KeyBindingSource : BindingSource
    {
        static readonly Dictionary<Key, KeyCode[]> codes = new Dictionary<Key, KeyCode[]>();

        public Key Control { get; }

        /// <summary>
        /// A binding here is one key, whereas InControl's key binding holds a combination of keys
        /// that must all be held together.
        /// </summary>
        public KeyBindingSource(Key key)
        {
            Control = key;
        }

        public override string Name
        {
            get
            {
                string s = Control.ToString();
                if (s.Length == 4 && s.StartsWith("Key")) return s.Substring(3);
                if (s.Length == 4 && s.StartsWith("Pad")) return "Num " + s.Substring(3);
                return Spaced(s);
            }
        }

        public override string DeviceName => "Keyboard";
        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
        public override InputDeviceClass DeviceClass => InputDeviceClass.Keyboard;
        internal override string Token => "K:" + Control;
        internal override float GetValue(InputDevice device) => IsHeld(Control) ? 1f : 0f;

        internal static bool IsModifier(Key key) => key == Key.Shift || key == Key.Alt || key == Key.Control || key == Key.Command;

        internal static KeyCode[] CodesOf(Key key)
        {
            if (codes.TryGetValue(key, out var found)) return found;
            string s = key.ToString();
            string[] names;
            if (key == Key.None) names = new string[0];
            else if (IsModifier(key)) names = new[] { "Left" + s, "Right" + s };
            else if (s.Length == 4 && s.StartsWith("Key")) names = new[] { "Alpha" + s.Substring(3) };
            else if (s.StartsWith("Pad")) names = new[] { "Keypad" + s.Substring(3) };
            else if (key == Key.Backquote) names = new[] { "BackQuote" };
            else names = new[] { s };
            var list = new List<KeyCode>();
            foreach (var n in names)
            {
                if (Enum.TryParse(n, out KeyCode code)) list.Add(code);
            }
            return codes[key] = list.ToArray();
        }

        internal static bool IsHeld(Key key)
        {
            foreach (var code in CodesOf(key))
            {
                if (Input.GetKey(code)) return true;
            }
            return false;
        }

        internal static bool WentDown(Key key)
        {
            foreach (var code in CodesOf(key))
            {
                if (Input.GetKeyDown(code)) return true;
            }
            return false;
        }

        public override bool Equals(object obj) => obj is KeyBindingSource other && other.Control == Control;
        public override int GetHashCode() => (int)Control;
        public override string ToString() => Name;
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name => InputManager.ActiveDevice.GetControl(Control).Handle;
        public override string DeviceName => InputManager.ActiveDevice.Name;
        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
        // A binding that names no control stands for the controller class as a whole.
        public override InputDeviceClass DeviceClass => Control == InputControlType.None ? InputDeviceClass.Controller : InputDeviceClass.Unknown;
        internal override string Token => "D:" + Control;
        internal override float GetValue(InputDevice device) => Control == InputControlType.None ? 0f : Math.Clamp(device.GetControl(Control).Value, 0f, 1f);

        public override bool Equals(object obj) => obj is DeviceBindingSource other && other.Control == Control;
        public override int GetHashCode() => (int)Control;
        public override string ToString() => Name;
    }
}
