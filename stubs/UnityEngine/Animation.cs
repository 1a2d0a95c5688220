// Stand-in for Unity's Animator: keeps parameters and the state set by Play, animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == shortNameHash || h == fullPathHash;
        }
    }

    public class Animator : Behaviour
    {
        class Param { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; }
        class LayerState { public int layer; public int hash; public string name; public float time; }

        List<Param> values = new List<Param>();
        List<LayerState> states = new List<LayerState>();
        public int layerCount = 1;
        [System.NonSerialized] List<string> fired;

        /// <summary>
        /// This list is not part of Unity's Animator. Each name passed to SetTrigger is appended to
        /// it, repeats included, and nothing here clears it.
        /// </summary>
        public List<string> FiredTriggers => fired ??= new List<string>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// A Set call on an unknown name adds the parameter here, whatever its type, and a Get on
        /// one returns the default value. Unity changes nothing and logs that the parameter does
        /// not exist.
        /// </summary>
        Param Get(string name, AnimatorControllerParameterType type, bool add)
        {
            foreach (Param p in values) if (p.name == name) return p;
            if (!add) return null;
            var n = new Param { name = name, type = type };
            values.Add(n);
            return n;
        }

        public void SetTrigger(string name)
        {
            Get(name, AnimatorControllerParameterType.Trigger, true).b = true;
            FiredTriggers.Add(name);
        }

        public void ResetTrigger(string name) => Get(name, AnimatorControllerParameterType.Trigger, true).b = false;
        public void SetBool(string name, bool value) => Get(name, AnimatorControllerParameterType.Bool, true).b = value;
        public bool GetBool(string name) => Get(name, AnimatorControllerParameterType.Bool, false)?.b ?? false;
        public void SetFloat(string name, float value) => Get(name, AnimatorControllerParameterType.Float, true).f = value;
        public float GetFloat(string name) => Get(name, AnimatorControllerParameterType.Float, false)?.f ?? 0f;
        public void SetInteger(string name, int value) => Get(name, AnimatorControllerParameterType.Int, true).i = value;
        public int GetInteger(string name) => Get(name, AnimatorControllerParameterType.Int, false)?.i ?? 0;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new AnimatorControllerParameter[values.Count];
                for (int k = 0; k < list.Length; k++) list[k] = new AnimatorControllerParameter { name = values[k].name, type = values[k].type };
                return list;
            }
        }

        LayerState State(int layer)
        {
            if (layer < 0) layer = 0;
            foreach (LayerState s in states) if (s.layer == layer) return s;
            var n = new LayerState { layer = layer, name = "", hash = StringToHash("") };
            states.Add(n);
            return n;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            LayerState s = State(layer);
            s.name = stateName;
            s.hash = StringToHash(stateName);
            s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            LayerState s = State(layer);
            if (stateNameHash != 0)
            {
                s.name = null;
                s.hash = stateNameHash;
            }
            if (!float.IsNegativeInfinity(normalizedTime)) s.time = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = State(layerIndex);
            string layerName = s.layer == 0 ? "Base Layer" : "Layer " + s.layer;
            int full = s.name != null ? StringToHash(layerName + "." + s.name) : s.hash;
            // Length is fixed at 1, and normalizedTime stays where Play left it because nothing
            // animates. Unity reports the playing clip's length and a time that advances.
            return new AnimatorStateInfo { shortNameHash = s.hash, fullPathHash = full, normalizedTime = s.time, length = 1f };
        }
    }
}
