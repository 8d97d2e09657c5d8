// Stand-in for Unity's AudioSource and AudioClip (no registry serves UnityEngine): nothing sounds; plays are counted so a host can see them.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;

        // For the host (not Unity's API): how many times this source was asked to sound, and the last clip.
        [field: System.NonSerialized] public int playCount { get; private set; }
        [field: System.NonSerialized] public AudioClip lastPlayedClip { get; private set; }

        // Sounds end at once: nothing is ever playing.
        public bool isPlaying => false;

        public void Play() => Sound(clip);

        public void PlayOneShot(AudioClip oneShot) => Sound(oneShot);

        // Like Unity, a disabled or inactive source, or a missing clip, makes no sound.
        void Sound(AudioClip c)
        {
            if (c != null && enabled && gameObject.activeInHierarchy)
            {
                playCount++;
                lastPlayedClip = c;
            }
        }
    }
}
