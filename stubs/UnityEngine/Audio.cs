// Stand-in for Unity's AudioSource and AudioClip (no registry serves UnityEngine): plays are recorded, nothing sounds.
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
        // How often it was played: the record of what would have sounded.
        public int plays;

        public void Play() => plays++;

        public void PlayOneShot(AudioClip oneShot) => plays++;
    }
}
