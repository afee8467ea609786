using UnityEngine;

/// <summary>
/// Plays the level's music on its AudioSource; volumes are relative to the source's own.
/// </summary>
public class MusicManager : MonoBehaviour
{
    AudioSource audioSource;
    float baseVolume;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        baseVolume = audioSource.volume;
    }

    public void PlayMusic(AudioClip clip)
    {
        audioSource.clip = clip;
        audioSource.Play();
    }

    public void StopMusic()
    {
        audioSource.Stop();
    }

    public void SetRelativeVolume(float relativeVolume)
    {
        audioSource.volume = relativeVolume * baseVolume;
    }
}
