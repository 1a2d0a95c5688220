/*
 * Checks that TextId fills a TextMeshPro text from the Localization table by id and follows the
 * language chosen on the settings screen. Text builds its object inactive and turns it on only
 * after TextId's Id and ForceUpperCase are set, so Awake runs with the id already in place.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class LocalizationTests : GameTest
{
    /// <summary>A TextId on a new text of type T under parent, woken (Awake) as a scene object would be.</summary>
    static T Text<T>(Transform parent, string id, bool upperCase = true) where T : TMP_Text
    {
        var go = new GameObject(id);
        go.SetActive(false);
        go.transform.SetParent(parent);
        T text = go.AddComponent<T>();
        TextId textId = go.AddComponent<TextId>();
        textId.Id = id;
        textId.ForceUpperCase = upperCase;
        go.SetActive(true);
        return text;
    }

    [Fact]
    public void TextIdFillsItsTextFromTheShippedTableOnAwakeAndSetId()
    {
        Main main = Boot();
        TextMeshPro sign = Text<TextMeshPro>(Player.Get().LevelDefinitionScript.transform, "conf4");
        // conf4 resolves to Quit the game?, ForceUpperCase shows up as the UpperCase font style
        // and not as changed text, and SetId refills the text at once.
        Assert.Equal(("Quit the game?", FontStyles.UpperCase), (sign.text, sign.fontStyle));
        sign.GetComponent<TextId>().SetId("m2");
        Assert.Equal("Settings", sign.text);
        TextMeshProUGUI label = Text<TextMeshProUGUI>(main.MainMenuInstance.transform, "o8", upperCase: false);
        Assert.Equal(("Back", FontStyles.Normal), (label.text, label.fontStyle));
        // An id missing from the table gives an empty string.
        Assert.Equal("", Localization.Instance.GetText("no-such-id"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LanguageSliderSwitchesTextsToTheSelectedColumnOrElseTheFirst()
    {
        Main main = Boot();
        var table = new GameObject("Localization");
        table.SetActive(false);
        // The table is tab-separated, with an id column followed by one column per language; rows
        // end in \n, \r or \r\n, and o8 has an empty second-language cell.
        table.AddComponent<Localization>().csvFile = new TextAsset("m2\tSettings\tNastavenia\no8\tBack\t\no9\tYes\r\no10\tNo\t\r\n");
        table.SetActive(true);
        // The dialog is hidden before its text is added, so the language switch must also reach
        // texts on inactive objects.
        main.ConfirmationDialogInstance.gameObject.SetActive(false);
        TextMeshProUGUI hidden = Text<TextMeshProUGUI>(main.ConfirmationDialogInstance.transform, "m2");
        TextMeshPro sign = Text<TextMeshPro>(Player.Get().LevelDefinitionScript.transform, "m2");
        Assert.Equal("Settings", sign.text);

        // Down and Return open settings, five more Downs reach the language slider, and Right
        // moves it to column 1.
        foreach (KeyCode key in new[] { KeyCode.DownArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow })
            Press(key, 10);
        Assert.Equal(1, main.SettingsInstance.LanguageID);
        Assert.Equal(("Nastavenia", "Nastavenia"), (hidden.text, sign.text));
        // o8 falls back to its first column, and conf4, absent from this table, gives an empty
        // string, which shows that the new table is the one consulted.
        Assert.Equal(("Back", ""), (Localization.Instance.GetText("o8"), Localization.Instance.GetText("conf4")));
        Assert.Equal(("Yes", "No"), (Localization.Instance.GetText("o9"), Localization.Instance.GetText("o10")));
        Assert.Empty(Host.Exceptions);
    }
}
