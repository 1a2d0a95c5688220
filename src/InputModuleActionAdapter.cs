/*
 * Builds an InControl action set with default keyboard and controller bindings, then wires three
 * of its actions into the sibling InControlInputModule, so UI submit, cancel and navigation follow
 * the same inputs as gameplay. Init must be called before actions exists; nothing in this class
 * calls it. OnDisable destroys the set, so Init has to run again after the component is
 * re-enabled.
 */
using InControl;
using UnityEngine;

[RequireComponent(typeof(InControlInputModule))]
public class InputModuleActionAdapter : MonoBehaviour
{
    /// <summary>
    /// Each PlayerAction is named by the string passed to CreatePlayerAction. Move combines the
    /// four direction actions into one two-axis value, with Left/Right as X and Down/Up as Y.
    /// </summary>
    public class InputModuleActions : PlayerActionSet
    {
        public PlayerAction Jump;
        public PlayerAction Dash;
        public PlayerAction RestartLevel;
        public PlayerAction Pause;
        public PlayerAction Back;
        public PlayerAction Left;
        public PlayerAction Right;
        public PlayerAction Up;
        public PlayerAction Down;
        public PlayerTwoAxisAction Move;
        public PlayerAction Debug1;
        public PlayerAction Debug2;
        public InputModuleActions()
        {
            Jump = CreatePlayerAction("Jump");
            Dash = CreatePlayerAction("Dash");
            RestartLevel = CreatePlayerAction("RestartLevel");
            Pause = CreatePlayerAction("Pause");
            Back = CreatePlayerAction("Back");
            Left = CreatePlayerAction("Move Left");
            Right = CreatePlayerAction("Move Right");
            Up = CreatePlayerAction("Move Up");
            Down = CreatePlayerAction("Move Down");
            // Move is built from the direction actions, so those must be created before this line.
            Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
            Debug1 = CreatePlayerAction("Debug1");
            Debug2 = CreatePlayerAction("Debug2");
        }
    }

    public InputModuleActions actions;

    public void Init()
    {
        CreateActions();
        var inputModule = GetComponent<InControlInputModule>();
        // Jump doubles as UI submit, Back as cancel, and Move drives UI selection.
        if (inputModule != null)
        {
            inputModule.SubmitAction = actions.Jump;
            inputModule.CancelAction = actions.Back;
            inputModule.MoveAction = actions.Move;
        }
    }

    /// <summary>
    /// Pairs with Init: the set is released whenever the component is disabled.
    /// </summary>
    void OnDisable()
    {
        DestroyActions();
    }

    /// <summary>
    /// Several physical inputs map to each action. Escape is bound to both Pause and Back, and Dash
    /// accepts either trigger, Alt or Shift. Each direction accepts the left stick, the d-pad, a
    /// WASD key and an arrow key. Debug1 and Debug2 are bound to F9 and F5 only.
    /// </summary>
    void CreateActions()
    {
        actions = new InputModuleActions();
        actions.Jump.AddDefaultBinding(InputControlType.Action1);
        actions.Jump.AddDefaultBinding(Key.None);
        actions.Jump.AddDefaultBinding(Key.Return);
        actions.Jump.AddDefaultBinding(Key.Space);
        actions.Dash.AddDefaultBinding(InputControlType.RightTrigger);
        actions.Dash.AddDefaultBinding(InputControlType.LeftTrigger);
        actions.Dash.AddDefaultBinding(Key.None);
        actions.Dash.AddDefaultBinding(Key.Alt);
        actions.Dash.AddDefaultBinding(Key.Shift);
        actions.RestartLevel.AddDefaultBinding(InputControlType.Action4);
        actions.RestartLevel.AddDefaultBinding(Key.R);
        actions.Pause.AddDefaultBinding(InputControlType.Start);
        actions.Pause.AddDefaultBinding(InputControlType.Options);
        actions.Pause.AddDefaultBinding(InputControlType.Menu);
        actions.Pause.AddDefaultBinding(Key.Escape);
        actions.Back.AddDefaultBinding(InputControlType.Action2);
        actions.Back.AddDefaultBinding(Key.Backspace);
        actions.Back.AddDefaultBinding(Key.Escape);
        actions.Up.AddDefaultBinding(InputControlType.LeftStickUp);
        actions.Up.AddDefaultBinding(InputControlType.DPadUp);
        actions.Up.AddDefaultBinding(Key.W);
        actions.Up.AddDefaultBinding(Key.UpArrow);
        actions.Down.AddDefaultBinding(InputControlType.LeftStickDown);
        actions.Down.AddDefaultBinding(InputControlType.DPadDown);
        actions.Down.AddDefaultBinding(Key.S);
        actions.Down.AddDefaultBinding(Key.DownArrow);
        actions.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
        actions.Left.AddDefaultBinding(InputControlType.DPadLeft);
        actions.Left.AddDefaultBinding(Key.A);
        actions.Left.AddDefaultBinding(Key.LeftArrow);
        actions.Right.AddDefaultBinding(InputControlType.LeftStickRight);
        actions.Right.AddDefaultBinding(InputControlType.DPadRight);
        actions.Right.AddDefaultBinding(Key.D);
        actions.Right.AddDefaultBinding(Key.RightArrow);
        actions.Debug1.AddDefaultBinding(Key.F9);
        actions.Debug2.AddDefaultBinding(Key.F5);
    }


    void DestroyActions()
    {
        actions.Destroy();
    }
}
