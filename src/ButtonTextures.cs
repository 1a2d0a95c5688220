/*
 * Holds button sprites and prefabs for tutorial key and button prompts.
 */
using UnityEngine;

public class ButtonTextures : MonoBehaviour
{
	public Sprite[] Variants;
	public TutorialElementImage ButtonImagePrefab;
	public TutorialElementText KeyTextPrefab;
	public TutorialElementText ButtonTextPrefab;
}
