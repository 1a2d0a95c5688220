/*
 * Checks what a fresh boot shows. The main menu appears over the cloned LevelIntro with Play
 * selected, and the quit dialog opened by Escape returns to the menu with Quit selected on its
 * first button or quits on its second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void BootShowsTheMainMenuOfLevelIntro()
    {
        Main main = Boot();
        Assert.True(main.MainMenuInstance.gameObject.activeInHierarchy);
        Assert.Equal(0, main.ActualLevelId);
        Assert.Equal("LevelIntro(Clone)", Player.Get().LevelDefinitionScript.name);
        Assert.Same(main.MainMenuInstance.BtnPlay.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void QuitDialogNoReturnsToQuitAndYesQuits()
    {
        Main main = Boot();
        Press(KeyCode.Escape);
        Assert.True(main.ConfirmationDialogInstance.gameObject.activeSelf);
        // The dialog opens on its first button; Return on it closes the dialog.
        Assert.Same(main.ConfirmationDialogInstance.Buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Press(KeyCode.Return);
        Assert.True(main.MainMenuInstance.gameObject.activeSelf);
        Assert.Same(main.MainMenuInstance.BtnQuit.gameObject, EventSystem.current.currentSelectedGameObject);

        Press(KeyCode.Escape);
        // Down moves to the second button, whose Return requests the application to quit.
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Assert.True(Application.QuitRequested);
    }
}
