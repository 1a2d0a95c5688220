/*
 * Watches player input for cheat codes. The last 11 inputs are kept in a rolling buffer; each
 * frame every configured sequence is checked against it, and a full match runs that cheat. Buttons
 * count on release and directions count when the stick or d-pad returns to neutral. The instance
 * persists across scene loads and is reachable through Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class Cheats : MonoBehaviour
{
    public enum Key { Up, Down, Left, Right, Jump, Dash, Restart }
    public enum Cheat { UnlockAll, Immortality, }

    public static Cheats Instance { get; set; }

    [Serializable]
    public class CheatStruct
    {
        public Cheat CheatType;
        public List<Key> KeySequence;
        public bool Executed;
    }

    private List<Key> KeysSequence;
    private Vector2 LastJoypad = Vector2.zero;
    private int KeysSequenceMaxLength = 11;

    public CheatStruct[] CheatsSequences;

    private bool Immortality;
    public bool GetImmortalityState() { return Immortality; }
    
    /// <summary>
    /// Survives scene loads, so immortality stays on once it is enabled.
    /// </summary>
    void Awake()
    {
        if (KeysSequence == null) KeysSequence = new List<Key>();
        DontDestroyOnLoad(gameObject);

        Instance = this;
    }

    /// <summary>
    /// Returns index of cheat
    /// </summary>
	int GetCheat()
    {
        for (int i = 0; i < CheatsSequences.Length; i++)
        {
            int res = 0;
            for (int j = 0; j < KeysSequence.Count; j++)
            {
                if (CheatsSequences[i].KeySequence[j] == KeysSequence[j])
                {
                    res++;
                }
            }
            if (res == KeysSequenceMaxLength)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Both cheats clear the buffer, so the same sequence has to be entered again to match.
    /// </summary>
    void ExecuteCheat(int index)
    {
        switch (CheatsSequences[index].CheatType)
        {
            case Cheat.UnlockAll:
                Helper.Log("Unlock All Cheat");
                Main.Get().LevelSelectInstance.UnlockAll();
                Main.Get().LevelTitle.DisplayLevelName("LEVELS AND ABILITIES UNLOCKED");
                KeysSequence.Clear();
                break;
            case Cheat.Immortality:
                Immortality = true;
                Helper.Log("Immortality Cheat");
                Main.Get().LevelTitle.DisplayLevelName("Immortality");
                KeysSequence.Clear();
                break;
            default:
                break;
        }
        CheatsSequences[index].Executed = true;
    }

    void Update()
    {
        SetControlValues();
        int cheatId = GetCheat();
        if (cheatId>=0) {
            ExecuteCheat(cheatId);
        }
    }

    /// <summary>
    /// Keeps only the most recent 11 keys by dropping the oldest.
    /// </summary>
    void AddKey(Key key)
    {
        KeysSequence.Add(key);
        if (KeysSequence.Count > KeysSequenceMaxLength)
        {
            KeysSequence.RemoveAt(0);
        }
    }

    void SetControlValues()
    {
        if (Main.Get().InputAdapter.actions.Jump.WasReleased)
        {
            AddKey(Key.Jump);
        }
        if (Main.Get().InputAdapter.actions.RestartLevel.WasReleased)
        {
            AddKey(Key.Restart);
        }
        if (Main.Get().InputAdapter.actions.Dash.WasReleased)
        {
            AddKey(Key.Dash);
        }

        Vector2 isPressedAxis = Vector2.zero;
        InputDevice InputDevice = InputManager.ActiveDevice;
        isPressedAxis.x = InputDevice.LeftStickX.Value;
        isPressedAxis.y = InputDevice.LeftStickY.Value;
        // A strong horizontal tilt counts at full stick magnitude, capped at 1.
        if (Mathf.Abs(isPressedAxis.x) >= 0.5) {
			isPressedAxis.x = Mathf.Sign(isPressedAxis.x) * isPressedAxis.magnitude;
			
			if (Mathf.Abs(isPressedAxis.x)>1) {
				isPressedAxis.x = Mathf.Sign(isPressedAxis.x);
			}
		}
		
		// Digital direction buttons are used only while the stick is exactly centred.
		if (isPressedAxis.magnitude == 0) {
            isPressedAxis = Vector2.zero;
			if (Main.Get().InputAdapter.actions.Left.IsPressed)  {isPressedAxis.x = -1;}
			if (Main.Get().InputAdapter.actions.Right.IsPressed) {isPressedAxis.x = 1;}
			if (Main.Get().InputAdapter.actions.Up.IsPressed)    {isPressedAxis.y = 1;}
			if (Main.Get().InputAdapter.actions.Down.IsPressed)  {isPressedAxis.y = -1;}
		}
		if (Mathf.Abs(isPressedAxis.y) < 0.5f) {isPressedAxis.y = 0;}
		if (Mathf.Abs(isPressedAxis.x) < 0.2) {isPressedAxis.x = 0;}
		
		// A direction is recorded only on return to neutral, using the previous frame's value;
		// releasing up and right together adds Up, then Right.
		if (isPressedAxis.magnitude == 0) {
            if (LastJoypad.y >= 0.5) AddKey(Key.Up);
            if (LastJoypad.y <= -0.5) AddKey(Key.Down);
            if (LastJoypad.x <= -0.2) AddKey(Key.Left);
            if (LastJoypad.x >= 0.2) AddKey(Key.Right);
		}

        LastJoypad = isPressedAxis;
    }
}
