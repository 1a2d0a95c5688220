/*
 * Exercises the speech-bubble system end to end through the running game: a bubble typing its text
 * above an anchor, the hold-to-skip bar, button hints, talking actors, scripted talking sequences,
 * the letter-by-letter level title and the fade screen. Each test loads or boots the game, drives
 * it with simulated frames, seconds and key presses, and checks the state exposed by the managers
 * on Main. Every test ends by requiring that no exception was logged by the host.
 */
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BubbleTests : LevelTest
{
    /// <summary>
    /// Displayed text of the "intro5-emily" sentence, reused wherever a test expects that bubble to
    /// be showing.
    /// </summary>
    const string Voices = "It seems to react to our voices.";

    [Fact]
    public void BubbleTypesItsTextOverItsAnchorAndJumpCompletesThenHidesIt()
    {
        Main main = Load("LevelTutorialJumping");
        BubbleManager bubble = main.BubbleManagerInstance;
        // Bubble canvas and main canvas are given the same 384x216 size so the bubble's placement
        // relative to its anchor comes out at fixed numbers.
        bubble.BubbleCanvasTransform.sizeDelta = main.CanvasRect.sizeDelta = new Vector2(384f, 216f);
        bubble.BubbleImage.sizeDelta = new Vector2(100f, 30f);
        Transform anchor = GameBuilder.Child(Camera.main.gameObject, "Anchor").transform;
        anchor.localPosition = new Vector3(0f, -48f, 100f);

        bubble.ShowBubbleID("intro5-emily", anchor);
        Frames(10);
        Assert.Equal(Voices, bubble.BubbleText.text);
        // After ten frames the text is only partly typed: between 5 and 10 of its characters are
        // visible.
        Assert.InRange(bubble.BubbleText.maxVisibleCharacters, 5, 10);
        Assert.Equal(new Vector3(8f, 0f, 0f), bubble.transform.localPosition);
        // With the anchor straight below the camera centre the arrow keeps its normal scale;
        // moving the anchor one unit right flips it to an x scale of -1.
        Assert.Equal(new Vector3(1f, 1f, 1f), bubble.BubbleArrow.localScale);
        anchor.localPosition = new Vector3(1f, -48f, 100f);
        Frames(1);
        Assert.Equal(new Vector3(-1f, 1f, 1f), bubble.BubbleArrow.localScale);
        // The next-page arrow stays hidden while the text is still typing.
        Assert.False(bubble.ArrowNext.activeSelf);

        // The first Space press reveals the whole text at once and only then shows the next arrow;
        // the second press hides the bubble and fires the Hide trigger.
        Press(KeyCode.Space, 1);
        Assert.Equal(Voices.Length, bubble.BubbleText.maxVisibleCharacters);
        Assert.True(bubble.ArrowNext.activeSelf);
        Press(KeyCode.Space, 1);
        Assert.False(bubble.TextShown);
        Assert.Equal("Hide", bubble.BubbleAnimator.FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HoldingJumpFillsTheSkipBarAndReportsSkipAllPressed()
    {
        Main main = Load("LevelTutorialJumping");
        BubbleManager bubble = main.BubbleManagerInstance;
        // With a 50-unit-wide skip bar, half a second of holding Jump fills it to about 22–24
        // units without yet counting as skip-all.
        bubble.SkipParent.sizeDelta = new Vector2(50f, 4f);
        bubble.InitSkip();
        Input.Press(KeyCode.Space);
        Seconds(0.5f);
        Assert.False(bubble.SkipAllPressed);
        Assert.InRange(bubble.SkipFill.sizeDelta.x, 22f, 24f);
        // Releasing lets the fill drain: three frames later it is back down to 8–14 units.
        Input.Release(KeyCode.Space);
        Frames(3);
        Assert.InRange(bubble.SkipFill.sizeDelta.x, 8f, 14f);

        Input.Press(KeyCode.Space);
        // Another full second of holding completes the bar, sets SkipAllPressed, and the held key
        // is not passed on to the player as a jump.
        Seconds(1f);
        Assert.True(bubble.SkipAllPressed);
        Assert.False(Player.Get().PressedJump);
        Input.Release(KeyCode.Space);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Action 4 on the keyboard shows an image named Button14, action 6 shows the text ESC, and
    /// action 4 with a gamepad shows Button9.
    /// </summary>
    [Theory]
    [InlineData(4, false, "Button14")]
    [InlineData(6, false, "ESC")]
    [InlineData(4, true, "Button9")]
    public void ButtonHintShowsTheBoundKeyOfTheAction(int action, bool gamepad, string shown)
    {
        Main main = Boot();
        if (gamepad)
        {
            // The right trigger is pulsed for one frame so the attached pad becomes the device the
            // hint reads its bindings from.
            var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
            InputManager.AttachDevice(pad);
            pad.SetControl(InputControlType.RightTrigger, 1f);
            Frames(1);
            pad.SetControl(InputControlType.RightTrigger, 0f);
        }
        BubbleManager bubble = main.BubbleManagerInstance;
        bubble.EnableButtonInfoText(action, "hintButton_Dash");
        Frames(30);
        Assert.Equal("Dash", bubble.ButtonInfoText.text);
        Assert.True(bubble.SkipInfoCanvas.gameObject.activeSelf);
        // The hint parent must hold exactly one image or text hint element; the expected value is
        // the sprite name for an image and the label for a text.
        Component hint = bubble.ParentForInfoKey.GetComponentsInChildren<Component>()
            .Single(c => c is TutorialElementImage || c is TutorialElementText);
        Assert.Equal(shown, hint is TutorialElementImage image ? image.SpriteImage.sprite.name : ((TutorialElementText)hint).TextQuestion.text);

        bubble.DisableButtonInfo();
        Frames(30);
        Assert.False(bubble.SkipInfoCanvas.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BubbleShownWithoutAnimationSwapsItsTextWithoutTheShowTrigger()
    {
        Main main = Boot();
        BubbleManager bubble = main.BubbleManagerInstance;
        bubble.ShowBubbleID("intro5-emily", Player.Get().transform);
        // A bubble shown normally fires Show; the later call with show_animation false must swap
        // text and ID without firing it again.
        Assert.Equal("Show", bubble.BubbleAnimator.FiredTriggers.Last());
        Frames(5);
        // Triggers are cleared so the following check sees only what the second call fires.
        bubble.BubbleAnimator.FiredTriggers.Clear();

        bubble.ShowBubbleID("intro11-emily", Player.Get().transform, show_animation: false);
        Frames(1);
        Assert.Equal("It talks! It really talks!", bubble.BubbleText.text);
        Assert.Equal("intro11-emily", bubble.BubbleTextID.Id);
        Assert.DoesNotContain("Show", bubble.BubbleAnimator.FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Builds a talking actor that listens on its own TriggerOutput, cycles the two test sentences
    /// half a second apart and switches off after switchOffTime; -1 is used for an actor that never
    /// switches off.
    /// </summary>
    static TalkativeActor Talker(float switchOffTime)
    {
        TalkativeActor actor = Make<TalkativeActor>("Talker", typeof(TriggerOutput), typeof(Animator));
        actor.TriggerToCheck = actor.GetComponent<TriggerOutput>();
        actor.TalkingAnimator = actor.GetComponent<Animator>();
        actor.TalkAnimTrigger = "Talk";
        actor.IdleAnimTrigger = "Idle";
        actor.OffAnimTrigger = "Off";
        actor.SentencesArray = new[] { "intro5-emily", "intro11-emily" };
        actor.SentenceTime = 0.5f;
        actor.SwitchOffTime = switchOffTime;
        GameBuilder.Fill(actor.gameObject);
        Wake(actor);
        return actor;
    }

    [Fact]
    public void TalkerSpeaksItsSentencesInTurnOnItsTriggerWhileThePlayerJumps()
    {
        Main main = Boot();
        BubbleManager bubble = main.BubbleManagerInstance;
        TalkativeActor actor = Talker(-1f);
        Frames(5);
        Assert.Empty(actor.TalkingAnimator.FiredTriggers);

        // Firing the trigger with the player mid-jump must still start the talk.
        actor.TriggerToCheck.SetTrigger(1);
        Assert.True(Player.Get().IsJumping);
        Frames(15);
        // Fifteen frames in, the Talk animation has started but the bubble is not yet up; fifteen
        // frames later the first sentence shows and cannot be skipped.
        Assert.Equal(new[] { "Talk" }, actor.TalkingAnimator.FiredTriggers);
        Assert.False(bubble.TextShown);
        Frames(15);
        Assert.Equal(Voices, bubble.BubbleText.text);
        Assert.False(bubble.CanSkip);
        Frames(30);
        Assert.Equal("It talks! It really talks!", bubble.BubbleText.text);
        // By the second sentence the animator has gone Talk, Idle, Talk.
        Assert.Equal(new[] { "Talk", "Idle", "Talk" }, actor.TalkingAnimator.FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(-1f, false)]
    [InlineData(0.2f, true)]
    public void TalkerSwitchesOffAfterASentenceOnlyWithASwitchOffTime(float switchOffTime, bool switchesOff)
    {
        Main main = Boot();
        TalkativeActor actor = Talker(switchOffTime);
        // Earlier Hide triggers are cleared so the count below covers only this talk.
        main.BubbleManagerInstance.BubbleAnimator.FiredTriggers.Clear();
        actor.ManualTalk("intro5-emily", 0.2f);
        Seconds(1.5f);
        Assert.Equal(switchesOff, actor.TalkingAnimator.FiredTriggers.Contains("Off"));
        // An actor with a switch-off time also fires Off and causes a second Hide, two in all
        // instead of one.
        Assert.Equal(switchesOff ? 2 : 1, main.BubbleManagerInstance.BubbleAnimator.FiredTriggers.Count(t => t == "Hide"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TalkingSequenceRunsItsTimedSteps()
    {
        Main main = Boot();
        TalkingSequence sequence = Make<TalkingSequence>("Scene");
        Npc emily = GameBuilder.Add<Npc>(sequence.gameObject, "Emily");
        Npc norbert = GameBuilder.Add<Npc>(sequence.gameObject, "Norbert");
        GameObject door = GameBuilder.Child(sequence.gameObject, "Door");
        door.transform.localPosition = new Vector3(30f, 5f, 0f);
        sequence.NpcCharacter = new[] { emily, norbert };
        // Three steps: Emily says a sentence by ID and walks to the door, Norbert then says a
        // literal line facing left, and a final step only hides the bubble.
        sequence.Sequence = new[]
        {
            new TalkingSequence.Animation { CharacterId = 0, Sentence = "", SentenceID = "intro5-emily", WalkTo = door },
            new TalkingSequence.Animation { Delay = 0.5f, CharacterId = 1, Sentence = "Hi!", SentenceID = "", RotateToLeft = true },
            new TalkingSequence.Animation { Delay = 1f, Sentence = "", SentenceID = "", HideBubble = true },
        };
        GameBuilder.Fill(sequence.gameObject);
        Wake(sequence);
        Frames(2);
        Assert.Equal(Voices, main.BubbleManagerInstance.BubbleText.text);
        Assert.True(emily.IsWalking);
        Seconds(0.5f);
        Assert.Equal("Hi!", main.BubbleManagerInstance.BubbleText.text);
        // A negative x lossy scale is how facing left is checked.
        Assert.Equal(-1f, norbert.transform.lossyScale.x);
        Seconds(0.5f);
        // Checked about one second after start, so the third step, with a Delay of 1, must have
        // run by then.
        Assert.False(main.BubbleManagerInstance.TextShown);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LevelTitleFadesItsLettersInOneAfterAnother()
    {
        Main main = Boot();
        LevelTitleAnimation title = main.LevelTitle;
        title.DelayBetweenLetters = 0.25f;
        // Each letter fades in, stays and fades out in 0.2 s each, and letters start 0.25 s apart.
        title.LetterPrefab.FadeInTime = title.LetterPrefab.StayTime = title.LetterPrefab.FadeOutTime = 0.2f;
        title.DisplayLevelName("ZX");
        LetterAnimator[] letters = title.LevelNameLayout.GetComponentsInChildren<LetterAnimator>();
        Assert.Equal(new[] { "Z", "X" }, letters.Select(l => l.Letter.text));
        Frames(6);
        // After six frames the first letter is mid-fade while the second has not begun; fifteen
        // frames later the second is mid-fade.
        Assert.InRange(letters[0].Letter.alpha, 0.1f, 0.9f);
        Assert.Equal(0f, letters[1].Letter.alpha);
        Frames(15);
        Assert.InRange(letters[1].Letter.alpha, 0.1f, 0.9f);
        Seconds(1f);
        Assert.All(letters, l => Assert.Equal(0f, l.Letter.alpha));

        // Showing a new name must replace the old letters, leaving a single one for "A".
        title.DisplayLevelName("A");
        Frames(1);
        Assert.Single(title.LevelNameLayout.GetComponentsInChildren<LetterAnimator>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FadeScreenFadesOverALevelSwitchAndReportsFading()
    {
        Main main = Boot();
        FadeScreen fade = main.FadeScreenInstance;
        Animator animator = fade.FadeScreenAnimator;
        Assert.False(fade.Fading());
        Transform spot = new GameObject("Spot").transform;
        spot.position = new Vector3(5f, 6f, 7f);
        // Starting the next level fades from the given spot: the fade screen takes the spot's x
        // and y with z set to 0.
        main.StartNextLevel(spot);
        Frames(2);
        Assert.True(fade.Fading());
        Assert.Equal("Show", animator.FiredTriggers.Last());
        Assert.Equal(new Vector3(5f, 6f, 0f), fade.transform.position);
        // Seventy frames later the fade has ended on a Hide trigger.
        Frames(70);
        Assert.False(fade.Fading());
        Assert.Equal("Hide", animator.FiredTriggers.Last());

        fade.Show(true, Player.Get().transform, true);
        fade.Show(true, Player.Get().transform);
        // After the two Show(true) calls the last two triggers are Hide then Shown, and
        // Show(false, ..., true) ends on Hidden.
        Assert.Equal(new[] { "Hide", "Shown" }, animator.FiredTriggers.Skip(animator.FiredTriggers.Count - 2));
        fade.Show(false, Player.Get().transform, true);
        Assert.Equal("Hidden", animator.FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }
}
