// Stand-in for InControl's PlayerActionSet, PlayerAction and PlayerTwoAxisAction: bindings, per-frame state from keyboard and devices, listening, Save/Load.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();
        BindingSourceType lastInputType;
        int frame = int.MinValue;
        bool destroyed;
        internal PlayerAction listening;
        int listenFrame;

        protected PlayerActionSet()
        {
            Actions = actions.AsReadOnly();
            InputManager.sets.Add(this);
        }

        public ReadOnlyCollection<PlayerAction> Actions { get; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        public BindingSourceType LastInputType
        {
            get { Update(); return lastInputType; }
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }

        public void Destroy()
        {
            listening = null;
            destroyed = true;
            InputManager.sets.Remove(this);
        }

        public void Reset()
        {
            foreach (var action in actions) action.ResetBindings();
        }

        // One line per action: its name, then a tab before each binding token (K:<Key> or D:<InputControlType>).
        public string Save()
        {
            // Unlike InControl, whose Save returns a Base64-encoded binary string, this stub
            // writes readable tab-separated lines, so saved data does not carry over between the
            // two.
            var sb = new StringBuilder();
            foreach (var action in actions)
            {
                sb.Append(action.Name.Replace('\t', ' ').Replace('\n', ' '));
                foreach (var binding in action.Bindings) sb.Append('\t').Append(binding.Token);
                sb.Append('\n');
            }
            return sb.ToString();
        }

        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            foreach (var line in data.Split('\n'))
            {
                var parts = line.TrimEnd('\r').Split('\t');
                var action = actions.Find(a => a.Name == parts[0]);
                if (action == null) continue;
                action.ClearBindings();
                for (int i = 1; i < parts.Length; i++)
                {
                    var binding = BindingSource.Parse(parts[i]);
                    if (binding != null) action.AddBinding(binding);
                }
            }
        }

        internal void StartListening(PlayerAction action)
        {
            listening = action;
            listenFrame = Time.frameCount;
        }

        /// <summary>
        /// This stub refreshes state lazily when a value is read, at most once per Time.frameCount,
        /// whereas in InControl the InputManager updates action sets every frame.
        /// </summary>
        internal void Update()
        {
            int now = Time.frameCount;
            if (destroyed || now == frame) return;
            frame = now;
            var device = InputManager.ActiveDevice;
            foreach (var action in actions)
            {
                var type = action.Refresh(device);
                if (type != BindingSourceType.None) lastInputType = type;
            }
            if (listening != null && now != listenFrame)
            {
                var found = DetectBinding();
                if (found != null) listening.BindingFound(found);
            }
        }

        BindingSource DetectBinding()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == Key.None || (KeyBindingSource.IsModifier(key) && !ListenOptions.IncludeModifiersAsFirstClassKeys)) continue;
                if (KeyBindingSource.WentDown(key)) return new KeyBindingSource(key);
            }
            if (!ListenOptions.IncludeControllers) return null;
            foreach (var device in InputManager.Devices)
            {
                foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
                {
                    if (type == InputControlType.None || type >= InputControlType.LeftStickX) continue;
                    if (device.GetControl(type).WasPressed) return new DeviceBindingSource(type);
                }
            }
            return null;
        }
    }

    public class PlayerAction
    {
        const float PressThreshold = 0.5f;
        readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        readonly List<BindingSource> bindings = new List<BindingSource>();
        float value;
        bool pressed, lastPressed;
        BindingSourceType lastInputType;

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            Bindings = bindings.AsReadOnly();
        }

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public ReadOnlyCollection<BindingSource> Bindings { get; }

        public float Value { get { Owner.Update(); return value; } }
        public bool IsPressed { get { Owner.Update(); return pressed; } }
        public bool WasPressed { get { Owner.Update(); return pressed && !lastPressed; } }
        public bool WasReleased { get { Owner.Update(); return !pressed && lastPressed; } }
        public BindingSourceType LastInputType { get { Owner.Update(); return lastInputType; } }
        public bool IsListeningForBinding => Owner.listening == this;

        public void AddDefaultBinding(Key key)
        {
            AddDefaultBinding(new KeyBindingSource(key));
        }

        public void AddDefaultBinding(InputControlType control)
        {
            AddDefaultBinding(new DeviceBindingSource(control));
        }

        void AddDefaultBinding(BindingSource binding)
        {
            if (defaultBindings.Contains(binding)) return;
            defaultBindings.Add(binding);
            AddBinding(binding);
        }

        public bool HasBinding(BindingSource binding) => binding != null && bindings.Contains(binding);

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || HasBinding(binding)) return false;
            bindings.Add(binding);
            return true;
        }

        public bool InsertBindingAt(int index, BindingSource binding)
        {
            if (binding == null || HasBinding(binding)) return false;
            bindings.Insert(index, binding);
            return true;
        }

        public void RemoveBindingAt(int index)
        {
            bindings.RemoveAt(index);
        }

        public void RemoveBinding(BindingSource binding)
        {
            bindings.Remove(binding);
        }

        public void ClearBindings()
        {
            bindings.Clear();
        }

        public void ResetBindings()
        {
            bindings.Clear();
            bindings.AddRange(defaultBindings);
        }

        public void ListenForBinding()
        {
            Owner.StartListening(this);
        }

        public void StopListeningForBinding()
        {
            if (Owner.listening == this) Owner.listening = null;
        }

        // Returns the type of the binding that pressed the action this frame, or None.
        internal BindingSourceType Refresh(InputDevice device)
        {
            lastPressed = pressed;
            value = 0f;
            BindingSource strongest = null;
            foreach (var binding in bindings)
            {
                float v = binding.GetValue(device);
                if (v > value)
                {
                    value = v;
                    strongest = binding;
                }
            }
            pressed = value >= PressThreshold;
            if (!pressed || lastPressed) return BindingSourceType.None;
            return lastInputType = strongest.BindingSourceType;
        }

        internal void BindingFound(BindingSource binding)
        {
            var options = Owner.ListenOptions;
            // A false answer rejects this binding and keeps listening (unless the callback stopped it).
            if (options.OnBindingFound != null && !options.OnBindingFound(this, binding)) return;
            StopListeningForBinding();
            var rejection = BindingSourceRejectionType.None;
            if (HasBinding(binding)) rejection = BindingSourceRejectionType.DuplicateBindingOnAction;
            else if (!options.AllowDuplicateBindingsPerSet && Owner.Actions.Any(a => a.HasBinding(binding))) rejection = BindingSourceRejectionType.DuplicateBindingOnActionSet;
            if (rejection != BindingSourceRejectionType.None)
            {
                options.OnBindingRejected?.Invoke(this, binding, rejection);
                return;
            }
            AddBinding(binding);
            options.OnBindingAdded?.Invoke(this, binding);
        }
    }

    public class PlayerTwoAxisAction
    {
        internal PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            Left = left;
            Right = right;
            Down = down;
            Up = up;
        }

        public PlayerAction Left { get; }
        public PlayerAction Right { get; }
        public PlayerAction Down { get; }
        public PlayerAction Up { get; }

        public float X => Right.Value - Left.Value;
        public float Y => Up.Value - Down.Value;
        public Vector2 Value => new Vector2(X, Y);
    }
}
