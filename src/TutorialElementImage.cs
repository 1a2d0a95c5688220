/*
 * Shows the button sprite at index id from the key-redefinition variants in a UI Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialElementImage : MonoBehaviour
{
    public Image SpriteImage;
    public void SetVisual(int id)
    {
        SpriteImage.sprite = Main.Get().RedefineKeysInstance.ButtonTexturesInstance.Variants[id];
    }
}
