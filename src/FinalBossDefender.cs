/*
 * Lets other code drive the boss defender's animations. Each method fires one trigger on one of
 * four Animators, to show or hide the defender or its surrounding energy, or to fire either gun.
 */
using UnityEngine;

public class FinalBossDefender : MonoBehaviour
{
    public Animator FiringGunAnimator;
    public Animator FiringGunAnimatorAtPlayer;
    public Animator EnergyAroundAnimator;
    public Animator DefennderAnimator;
    public void Show()
    {
        DefennderAnimator.SetTrigger("Show");
    }
    public void Hide()
    {
        DefennderAnimator.SetTrigger("Hide");
    }
    public void ShowEnergy() 
    {
        EnergyAroundAnimator.SetTrigger("Show");
    }    
    public void HideEnergy() 
    {
        EnergyAroundAnimator.SetTrigger("Hide");
    }
    public void Fire()
    {
        FiringGunAnimator.SetTrigger("FireFast");
    }    
    /// <summary>
    /// Both guns use the same "FireFast" trigger; they differ only in which Animator receives it.
    /// </summary>
    public void FireAtPlayer()
    {
        FiringGunAnimatorAtPlayer.SetTrigger("FireFast");
    }
}
