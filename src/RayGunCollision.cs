/*
 * Each frame, sizes a ray sprite so that it reaches from this object to whatever it hits,
 * optionally aiming at a fixed object first. The ray is cast along the object's up axis against
 * the Default layer. The Player layer is added only when player collision is on and the player is
 * neither protected from death nor in a cutscene. Whichever is nearer, the hit point or the aimed
 * object, sets the sprite's length and the hit marker's position.
 */
using UnityEngine;

public class RayGunCollision : MonoBehaviour
{
    public TiledSpriteCollision RaySprite;
    public bool CollideWithPlayer;
    public GameObject HitObject;
    public GameObject FireAtObject;
    public float DistanceFromCollision;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (FireAtObject!=null)
        {
            transform.rotation=Helper.Get2DRotationFromVector(FireAtObject.transform.position - transform.position, -90f);
        }
        int layerMask;
        if (CollideWithPlayer&&Player.Get().ProtectedFromDeath==false&&Player.Get().Cutscene==false)
        {
             layerMask = LayerMask.GetMask("Default", "Player" );

        }
        else
        {
             layerMask = LayerMask.GetMask("Default" );

        }
        RaycastHit2D info = Physics2D.Raycast(transform.position, transform.up, Mathf.Infinity, layerMask);
        if (info.collider != null||FireAtObject!=null)
        {
            Vector3 target = Vector3.zero;
            // A fixed target is used unless the ray hits something nearer on the way.
            if (FireAtObject!=null && (info.collider == null || info.distance > Vector2.Distance(FireAtObject.transform.position, transform.position)))
            {
                target = FireAtObject.transform.position;
            }
            else
            {
                target = info.point;
            }
            
            Vector2 newSize = RaySprite.ParentSprite.size;
            
            // Only the sprite's height changes; it is the distance to the target minus
            // DistanceFromCollision, so the ray stops that far short.
            newSize.y = (target - transform.position).magnitude-DistanceFromCollision;
            RaySprite.ParentSprite.size=newSize;
            if (HitObject!=null)
            {
                HitObject.SetActive(true);
                HitObject.transform.position = target;
            }
        }
        else
        {
            // With no hit and no aimed object, the marker is hidden but the sprite keeps its last
            // length.
            if (HitObject!=null)
            {
                HitObject.SetActive(false);
            }
        }
    }
}
