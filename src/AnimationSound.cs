/*
 * Plays an AudioSource once through the MusicJukebox at this object's position, as animation
 * events; the two older entry points log a notice first and then do the same.
 */
using UnityEngine;

public class AnimationSound : MonoBehaviour
{
    public void PlaySound3d(AudioSource sound)
    {
        Debug.Log("Playing Obsolete sound function on object (Use PlaySingleSound): " + gameObject.name);
        MusicJukebox.Get().PlaySingleSound(sound, transform.position);
    }
    public void PlaySound2d(AudioSource sound)
    {
        Debug.Log("Playing Obsolete sound function on object (Use PlaySingleSound): " + gameObject.name);
        MusicJukebox.Get().PlaySingleSound(sound, transform.position);
    }

    public void PlaySingleSound(AudioSource sound)
    {
        MusicJukebox.Get().PlaySingleSound(sound, transform.position);
    }
}
