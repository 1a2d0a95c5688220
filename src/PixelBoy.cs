/*
 * Pixelates the camera image by rendering it into a small point-filtered buffer h pixels tall,
 * then stretching that buffer back over the screen.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour {
	public int h = 64;
	private int w;


	protected void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		float r = (float)Camera.main.pixelWidth / (float)Camera.main.pixelHeight;
		// Width follows the screen aspect: h=64 on a 1920x1080 view gives 113.78, rounded to 114.
		w =  Mathf.RoundToInt(h * r);
		
	}
void  OnRenderImage ( RenderTexture source ,   RenderTexture destination )
{
    source.filterMode = FilterMode.Point;

    if ( w <= 1) w = 1;
    RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
    buffer.filterMode = FilterMode.Point;
    Graphics.Blit(source, buffer);
    Graphics.Blit(buffer, destination);
    RenderTexture.ReleaseTemporary(buffer);
}
}
