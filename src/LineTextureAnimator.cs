/*
 * Flips a LineRenderer's main texture through the textures of the current state, once around per
 * LoopTime. States are found by their State number, not by array position. SetLineAnimState
 * changes the state and restarts from its first texture.
 */
using UnityEngine;

public class LineTextureAnimator : MonoBehaviour
{
    [System.Serializable]
    public class TextureState
    {
        public int State;
        public Texture[] Textures;
    }

    public LineRenderer MyLine;
    public float LoopTime;

    public int CurrentState = 0;
    public int CurrentTextureIndex = 0;

    public TextureState[] States;

    float ActualTime = 0;

    // Start is called before the first frame update
    void Start()
    {
        if (States.Length == 0) return;
        CurrentState = States[0].State;

        // A random phase within the first frame keeps several lines from changing textures in
        // step.
        ActualTime = Random.Range(0, LoopTime / States[GetIndex(CurrentState)].Textures.Length);
    }

    // Update is called once per frame
    void Update()
    {
        if (States.Length == 0 || MyLine == null) return;

        int index = GetIndex(CurrentState);

        if (States[index].Textures.Length == 0) return;
        ActualTime += Time.deltaTime;
        // Each texture lasts LoopTime divided by the texture count, so LoopTime 1 with four
        // textures switches every 0.25 s. Subtracting keeps the leftover time.
        if (ActualTime > LoopTime / States[index].Textures.Length)
        {
            ActualTime -= LoopTime / States[index].Textures.Length;
            CurrentTextureIndex++;

            if (CurrentTextureIndex >= States[index].Textures.Length)
            {
                CurrentTextureIndex = 0;
            }

            MyLine.material.SetTexture("_MainTex", States[index].Textures[CurrentTextureIndex]);
        }
    }

    /// <summary>
    /// Returns the array position of the first state with that number, or -1 if none matches.
    /// </summary>
    int GetIndex(int searchedIndex)
    {
        int index = -1;
        for (int i = 0; i < States.Length; i++)
        {
            if (States[i].State == searchedIndex)
            {
                index = i;
                return index;
            }
        }

        return index;
    }

    public void SetLineAnimState(int newState)
    {
        CurrentState = newState;
        CurrentTextureIndex = 0;
        ActualTime = 0;
        int index = GetIndex(CurrentState);

        // The new state must exist and have at least one texture.
        MyLine.material.SetTexture("_MainTex", States[index].Textures[CurrentTextureIndex]);
    }
}
