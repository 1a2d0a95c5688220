/*
 * Delays a button's click by a fixed real-time interval, so its press animation and click sound
 * play before the listeners in onClick run. Start hooks the Button's own onClick to start
 * DelayedClickCoroutine. That coroutine checks and sets the shared Main.ButtonClicked flag, so
 * only one delayed click across such buttons is in flight at once, then waits and invokes onClick.
 * OnDisable releases that flag if this button took it and never finished. OnSelect plays a switch
 * sound when focus moves to an element other than the last selected one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class DelayedOnClick : MonoBehaviour, ISelectHandler
{
    /// <summary>
    /// Read once in Awake to build delayTimer, so changing it later does not change the wait.
    /// </summary>
    [Range(0.01f, 3.0f)]
    [SerializeField]
    private float delay = 0.01f;

    [SerializeField]
    [Space(10)]
    public UnityEvent onClick;

    private Button button;
    private Animator animator;
    /// <summary>
    /// One WaitForSecondsRealtime instance is reused for every click; being realtime, the wait
    /// ignores Time.timeScale.
    /// </summary>
    private WaitForSecondsRealtime delayTimer;
    public AudioSource[] ButtonClickSound;
    public bool CloseButton = false;
    /// <summary>
    /// Marks that this button set Main.ButtonClicked, so OnDisable releases only a lock this button
    /// took itself.
    /// </summary>
    private bool clickPending = false;

    public float GetDelay()
    {
        return this.delay;
    }

    void Awake()
    {
        this.button = this.GetComponent<Button>();

        this.animator = this.GetComponent<Animator>();

        // Delay timer    
        this.delayTimer = new WaitForSecondsRealtime(this.delay);
    }


    void Start()
    {
        this.button.onClick.AddListener(() => { //anonymous functions can also work
            this.StartCoroutine(this.DelayedClickCoroutine());
        });

    }

    // The method for making sure the delays aren't skipped when the game is "paused"
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }


    IEnumerator DelayedClickCoroutine()
    {
        // Don't click in intervals
        if(Main.Get().ButtonClicked || Main.Get().FadeScreenInstance.Fading())
        {
            yield break;
        }

        // Animation
        if (this.animator != null && this.button.transition == Selectable.Transition.None && !Main.Get().ButtonClicked)
        {
            this.animator.SetTrigger("Pressed");
        }

        Main.Get().ButtonClicked = true;
        clickPending = true;

        if(!CloseButton)
        {
            // A per-button sound array overrides the default click sound, while a close button
            // always uses the dialog close sound instead.
            if (this.ButtonClickSound.Length > 0)
            {
                MusicJukebox.Get().PlaySound(this.ButtonClickSound, this.transform.position);
            }
            else
            {
                MusicJukebox.Get().PlaySound(Main.Get().DefaultButtonClickSound, this.transform.position);
            }
        }
        else
        {
            MusicJukebox.Get().PlaySound(Main.Get().DefaultDialogCloseSound, this.transform.position);
        }

        // Delay  
        yield return this.delayTimer;

        // The flag is cleared even if onClick throws; OnDisable clears it when the wait is cut.
        try
        {
            this.onClick.Invoke();
        }
        finally
        {
            clickPending = false;
            Main.Get().ButtonClicked = false;
        }
    }

    void OnDisable()
    {
        if (clickPending)
        {
            clickPending = false;
            Main.Get().ButtonClicked = false;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(Main.Get().LastSelectedGUIElement != this.gameObject)
        {
            MusicJukebox.Get().PlaySound(Main.Get().DefaultButtonSwitchSound, this.transform.position);
            Main.Get().LastSelectedGUIElement = this.gameObject;
        }
    }
}
