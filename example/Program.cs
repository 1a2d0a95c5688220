// The start: boots the game as the engine would and runs the player loop. Each line of standard input
// names a key (as Unity's KeyCode: Return, Escape, DownArrow, Space ...), pressed for one frame and
// released on the next, with a short run of frames between lines. It ends when the game calls
// Application.Quit, or after the input ends and the pending frames ran.
using System;
using UnityEngine;

public static class Program
{
    const int FramesBetweenLines = 90;
    const int FramesAtStart = 180;
    const int FramesAtEnd = 300;

    public static int Main()
    {
        GameBuilder.Boot();
        if (Run(FramesAtStart)) return 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (!Enum.TryParse(line, out KeyCode key))
            {
                Console.WriteLine("Unknown key: " + line);
                continue;
            }
            Console.WriteLine("> " + key);
            Input.Press(key);
            Host.Frame();
            Input.Release(key);
            if (Run(FramesBetweenLines)) return 0;
            Status();
        }
        if (!Run(FramesAtEnd)) Status();
        return 0;
    }

    /// <summary>What a player would see: the focused element, the save slot and a shown dialogue bubble.</summary>
    static void Status()
    {
        GameObject focus = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        BubbleManager bubble = global::Main.Get().BubbleManagerInstance;
        Console.WriteLine("  focus: " + (focus == null || !focus.activeInHierarchy ? "none" : focus.transform.parent?.name + "/" + focus.name)
            + ", slot: " + SaveManager.Instance.ActualSaveSlot
            + (bubble.TextShown ? ", bubble: \"" + bubble.BubbleText.text + "\"" : ""));
    }

    /// <summary>Runs frames; true once the game asked to quit.</summary>
    static bool Run(int frames)
    {
        for (int i = 0; i < frames && !Application.QuitRequested; i++) Host.Frame();
        if (Application.QuitRequested) Console.WriteLine("Application.Quit called: the program ends.");
        return Application.QuitRequested;
    }
}
