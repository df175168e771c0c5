/*
 * Plays a named clip through the AudioSource on the same object, with Awake storing the instance;
 * a name matching no clip makes First throw InvalidOperationException.
 */
using System.Linq;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public AudioClip[] clips;

    void Awake() {
        instance = this;
    }

    public void playSound(string name, float volume, bool loop) {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = clips.First(clip => clip.name == name);
        source.volume = volume;
        source.loop = loop;
        source.Play();
    }
}
