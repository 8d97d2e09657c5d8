/*
 * Plays the attached AudioSource's clip one-shot at a random pitch from 0.7 to 1.3, rerolled on
 * Awake and before each play.
 */
using UnityEngine;

[System.Serializable]
public class scriptAudioPitchShifter : MonoBehaviour
{
    /* ATTRIBUTES */
    private AudioSource myAudio;

    /* FUNCTIONS */
    public virtual void Main() { }

    public virtual void Awake()
    {
        myAudio = GetComponent<AudioSource>();
        RandomizePitch();
    }
    public virtual void RandomizePitch() { myAudio.pitch = Random.Range(0.7f, 1.3f); }
    public virtual void Play() { RandomizePitch(); myAudio.PlayOneShot(myAudio.clip); }
    /// <summary>
    /// Replaces the stored clip, so later parameterless plays reuse it.
    /// </summary>
    public virtual void Play(AudioClip clip) { myAudio.clip = clip; Play(); }
}
