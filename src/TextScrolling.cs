/*
 * Scrolls Subtitles from right to left in a loop lasting ScrollingTime seconds, using the text
 * width measured at Start.
 */
using UnityEngine;

public class TextScrolling : MonoBehaviour
{
    public TMPro.TextMeshPro Subtitles;
    public float ScreenSizeShift = 100f;
    public float EndSpace = 50f;
    public float ScrollingTime = 10f;
    private float TextLength;
    private float ActualTime;
    private float InitialPosition;

    private void Start()
    {
        this.InitialPosition = Subtitles.transform.position.x;
        this.TextLength = Subtitles.preferredWidth;
        this.ActualTime = 0f;
    }

    private void Update()
    {
        this.ActualTime += Time.deltaTime;
        if (this.ActualTime > this.ScrollingTime)
        {
            this.ActualTime -= this.ScrollingTime;
        }
        Vector3 pos = this.Subtitles.transform.position;
        // For example, with a shift of 100, an end space of 50, a width of 300 and a start x of 0,
        // x falls from 100 to -350 over one loop and then jumps back.
        pos.x = this.ScreenSizeShift + this.InitialPosition - Mathf.Lerp(0f, this.TextLength + this.ScreenSizeShift + this.EndSpace, this.ActualTime / this.ScrollingTime);
        this.Subtitles.transform.position = pos;
    }
}
