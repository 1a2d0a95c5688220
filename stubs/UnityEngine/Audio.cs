// Stand-in for Unity's AudioSource, AudioClip and AudioReverbZone: keeps values, plays nothing.
namespace UnityEngine
{
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // This always gives all zeros; Unity fills samples from the playing audio.
            System.Array.Clear(samples, 0, samples.Length);
        }
    }

    public class AudioReverbZone : Behaviour { }
}
