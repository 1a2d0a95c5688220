/*
 * A collectible that hides itself and shows PickupObject when the player touches it in robot or
 * rocket form outside a cutscene, plays a random collect sound and informs the in-game bar.
 * RestoreItem undoes the pickup so the item can be collected again.
 */
using UnityEngine;

public class CollectibleScrew : MonoBehaviour
{

    public Animator anim;

    public GameObject PickupObject;
    public AudioSource[] CollectSounds;

    private bool PickedUp;
    private void OnEnable()
    {
        // A random start point keeps screws in view from animating in step.
        float normalizedTime = UnityEngine.Random.Range(0f, 1f);
        anim.Play("CollectibleScrew_animLoop", -1, normalizedTime);
    }

    void Update()
    {

    }

    public void RestoreItem() {
        gameObject.SetActive(true);
        PickupObject.SetActive(false);
        PickedUp = false;
    }

	void OnTriggerEnter2D(Collider2D col){
        bool pickupConditions = false;

        // PickedUp blocks a second trigger before the object is hidden.
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot) && !PickedUp && !Player.Get().Cutscene) {
            pickupConditions = true;
        }

        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && (PlayerStates.Instance.ActualForm == PlayerStates.Type.Rocket) && !PickedUp && !Player.Get().Cutscene)
        {
            pickupConditions = true;
        }

        if (pickupConditions)
        {
            PickedUp = true;
            MusicJukebox.Get().PlaySound(CollectSounds, transform.position);
			gameObject.SetActive(false);
			PickupObject.SetActive(true);
            Main.Get().IngameBarInstance.PickupScrew();
		}
	}
}
