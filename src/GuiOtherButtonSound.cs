using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the switch sound only when selection moves to a different element, so reselecting the same
/// button stays silent.
/// </summary>
public class GuiOtherButtonSound : MonoBehaviour, ISelectHandler
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnSelect(BaseEventData eventData)
    {
        if (Main.Get().LastSelectedGUIElement != gameObject)
        {
            // switch over element - play sound
            Helper.Log("Button " + gameObject.name + " was switched");
            MusicJukebox.Get().PlaySound(Main.Get().DefaultButtonSwitchSound, transform.position);
            // Storing this object suppresses the sound on repeated OnSelect calls for it.
            Main.Get().LastSelectedGUIElement = gameObject;
        }
    }
}
