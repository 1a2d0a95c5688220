// Stand-in for Unity's UnityEngine.UI (Graphic, Image, RawImage, Selectable, Button, Slider, Toggle, Navigation,
// layout groups, CanvasScaler) and UnityEngine.Canvas/CanvasGroup: keeps values; buttons, sliders and toggles raise
// their events; Selectable navigates by explicit links or by transform position.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }

    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        private bool m_Interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Transition transition = Transition.ColorTint;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                {
                    es.SetSelectedGameObject(null);
                }
            }
        }

        internal bool CanUse => this != null && isActiveAndEnabled && m_Interactable;

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting)
            {
                return;
            }
            es.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnUp() => Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        public virtual Selectable FindSelectableOnLeft() => Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            if ((navigation.mode & axis) == 0)
            {
                return null;
            }
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable s in s_Selectables)
            {
                if (s == this || !s.CanUse || s.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 offset = s.transform.position - from;
                float dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                {
                    continue;
                }
                // Candidates are scored from transform positions, where Unity uses points on rect
                // edges. One 2 units up scores 2 / 4 = 0.5 and beats one 4 units up at 4 / 16 =
                // 0.25.
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        // Stand-in only: what Unity's OnSubmit does (Button clicks, Toggle flips).
        public virtual void Press()
        {
        }

        // Stand-in only: what Unity's OnMove does for a move event in direction dir (one axis).
        internal virtual void Move(Vector2 dir)
        {
            Selectable next = dir.x < 0f ? FindSelectableOnLeft() : dir.x > 0f ? FindSelectableOnRight() : dir.y > 0f ? FindSelectableOnUp() : FindSelectableOnDown();
            if (next != null && next.isActiveAndEnabled)
            {
                next.Select();
            }
        }

        protected void OnEnable()
        {
            s_Selectables.Remove(this);
            s_Selectables.Add(this);
        }

        protected void OnDisable()
        {
            s_Selectables.Remove(this);
        }
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public override void Press()
        {
            if (CanUse)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public override void Press()
        {
            if (CanUse)
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (v == m_Value)
            {
                return;
            }
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Unity gives null here only for an Automatic slider laid out horizontally. This stub has
        /// no direction, so every Automatic slider uses Left and Right to change its value.
        /// </summary>
        public override Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();

        internal override void Move(Vector2 dir)
        {
            if (CanUse && dir.x != 0f && (dir.x < 0f ? FindSelectableOnLeft() : FindSelectableOnRight()) == null)
            {
                float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
                Set(value + (dir.x < 0f ? -step : step));
                return;
            }
            base.Move(dir);
        }
    }
}
