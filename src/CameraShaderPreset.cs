/*
 * Holds colour-grading settings that CameraShaderColoring passes to its shader and clamps to the
 * ranges given by the Range attributes.
 */
using UnityEngine;

public class CameraShaderPreset : MonoBehaviour {

	[Range(0.0f, 4.0f)]
	public float brightnessAmount = 1;
	
	[Range(0.0f, 4.0f)]
	public float saturationAmount = 1;
	
	[Range(0.0f, 8.0f)]
	public float contrastAmount = 1;

	[Range(0.0f, 4.0f)]
	public float red = 1;

	[Range(0.0f, 4.0f)]
	public float green = 1;

	[Range(0.0f, 4.0f)]
	public float blue = 1;
	
	public Texture2D rampTex;
	
	[Range(0.0f, 1.0f)]
	public float rampAmount = 1;
	
	[Range(-1.0f, 1.0f)]
	public float energyBrightness;
	
	[Range(0.0f, 4.0f)]
	public float energyContrast = 1;
	
	public Texture2D rampEnergyTex;
	
	void Start () {
	}
	
	void Update () {
		
	}
}
