/*
 * Plays a timed script of dialogue and movement for a set of Npc objects. Each Sequence entry
 * fires once when the time since Start reaches its Delay. An entry can show a literal sentence, or
 * one looked up by SentenceID, above the Npc chosen by CharacterId. It can also hide the bubble,
 * walk that Npc to a target object, and turn it left or right. ResetAnimation clears the launched
 * flags and the clock.
 */
using System;
using UnityEngine;

public class TalkingSequence : MonoBehaviour
{
    private float ActualTime;
    public Npc[] NpcCharacter;
    public TalkingSequence.Animation[] Sequence;

    private void Start()
    {
        this.ResetAnimation();
    }

    private void Update()
    {
        this.ActualTime += Time.deltaTime;
        for (int i = 0; i < this.Sequence.Length; i++)
        {
            // Entries need not be sorted. Every frame scans all of them, and WasLaunched keeps any
            // entry from firing twice.
            if (this.ActualTime >= this.Sequence[i].Delay && !this.Sequence[i].WasLaunched)
            {
                this.Sequence[i].WasLaunched = true;
                // A literal Sentence is shown only when SentenceID is empty. If both are set, only
                // SentenceID is shown.
                if (this.Sequence[i].CharacterId >= 0 && this.Sequence[i].Sentence != "" && this.Sequence[i].SentenceID == "")
                {
                    Main.Get().BubbleManagerInstance.CanSkip = false;
                    Main.Get().BubbleManagerInstance.ShowBubble(
                        this.Sequence[i].Sentence,
                        this.NpcCharacter[this.Sequence[i].CharacterId].transform,
                        true,
                        false,
                        1,
                        false
                    );
                }

                if (this.Sequence[i].CharacterId >= 0 && this.Sequence[i].SentenceID != "")
                {
                    Main.Get().BubbleManagerInstance.CanSkip = false;
                    Main.Get().BubbleManagerInstance.ShowBubbleID(
                        this.Sequence[i].SentenceID,
                        this.NpcCharacter[this.Sequence[i].CharacterId].transform,
                        true,
                        false,
                        1,
                        false
                    );
                }

                // HideBubble runs after any show in the same entry, so an entry that both shows
                // and hides ends with the bubble hidden.
                if (this.Sequence[i].HideBubble)
                {
                    Main.Get().BubbleManagerInstance.HideBubble();
                }
                if (this.Sequence[i].WalkTo != null && this.Sequence[i].CharacterId >= 0)
                {
                    this.NpcCharacter[this.Sequence[i].CharacterId].WalkToPosition(
                        this.Sequence[i].WalkTo.transform.position
                    );
                }
                // RotateToLeft takes precedence when both rotation flags are set.
                if (this.Sequence[i].RotateToLeft && this.Sequence[i].CharacterId >= 0)
                {
                    this.NpcCharacter[this.Sequence[i].CharacterId].SwitchPosition(true);
                }
                else if (this.Sequence[i].RotateToRight && this.Sequence[i].CharacterId >= 0)
                {
                    this.NpcCharacter[this.Sequence[i].CharacterId].SwitchPosition(false);
                }
            }
        }
    }

    private void ResetAnimation()
    {
        for (int i = 0; i < this.Sequence.Length; i++)
        {
            this.Sequence[i].WasLaunched = false;
        }
        this.ActualTime = 0f;
    }

    [Serializable]
    public class Animation
    {
        public float Delay;
        public string Sentence;
        public string SentenceID;
        /// <summary>
        /// The default of -1 targets no Npc, so for such an entry only HideBubble has any effect.
        /// </summary>
        public int CharacterId = -1;
        public bool HideBubble;
        public bool RotateToLeft;
        public bool RotateToRight;
        public GameObject WalkTo;
        [HideInInspector]
        public bool WasLaunched;
    }
}
