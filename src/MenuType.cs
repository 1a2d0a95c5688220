/// <summary>
/// Identifies the menus and dialogs that ShowMenu and the confirmation dialog open.
/// </summary>
public class MenuType
{
    public enum ID
    {
        ConfirmSlotDelete,
        ContinueStory,
        GameOver,
        GamePause,
        MainMenu,
        MainMenuDefault,
        OptionsGame,
        OptionsMainMenu,
        PickDifficulty,
        QuitGame,
        QuitGameInside,
        levelSelectInGame,
        levelSelectReward,
    }
}
