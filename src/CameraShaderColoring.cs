/*
 * Camera post-process that draws each rendered frame through a shader whose brightness,
 * saturation, contrast, tint and ramp values come from a CameraShaderPreset. The material is
 * created on first use, receives the preset values every frame in OnRenderImage and is destroyed
 * in OnDisable. Update clamps the preset's fields into their allowed ranges, which changes the
 * shared preset object itself. Without a shader or preset the frame is copied through unchanged.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class CameraShaderColoring : MonoBehaviour {
	public Shader curShader;
	
	[Range(0.0f, 1.0f)]
	public float rampEnergyAmount;
	
	private Material curMaterial;
	
	public CameraShaderPreset preset;

	/// <summary>
	/// Created lazily and kept out of the scene and saved assets; OnDisable destroys it.
	/// </summary>
	Material material {
		get {
			if (curMaterial == null) {
				curMaterial = new Material(curShader);
				curMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			return curMaterial;
		}
	}

	void Start () {
		
		// Turns the effect off on hardware that cannot run the shader.
		if (curShader && !curShader.isSupported) {
			enabled = false;
		}
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		if (curShader != null && preset != null) {
			material.SetFloat("_BrightnessAmount", preset.brightnessAmount);
			material.SetFloat("_SaturationAmount", preset.saturationAmount);
			material.SetFloat("_ContrastAmount", preset.contrastAmount);
			material.SetFloat("_Red", preset.red);
			material.SetFloat ("_Green", preset.green);
			material.SetFloat ("_Blue", preset.blue);
			material.SetFloat("_RampEffectAmount", preset.rampAmount);
			material.SetTexture("_RampTex", preset.rampTex);
			material.SetFloat("_EnergyBrigtness", preset.energyBrightness);
			material.SetFloat("_EnergyContrast", preset.energyContrast);
			// This amount comes from the component itself, not from the preset, so each camera can
			// set it separately.
			material.SetFloat("_EnergyRampEffectAmount", rampEnergyAmount);
			material.SetTexture("_EnergyRampTex", preset.rampEnergyTex);
			Graphics.Blit (source, destination, material);
		} else {
			Graphics.Blit(source, destination);
		}
	}

	/// <summary>
	/// Keeps the values in the same ranges as their inspector sliders, even when scripts write
	/// them.
	/// </summary>
	void Update () {
		if (preset == null) return;
		preset.brightnessAmount = Mathf.Clamp (preset.brightnessAmount, 0.0f, 4.0f);
		preset.saturationAmount = Mathf.Clamp (preset.saturationAmount, 0.0f, 4.0f);
		preset.contrastAmount = Mathf.Clamp (preset.contrastAmount, 0.0f, 8.0f);
		preset.red = Mathf.Clamp (preset.red, 0f, 4f);
		preset.green = Mathf.Clamp (preset.green, 0f, 4f);
		preset.blue = Mathf.Clamp (preset.blue, 0f, 4f);
		rampEnergyAmount = Mathf.Clamp (rampEnergyAmount, 0.0f, 1.0f);
		preset.rampAmount = Mathf.Clamp (preset.rampAmount, 0.0f, 1.0f);
		preset.energyBrightness = Mathf.Clamp (preset.energyBrightness, -1.0f, 1.0f);
		preset.energyContrast = Mathf.Clamp (preset.energyContrast, 0.0f, 4.0f);
	}

	void OnDisable () {
		if(curMaterial) {
			DestroyImmediate(curMaterial);
		}
	}
}
