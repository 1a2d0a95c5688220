/*
 * Animates a SpriteRenderer by cycling through every sprite loaded from Resources under the name
 * of the current sprite's texture, spending LoopingTime on one full cycle. It also runs in the
 * editor, but frames only advance in play mode. The sprite list is reloaded when it is empty or
 * when the renderer's sprite belongs to another texture.
 */
using UnityEngine;

[ExecuteAlways]
public class LoopedTileAnimation : MonoBehaviour
{
    private SpriteRenderer MySpriteRenderer;
    public Sprite[] MySprites;

    public float LoopingTime = 1;
    public double actualTime = 0;
    public int actualSpriteIndex = 0;
    public Texture2D MyTexture;

    public bool RandomStart = false;

    Sprite[] GetSprites()
    {
        MySpriteRenderer = GetComponent<SpriteRenderer>();
        if (MySpriteRenderer == null) return null;

        Sprite s = MySpriteRenderer.sprite;
        if (s == null) return null;

        MyTexture = s.texture;

        // The texture's name is used as a Resources path, so the asset must live in a Resources
        // folder under that name.
        MySprites = Resources.LoadAll<Sprite>(MyTexture.name);

        if (MySprites.Length == 0)
        {
            Helper.Log("No Sprites");
            return null;
        }
        if (RandomStart)
        {
            // The upper bound is exclusive for ints, so any sprite can be the start.
            actualSpriteIndex = Random.Range(0, MySprites.Length);
        }
        else
        {
            actualSpriteIndex = 0;
        }

        return MySprites;
    }

    private void OnEnable()
    {
        // A random start index only shows once the next frame advances. Until then the renderer
        // keeps its current sprite.
        GetSprites();
        actualTime = 0;
    }

    bool IsNextFrame()
    {
        if (Application.isPlaying)
        {
            actualTime += Time.deltaTime;
            // Each sprite lasts LoopingTime divided by the sprite count, so 1 s over 8 sprites
            // switches every 0.125 s.
            if (actualTime >= (LoopingTime / MySprites.Length))
            {
                actualTime -= (LoopingTime / MySprites.Length);
                return true;
            }
            return false;
        }
        else
        {
            return false;
        }
    }

    void CheckFrame()
    {
        // The list is reloaded when it is empty or when the renderer's sprite has moved to another
        // texture. Frames are skipped while no sprites can be found.
        if (MySprites.Length == 0 || MyTexture != MySpriteRenderer.sprite.texture)
        {
            if (GetSprites() == null)
                return;
        }

        if (IsNextFrame())
        {
            actualSpriteIndex++;

            if (actualSpriteIndex >= MySprites.Length)
            {
                actualSpriteIndex = 0;
            }

            MySpriteRenderer.sprite = MySprites[actualSpriteIndex];
        }
    }

    // Update is called once per frame
    void Update()
    {
            CheckFrame();

    }
}
