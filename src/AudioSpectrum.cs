/*
 * Samples the current music's spectrum each frame into 512 bins, folds them into 8 bands and
 * smooths those into a slowly falling buffer that other components read by band index. One
 * instance is kept in Instance and survives scene loads, and nothing updates while no music is
 * playing.
 */
using UnityEngine;

public class AudioSpectrum : MonoBehaviour
{
    public static AudioSpectrum Instance { get; set; }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        Instance = this;
    }

    private void Update()
    {
        if (MusicJukebox.Get().CurrentMusicInstance == null)
        {
            return;
        }
        GetSpectrum();
        GetBands();
        GetBandBuffer();
    }

    private float[] Spectrum = new float[512];
    private float[] Band = new float[8];
    private float[] BandBuffer = new float[8];
    private float[] BufferDecrease = new float[8];

    private void GetSpectrum()
    {
        MusicJukebox.Get().CurrentMusicInstance.GetSpectrumData(Spectrum, 0, FFTWindow.Blackman);
    }

    private void GetBands()
    {
        int count = 0;
        for (int i = 0; i < 8; i++)
        {
            float average = 0;
            // Band i reads 2^(i+1) bins, 2 up to 256, and band 7 takes 2 more, so all 512 bins are
            // used.
            int sampleCount = (int)Mathf.Pow(2, i) * 2;
            if (i == 7)
            {
                sampleCount += 2;
            }
            for (int j = 0; j < sampleCount; j++)
            {
                // Each bin is weighted by its index plus one; count runs across all bands, so the
                // division uses every bin read so far.
                average += Spectrum[count] * (count + 1);
                count++;
            }
            average /= count;
            Band[i] = average * 10;
        }
    }

    private void GetBandBuffer()
    {
        for (int i = 0; i < 8; i++)
        {
            // A higher band snaps the buffer up and resets its fall step; otherwise the step grows
            // 20% per frame: 0.005, 0.006, 0.0072.
            if (Band[i] > BandBuffer[i])
            {
                BandBuffer[i] = Band[i];
                BufferDecrease[i] = 0.005f;
            }
            else
            {
                if (Band[i] < BandBuffer[i])
                {
                    BandBuffer[i] -= BufferDecrease[i];
                    BufferDecrease[i] *= 1.2f;
                }
            }
        }
    }

    public float GetOneBand(int index)
    {
        if(index < 0 || index > 7)
        {
            return -1;
        }
        return BandBuffer[index];
    }
}
