/*
 * Builds a level caption from one LetterAnimator per character under the layout object and reveals
 * the letters in string order. The first letter appears after InitialDelay, and each later one
 * DelayBetweenLetters after the previous.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class LevelTitleAnimation : MonoBehaviour
{
    public LetterAnimator LetterPrefab;
    public GameObject LevelNameLayout;
    private LetterAnimator[] LetterInstance;

    public float InitialDelay = 0;
    public float DelayBetweenLetters;

    public void DisplayLevelName(string name)
    {
        // An earlier caption still animating stops, so it never reaches the new letters.
        StopAllCoroutines();
        if (LetterInstance != null)
        {
            for (int i = 0; i < LetterInstance.Length; i++)
            {
                // Only letters that are still active are destroyed. Inactive ones remain under the
                // layout.
                if (LetterInstance[i].gameObject.activeSelf)
                {
                    Destroy(LetterInstance[i].gameObject);
                }
            }
        }

        // Every character gets its own instance, spaces included.
        LetterInstance = new LetterAnimator[name.Length];
        for (int i = 0; i < name.Length; i++)
        {
            LetterInstance[i] = Instantiate(LetterPrefab, LevelNameLayout.transform);
            LetterInstance[i].Letter.text = name.Substring(i, 1);

            if (LetterInstance[i].Letter.text == "")
            {
                LetterInstance[i].Letter.text = " ";
            }
        }

        // The reveal runs as a coroutine so that each letter can wait its turn.
        StartCoroutine(AnimateCaption(LetterInstance));
    }

    IEnumerator AnimateCaption(LetterAnimator[] letter)
    {
        yield return new WaitForSeconds(InitialDelay);
        for (int i = 0; i < letter.Length; i++)
        {
            LetterInstance[i].ShowLetter();
            yield return new WaitForSeconds(DelayBetweenLetters);
        }
    }
}
