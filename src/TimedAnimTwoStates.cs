/*
 * Drives an animator through a repeating show/hide cycle of LoopTime seconds. The object counts as
 * visible between ShowMomentTime and HideMomentTime, and only for the player forms enabled by
 * VisibleForRobot and VisibleForEnergy. Update advances and wraps the clock, then fires Show or
 * Hide only when the computed visibility differs from the last one sent. Init sets the clock to
 * InitialTimeShift and fires Shown if the object starts visible. A positive DelayedLogicTime holds
 * the logic back until the clock reaches it or first wraps.
 */
using UnityEngine;

public class TimedAnimTwoStates : MonoBehaviour
{
    public float InitialTimeShift;
    public bool VisibleForRobot = true;
    public bool VisibleForEnergy = true;
    public Animator spriteAnimator;
    public float LoopTime;
    public float ShowMomentTime;
    public float HideMomentTime;
    public float actualTime;
    public float DelayedLogicTime;
    private bool shown;
    private bool LogicLaunched = true;
    public bool InitAnimationOnAwake = true;

    private void Init()
    {
        if(this.DelayedLogicTime > 0f)
        {
            this.LogicLaunched = false;
        }
        // With InitAnimationOnAwake off, shown stays false even in the visible window, so the
        // first Update sends Show instead.
        this.actualTime = this.InitialTimeShift;
        this.shown = false;
        if (this.GetVisibleState() && this.InitAnimationOnAwake)
        {
            this.shown = true;
            this.spriteAnimator.SetTrigger("Shown");
        }
    }
    private void Start()
    {
        this.Init();
    }

    private bool GetVisibleState()
    {
        bool visibleState = false;
        float innerHideMomentTime = this.HideMomentTime;
        float innerShowMomentTime = this.ShowMomentTime;
        // When the window crosses the loop end (hide before show), it is moved so it contains the
        // current time. For example, with loop 10, show 8 and hide 2, at time 9 the window becomes
        // 8..12 and at time 1 it becomes -2..2. At time 5 neither adjustment applies, so the
        // object is hidden.
        if (innerHideMomentTime < this.ShowMomentTime && this.actualTime >= this.ShowMomentTime)
        {
            innerHideMomentTime += this.LoopTime;
        }
        if (innerHideMomentTime < this.ShowMomentTime && this.actualTime < this.HideMomentTime)
        {
            innerShowMomentTime -= this.LoopTime;
        }
        if (this.VisibleForRobot && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && this.actualTime >= innerShowMomentTime && this.actualTime < innerHideMomentTime)
        {
            visibleState = true;
        }
        if (this.VisibleForEnergy && PlayerStates.Instance.ActualForm != PlayerStates.Type.Robot && this.actualTime >= innerShowMomentTime && this.actualTime < innerHideMomentTime)
        {
            visibleState = true;
        }
        return visibleState;
    }

    private void Update()
    {
        this.actualTime += Time.deltaTime;
        // LogicLaunched becomes true only on the first wrap, so a delay longer than LoopTime ends
        // at that wrap.
        if(this.actualTime < this.DelayedLogicTime && !this.LogicLaunched)
        {
            return;
        }
        // Subtracting instead of zeroing keeps the overshoot, so the cycle does not drift.
        if(this.actualTime > this.LoopTime)
        {
            this.actualTime -= this.LoopTime;
            this.LogicLaunched = true;
        }
        bool visibleState = this.GetVisibleState();
        if (visibleState && !this.shown)
        {
            this.spriteAnimator.SetTrigger("Show");
            this.shown = true;
        }

        if (!visibleState && this.shown)
        {
            this.spriteAnimator.SetTrigger("Hide");
            this.shown = false;
        }
    }
}
