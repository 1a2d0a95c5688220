/*
 * Drives a camera that renders into its own point-filtered render texture, which is shown on a UI
 * RawImage. SetPixelCamera sizes the texture, camera, image and canvas together and picks an
 * outline material, using the Camera fetched in Awake. Update keeps the camera at the main
 * camera's position rounded on x and y.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PixelatedCamera : MonoBehaviour 
{
    private RenderTexture PixCamTexture;
    private Camera PixCam;
    public int PixelExtension = 4;
    public RawImage ImageTexture;
    public Canvas ImageCanvas;
    public RectTransform ImageTransform;
    public RectTransform CanvasTransform;

    public Material Outline3d;
    public Material Outline2d;
    
    void Awake()
    {
        PixCam = GetComponent<Camera>();
        
    }
    
    private void Update()
    {
        //get main camera pos
        Vector3 newPos = Camera.main.transform.position;
        // Rounding snaps x and y to whole world units, while z is copied unchanged.
        newPos.x = Mathf.Round(newPos.x);
        newPos.y = Mathf.Round(newPos.y);
        transform.position = newPos;
    }

    public void SetCustomShader(Material custom)
    {
        ImageTexture.material = custom;
    }

    public void SetPixelCamera(string name, int sizeX, int sizeY, int sorting, int mask, bool useDepth,int layer)
    {
        // Releases and destroys the previous texture before a new one is made, so calling this
        // again does not keep the old one in memory.
        if (PixCam.targetTexture != null)
        {
            PixCam.targetTexture.Release();
            Destroy(PixCam.targetTexture);
        }
        gameObject.name = name;
        // PixelExtension adds a margin to both sides: 320x180 with the default 4 becomes a 324x184
        // texture.
        PixCamTexture = new RenderTexture(sizeX+PixelExtension, sizeY+PixelExtension, 24, RenderTextureFormat.DefaultHDR);
        PixCamTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
        PixCamTexture.autoGenerateMips = false;
        PixCamTexture.filterMode = FilterMode.Point;
        PixCamTexture.name = name + "_texture";
        PixCamTexture.Create();
        PixCam.targetTexture = PixCamTexture;
        // Integer division: a height of 184 gives size 92, so one world unit spans one texture
        // pixel vertically; odd heights truncate.
        PixCam.orthographicSize = (sizeY+PixelExtension) / 2;
        PixCam.cullingMask = mask;
        if (useDepth)
        {
            PixCam.depthTextureMode = DepthTextureMode.Depth;
            ImageTexture.material = Outline3d;
        }
        else
        {
            PixCam.depthTextureMode = DepthTextureMode.None;
            // A level definition's 2D outline material, when present, takes priority over this
            // component's default.
            if (Player.Get().LevelDefinitionScript != null && Player.Get().LevelDefinitionScript.Outline2d != null)
            {
                ImageTexture.material = Player.Get().LevelDefinitionScript.Outline2d;
            }
            else
            {
                ImageTexture.material = Outline2d;
            }
        }
        ImageTexture.texture = PixCamTexture;
        ImageTransform.sizeDelta = new Vector2(sizeX+PixelExtension, sizeY+PixelExtension);
        ImageCanvas.sortingOrder = sorting;
        ImageCanvas.gameObject.layer = layer;
        // The canvas is sized to match the image so both cover the enlarged texture.
        CanvasTransform.sizeDelta = ImageTransform.sizeDelta;
        
    }
}
