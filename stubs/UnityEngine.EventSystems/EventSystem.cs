// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour, EventSystem, BaseEventData, select/deselect handlers):
// keeps the selected object and sends OnDeselect/OnSelect to the components of the old and new selection.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        [System.NonSerialized]
        private bool m_Selecting;

        public static EventSystem current
        {
            get
            {
                s_Enabled.RemoveAll(e => e == null);
                // This returns the most recently enabled system, while Unity returns the
                // earliest-enabled one and also lets current be set.
                return s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null;
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        internal bool alreadySelecting => m_Selecting;

        public void SetSelectedGameObject(GameObject selected)
        {
            // A nested selection during a select or deselect callback is dropped silently here,
            // where Unity also logs an error.
            if (m_Selecting)
            {
                return;
            }
            m_Selecting = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                BaseEventData data = new BaseEventData(this);
                foreach (Component c in Receivers(m_CurrentSelected))
                {
                    (c as IDeselectHandler)?.OnDeselect(data);
                }
                m_CurrentSelected = selected;
                foreach (Component c in Receivers(m_CurrentSelected))
                {
                    (c as ISelectHandler)?.OnSelect(data);
                }
            }
            finally
            {
                m_Selecting = false;
            }
        }

        static List<Component> Receivers(GameObject go)
        {
            List<Component> result = new List<Component>();
            if (go == null || !go.activeInHierarchy)
            {
                return result;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c != null && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    result.Add(c);
                }
            }
            return result;
        }

        protected void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        protected void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }
}
