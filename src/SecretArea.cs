/*
 * Fades the tilemap on this object out while tracked colliders are inside its trigger and back in
 * once they leave, writing the current color to the tilemap every frame.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class SecretArea : MonoBehaviour
{
    /*
     * Object references
     */
    private Tilemap SecretTilemap;
    private Color ActualColor;


    /*
     * Private values
     */
    private float Speed = 4f;
    /// <summary>
    /// Counts overlapping colliders on layer 11 rather than using a flag, so the area stays hidden
    /// until every one of them has left.
    /// </summary>
    public int IsInside;

    void Start()
    {
        SecretTilemap = GetComponent<Tilemap>();

        ActualColor = SecretTilemap.color;
        ActualColor.a = 1f;
        SecretTilemap.color = ActualColor;
    }

    void Update()
    {
        if(IsInside > 0)
        {
            // With Speed 4 the alpha moves by 4 per second, so a full fade takes 0.25 s; the
            // clamps keep it between 0 and 1.
            ActualColor.a -= Time.deltaTime * Speed;
            if(ActualColor.a < 0f)
            {
                ActualColor.a = 0f;
            }
        }
        else
        {
            ActualColor.a += Time.deltaTime * Speed;
            if(ActualColor.a > 1f)
            {
                ActualColor.a = 1f;
            }
        }
        SecretTilemap.color = ActualColor;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == 11)
        {
            IsInside++;
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.layer == 11)
        {
            IsInside--;
        }
    }

}
