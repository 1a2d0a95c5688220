/*
 * Makes one tiled or sliced SpriteRenderer take its width, height or both from another, minus
 * per-side padding, and places it at a chosen point of the parent sprite. Snap runs at Awake and
 * every editor frame outside play mode. In play mode it runs in LateUpdate only when UpdateAlways
 * is set.
 */
using UnityEngine;

[ExecuteAlways]
public class TiledSpriteInheritSize : MonoBehaviour
{
    public SpriteRenderer ParentSprite;
    public SpriteRenderer SpriteToSetSize;
    public Vector2 PivotPos;
    public bool InheritXSize;
    public bool InheritYSize;
    public Vector2 PosShift;
    public Vector2 RelativeShift = Vector2.zero;
    //...........
    // x  y
    // . . \  x - left padding
    // .   .  y - top padding
    // .   . / x - right padding
    // ..... \ y - bottom padding
    //...........
    public Vector2 VerticalPadding;
    public Vector2 HorizontalPadding;
    public bool UpdateAlways;

    private void Snap()
    {
        if (this.ParentSprite == null || this.SpriteToSetSize == null)
        {
            return;
        }
        if (this.ParentSprite.sprite == null || this.SpriteToSetSize.sprite == null)
        {
            return;
        }
        // Sprite size only applies outside Simple draw mode, so nothing changes if either sprite
        // uses Simple.
        if (this.ParentSprite.drawMode == SpriteDrawMode.Simple || this.SpriteToSetSize.drawMode == SpriteDrawMode.Simple)
        {
            // does not work
            return;
        }

        Vector2 targetSize = this.ParentSprite.size;
        Vector2 pivotPos = Vector2.zero;
        // PivotPos is a fraction of the parent size measured from its left or bottom edge: 0 is
        // that edge, 0.5 the centre and 1 the opposite edge. Values outside 0..1 reach beyond the
        // sprite; for example, 1 on a width of 4 gives x = 2.
        pivotPos.x = Mathf.LerpUnclamped(-targetSize.x / 2f, targetSize.x / 2f, PivotPos.x);
        pivotPos.y = Mathf.LerpUnclamped(-targetSize.y / 2f, targetSize.y / 2f, PivotPos.y);

        float sizeToSetX = this.SpriteToSetSize.size.x;
        float sizeToSetY = this.SpriteToSetSize.size.y;

        // An axis that is not inherited keeps the sprite's current size on that axis.
        if (this.InheritXSize)
        {
            sizeToSetX = targetSize.x - this.HorizontalPadding.x - this.HorizontalPadding.y;
        }
        if (this.InheritYSize)
        {
            sizeToSetY = targetSize.y - this.VerticalPadding.x - this.VerticalPadding.y;
        }

        this.SpriteToSetSize.size = new Vector2(sizeToSetX, sizeToSetY);
        // The offsets add up: the padding shift, the fixed PosShift, and RelativeShift multiplied
        // per axis by the parent size. For example, a RelativeShift of (0.5, 0) on a 4 by 2 parent
        // adds (2, 0).
        this.SpriteToSetSize.transform.localPosition = pivotPos + Vector2.right * (this.HorizontalPadding.x - this.HorizontalPadding.y) / 2 + Vector2.down * (this.VerticalPadding.x - this.VerticalPadding.y) / 2 + PosShift + this.RelativeShift * targetSize;
    }

    private void Awake()
    {
        this.Snap();
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            Snap();
        }
    }

    private void LateUpdate()
    {
        if (Application.isPlaying && UpdateAlways)
        {
            Snap();
        }
    }
}
