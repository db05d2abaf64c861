using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music and the sound effects at the volumes kept in DataManager. Clips are loaded by
/// name from Resources (Music/ and Sounds/); a missing clip leaves its source empty.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    public AudioSource musicSource;

    private readonly Dictionary<string, AudioSource> effectSources = new Dictionary<string, AudioSource>();
    private string currentTrack;

    public string CurrentTrack
    {
        get { return currentTrack; }
    }

    void Awake()
    {
        Instance = this;

        if (musicSource == null)
            musicSource = gameObject.AddComponent<AudioSource>();

        musicSource.loop = true;
    }

    /// <summary>
    /// Without restart, an effect that is still playing goes on instead of starting again.
    /// </summary>
    public void PlaySoundEffect(string name, bool restart = true)
    {
        AudioSource source;

        if (!effectSources.TryGetValue(name, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>("Sounds/" + name);
            effectSources[name] = source;
        }

        if (!restart && source.isPlaying)
            return;

        source.volume = DataManager.containedData.effectsVolume;
        source.Play();
    }

    /// <summary>
    /// Without restart, the track that is already playing goes on.
    /// </summary>
    public void PlayMusic(string track, bool restart)
    {
        if (!restart && track == currentTrack && musicSource.isPlaying)
            return;

        currentTrack = track;
        musicSource.clip = Resources.Load<AudioClip>("Music/" + track);
        musicSource.volume = DataManager.containedData.musicVolume;
        musicSource.Play();
    }
}
