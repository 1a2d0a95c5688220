// Stand-in for InControl's InControlInputModule: on the frame an action is pressed, Submit presses the selected
// Button/Toggle and Move navigates from the selected Selectable (a Slider steps its value on Left/Right).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    public class InControlInputModule : MonoBehaviour
    {
        public PlayerAction SubmitAction;
        public PlayerAction CancelAction;
        public PlayerTwoAxisAction MoveAction;

        void Update()
        {
            EventSystem es = EventSystem.current;
            GameObject selected = es == null ? null : es.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy)
            {
                return;
            }
            Vector2 move = MoveDirection();
            // A move happens only on the frame a direction is first pressed, with no repeat while
            // it is held as InControl's module gives. CancelAction is never read.
            if (move != Vector2.zero)
            {
                foreach (Selectable s in selected.GetComponents<Selectable>())
                {
                    if (s.isActiveAndEnabled)
                    {
                        s.Move(move);
                        return;
                    }
                }
                return;
            }
            if (SubmitAction != null && SubmitAction.WasPressed)
            {
                foreach (Selectable s in selected.GetComponents<Selectable>())
                {
                    s.Press();
                }
            }
        }

        Vector2 MoveDirection()
        {
            if (MoveAction == null)
            {
                return Vector2.zero;
            }
            if (MoveAction.Up.WasPressed)
            {
                return Vector2.up;
            }
            if (MoveAction.Down.WasPressed)
            {
                return Vector2.down;
            }
            if (MoveAction.Left.WasPressed)
            {
                return Vector2.left;
            }
            if (MoveAction.Right.WasPressed)
            {
                return Vector2.right;
            }
            return Vector2.zero;
        }
    }
}
