/*
 * Scrolls the textures of the LineRenderer's materials. Start sets each material's tiling from the
 * matching MaterialProps entry. Update shifts its offset by ShiftSpeed per second and wraps it
 * back into 0..1. Materials beyond the props array are left untouched.
 */
using UnityEngine;

public class LineUvShift : MonoBehaviour
{
    [System.Serializable]
    public class MaterialProps
    {
        public Vector2 Scale = Vector2.one;
        public Vector2 ShiftSpeed = Vector2.zero;
    }

    LineRenderer Line;
    public MaterialProps[] Materials;

    // Start is called before the first frame update
    void Start()
    {
        Line = GetComponent<LineRenderer>();

        for (int i = 0; i < Line.materials.Length; i++)
        {
            if (i < Materials.Length)
            {
                Line.materials[i].mainTextureScale = Materials[i].Scale;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < Line.materials.Length; i++)
        {
            if (i < Materials.Length)
            {
                Vector2 offset = Line.materials[i].mainTextureOffset;
                // A positive speed moves the offset downward. Starting at 0.05, a step of 0.1
                // gives -0.05, which wraps to 0.95.
                offset -= Materials[i].ShiftSpeed * Time.deltaTime;

                // Each axis is wrapped by at most one unit per frame.
                if (offset.x < 0)
                {
                    offset.x += 1;
                }

                if (offset.x > 1)
                {
                    offset.x -= 1;
                }

                if (offset.y < 0)
                {
                    offset.y += 1;
                }

                if (offset.y > 1)
                {
                    offset.y -= 1;
                }

                Line.materials[i].mainTextureOffset = offset;
            }
        }
    }
}
