/*
 * Shows the title menu and routes its buttons to the save slots, settings, credits and quit
 * confirmation; every route except SupportUs hides this menu first. ShowMenu flags the game as in
 * the main menu, puts the player into cutscene mode and picks the initial selection from the given
 * id. Update only watches for cancel, which opens the quit confirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Menu_MainMenu : MonoBehaviour
{
    public Button BtnPlay;
    public Button BtnOptions;
    public Button BtnQuit;
    public Animator Logo;
    public GameObject DemoCaption;
    public GameObject PreviewCaption;

    public TextMeshProUGUI ResolutionText;
    public TextMeshProUGUI VersionText;

    public void ShowMenu(MenuType.ID id)
    {
        // Clears any pending cancel press so it cannot trigger QuitGame on the first Update.
        Main.Get().CancelWasPressed = false;

        gameObject.SetActive(true);

        string Preview = "", Suffix = "";
        Preview = "F";
        DemoCaption.SetActive(false);
        PreviewCaption.SetActive(false);
        Suffix = "-";
        // The version label is the version number, then "F-", then the version date.
        VersionText.text = Main.Get().VersionNumber + Preview + Suffix + Main.Get().VersionDate;


        Main.Get().IsInMainMenu = true;        
        Main.Get().IsInSubMenu = true;
        Player.Get().Cutscene = true;

        // OptionsMainMenu selects Options, MainMenu selects Quit, and any other id selects Play.
        if (id == MenuType.ID.OptionsMainMenu)
        {
            Main.Get().SelectButton(BtnOptions.gameObject);
        }
        else if (id == MenuType.ID.MainMenu)
        {
            Main.Get().SelectButton(BtnQuit.gameObject);
        }
        else
        {
            Main.Get().SelectButton(BtnPlay.gameObject);
        }

        Debug.Log("Going to main menu - cutscene launched.");
    }

    void Update()
    {
        GetControls();
    }

    void HideMenu()
    {
        // Besides hiding the object, this also clears IsInMainMenu; the button handlers only hide
        // it.
        gameObject.SetActive(false);
        Main.Get().IsInMainMenu = false;
    }

    public void PlayGame()
    {
        gameObject.SetActive(false);
        Main.Get().SaveSlotsInstance.ShowSaveSlots();
    }

    public void ShowSettings()
    {
        gameObject.SetActive(false);
        Main.Get().SettingsInstance.ShowSettings(MenuType.ID.OptionsMainMenu);
    }

    public void QuitGame()
    {
        gameObject.SetActive(false);
        Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.QuitGame);
        Main.Get().CloseButtonSound();
    }

    public void SupportUs()
    {
        Main.Get().CreditsInstance.ShowCredits(true);
    }

    public void Credits()
    {
        gameObject.SetActive(false);
        Main.Get().CreditsInstance.ShowCredits(true);
    }

    void GetControls()
    {
        if (Main.Get().CancelWasPressed == true)
        {
            Main.Get().CancelWasPressed = false;
            Debug.Log("Leaving game?");
            QuitGame();
        }
    }
}
