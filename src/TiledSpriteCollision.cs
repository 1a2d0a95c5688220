/*
 * Fits a box collider, an edge collider, a sprite mask and a line renderer to the current size of
 * a tiled or sliced SpriteRenderer, so they follow the sprite as it is resized. Snap finds the
 * centre of the drawn sprite relative to the object from the sprite's pivot. It then optionally
 * rounds the size to a grid and applies per-side padding to each target that is assigned. Snap
 * runs on Awake and, thanks to ExecuteAlways, every frame in the editor. In play mode it runs
 * every frame only when UpdateEveryFrame is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

[ExecuteAlways]
public class TiledSpriteCollision : MonoBehaviour
{
    public SpriteRenderer ParentSprite;
    public BoxCollider2D BoxColliderToScale;
    public EdgeCollider2D EdgeColliderToScale;
    public SpriteMask SpriteMaskToScale;
    public LineRenderer LineToScale;
    public Vector2 MaskOriginalDimension;
    public float NineSliceSize;
    public int SnapSize = 0;
    //...........
    // x  y
    // . . \  x - left padding
    // .   .  y - top padding
    // .   . / x - right padding
    // ..... \ y - bottom padding
    //...........
    public Vector2 VerticalPadding;
    public Vector2 HorizontalPadding;
    public bool UpdateEveryFrame;

    private void Snap()
    {
        if (this.ParentSprite == null)
        {
            return;
        }
        if (this.ParentSprite.sprite == null)
        {
            return;
        }

        Vector2 targetSize = this.ParentSprite.size;
        // The pivot, as a fraction of the sprite rect, is mapped to -1..1 and scaled by minus half
        // the drawn size to give the sprite centre. For example, a bottom-centre pivot (0.5, 0) on
        // a 4 by 2 sprite becomes (0, -1) and then (0, 1), so the centre is one unit above the
        // pivot.
        Vector2 pivotPos = new Vector2(this.ParentSprite.sprite.pivot.x / this.ParentSprite.sprite.rect.width, this.ParentSprite.sprite.pivot.y / this.ParentSprite.sprite.rect.height);
        pivotPos = 2 * pivotPos - Vector2.one; // normalize to -1 - 1
        pivotPos = -this.ParentSprite.size / 2 * pivotPos;

        // Rounds to the nearest multiple: 5.4 with SnapSize 2 gives 2.7, which rounds to 3, giving
        // 6. The centre above still uses the unsnapped sprite size.
        if (this.SnapSize > 0)
        {
            targetSize.x = Mathf.Round(targetSize.x / this.SnapSize) * this.SnapSize;
            targetSize.y = Mathf.Round(targetSize.y / this.SnapSize) * this.SnapSize;
        }

        if (this.BoxColliderToScale != null)
        {
            // VerticalPadding.x is the top and .y the bottom, while HorizontalPadding.x is the
            // left and .y the right. The height here also loses NineSliceSize, whereas the edge
            // collider and the line use only the padding.
            this.BoxColliderToScale.size = new Vector2(targetSize.x - this.HorizontalPadding.x - this.HorizontalPadding.y, targetSize.y - this.NineSliceSize - this.VerticalPadding.x - this.VerticalPadding.y);
            // Shifts the centre by half the difference of opposite paddings. For example, left 1
            // and right 0 moves it 0.5 right, and top 1 and bottom 0 moves it 0.5 down.
            this.BoxColliderToScale.offset = pivotPos + Vector2.right * (this.HorizontalPadding.x - this.HorizontalPadding.y) / 2 + Vector2.down * (this.VerticalPadding.x - this.VerticalPadding.y) / 2;
        }

        if (this.EdgeColliderToScale != null)
        {
            List<Vector2> vertices = new List<Vector2>();
            // Only the top edge is built: one segment from the padded top-left corner to the
            // padded top-right corner.
            vertices.Add(new Vector2(pivotPos.x - targetSize.x / 2 + this.HorizontalPadding.x, pivotPos.y + targetSize.y / 2 - this.VerticalPadding.x));
            vertices.Add(new Vector2(pivotPos.x + targetSize.x / 2 - this.HorizontalPadding.y, pivotPos.y + targetSize.y / 2 - this.VerticalPadding.x));
            this.EdgeColliderToScale.SetPoints(vertices);
        }

        if (this.SpriteMaskToScale != null)
        {
            // The mask is scaled rather than resized, so the padded size is divided by
            // MaskOriginalDimension, the mask's size at scale 1.
            this.SpriteMaskToScale.transform.localScale = new Vector2((targetSize.x - this.HorizontalPadding.x - this.HorizontalPadding.y) / this.MaskOriginalDimension.x, (targetSize.y - this.NineSliceSize - this.VerticalPadding.x - this.VerticalPadding.y) / MaskOriginalDimension.y);
            this.SpriteMaskToScale.transform.localPosition = pivotPos + Vector2.right * (this.HorizontalPadding.x - this.HorizontalPadding.y) / 2 + Vector2.down * (this.VerticalPadding.x - this.VerticalPadding.y) / 2;
        }

        if (this.LineToScale != null)
        {
            // The corners are set in the order top-left, top-right, bottom-right, bottom-left.
            Vector3[] lineVerts = new Vector3[4];
            lineVerts[0] = new Vector3(pivotPos.x - targetSize.x / 2 + this.HorizontalPadding.x, pivotPos.y + targetSize.y / 2 - this.VerticalPadding.x, 0f);
            lineVerts[1] = new Vector3(pivotPos.x + targetSize.x / 2 - this.HorizontalPadding.y, pivotPos.y + targetSize.y / 2 - this.VerticalPadding.x, 0f);
            lineVerts[2] = new Vector3(pivotPos.x + targetSize.x / 2 - this.HorizontalPadding.y, pivotPos.y - targetSize.y / 2 + this.VerticalPadding.y, 0f);
            lineVerts[3] = new Vector3(pivotPos.x - targetSize.x / 2 + this.HorizontalPadding.x, pivotPos.y - targetSize.y / 2 + this.VerticalPadding.y, 0f);
            this.LineToScale.positionCount = lineVerts.Length;
            this.LineToScale.SetPositions(lineVerts);
        }
    }

    private void Awake()
    {
        this.Snap();
    }

    private void Update()
    {
        // Outside play mode Snap runs every frame, so editor changes to the sprite show at once.
        if (this.UpdateEveryFrame || !Application.isPlaying)
        {
            Snap();
        }
    }
}
