/*
 * Fills a TextMeshProUGUI or TextMeshPro on the same GameObject with the localized text for Id,
 * optionally forcing upper-case style. This happens at Awake and on every SetId or UpdateText
 * call.
 */
using TMPro;
using UnityEngine;

public class TextId : MonoBehaviour
{
    public string Id;
    [HideInInspector]
    public TextMeshProUGUI LocalizedText;
    [HideInInspector]
    public TextMeshPro LocalizedTextSprite;
    public bool ForceUpperCase = true;

    private void Awake()
    {
        this.LocalizedText = base.GetComponent<TextMeshProUGUI>();
        this.UpdateText();
    }

    public void SetId(string id)
    {
        this.Id = id;
        this.UpdateText();
    }

    public void UpdateText()
    {
        // Components are looked up again whenever either reference is missing, which is the usual
        // case when the object has only one of them. The UGUI text is used if both exist.
        if (this.LocalizedText == null || this.LocalizedTextSprite == null)
        {
            this.LocalizedText = base.GetComponent<TextMeshProUGUI>();
            this.LocalizedTextSprite = base.GetComponent<TextMeshPro>();
        }
        if (this.LocalizedText != null)
        {
            if (this.ForceUpperCase)
            {
                this.LocalizedText.fontStyle = FontStyles.UpperCase;
            }
            this.LocalizedText.text = Localization.Instance.GetText(this.Id);
            return;
        }
        if (this.LocalizedTextSprite != null)
        {
            if (this.ForceUpperCase)
            {
                this.LocalizedTextSprite.fontStyle = FontStyles.UpperCase;
            }
            this.LocalizedTextSprite.text = Localization.Instance.GetText(this.Id);
        }
    }
}
