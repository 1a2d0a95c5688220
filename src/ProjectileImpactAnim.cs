/*
 * Plays hit sounds for an impact effect and removes it after DestroyTime, or when the animation
 * calls ImpactAnimEvent; OnEnable can start this itself.
 */
using UnityEngine;

public class ProjectileImpactAnim : MonoBehaviour {
    
    public float DestroyTime;
    public AudioSource[] HitSounds;
    
    public bool PlaySoundsOnEnable;


    public void InitImpact()
    {
        MusicJukebox.Get().PlaySound(HitSounds, transform.position);
        if(DestroyTime >0f)
        {
            Destroy(gameObject, DestroyTime);
        }
    }

    public void ImpactAnimEvent()
    {   
        Destroy(this.gameObject);
    }

	void OnEnable ()
    {
        if (PlaySoundsOnEnable)
        {
            InitImpact();
        }
    } 
}
