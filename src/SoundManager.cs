/*
 * Keeps one looping music source and a pool of effect sources on a single GameObject, which
 * Initialize creates after destroying any earlier one. PlaySFX takes a source from freeSources or
 * adds a new one, and records it with its tag in playingSounds. AdvanceTime and MuteSoundsWithTag
 * hand ended or tagged entries back to the pool through Release. The mute flags and the music
 * pitch are static, so they survive Initialize and are applied to each source as it starts. Until
 * Initialize has run, PlayMusic and PlaySFX return without playing anything.
 */
using System.Collections.Generic;
using UnityEngine;
using datas;

/// <summary>
/// Plays the music and the sound effects on AudioSources of one "SoundManager" GameObject.
/// Sound effects can carry a tag so that they can be silenced together.
/// </summary>
public static class SoundManager
{
    #region Properties
    /// <summary>
    /// Writing this field directly reaches the music source only at the next PlayMusic or
    /// Initialize; SetMusicPitch applies it at once.
    /// </summary>
    public static float musicPitch = 1f;

    private static GameObject gameObject;
    private static AudioSource musicSource;
    /// <summary>
    /// Each effect source added to the GameObject sits in exactly one of these two lists: here
    /// while its clip plays, in freeSources while it waits to be reused.
    /// </summary>
    private static List<AudioData> playingSounds = new List<AudioData>();
    private static List<AudioSource> freeSources = new List<AudioSource>();

    private static bool isSoundMuted;
    private static bool isMusicMuted;
    #endregion

    #region Initialize
    public static void Initialize()
    {
        if (gameObject != null)
        {
            // Destroy takes effect at the end of the frame, but both lists are cleared below, so
            // the old sources are never reused.
            Object.Destroy(gameObject);
        }

        gameObject = new GameObject("SoundManager");

        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.pitch = musicPitch;
        musicSource.mute = isMusicMuted;

        playingSounds.Clear();
        freeSources.Clear();
    }
    #endregion

    #region Music
    public static void PlayMusic(AudioClip clip)
    {
        if (musicSource == null)
        {
            return;
        }

        // Stop and Play start the clip from its beginning, even when it is the clip already
        // playing; SwitchMusic keeps the position.
        musicSource.Stop();
        musicSource.clip = clip;
        musicSource.loop = true;
        musicSource.pitch = musicPitch;
        musicSource.mute = isMusicMuted;

        // A null clip leaves the music stopped with no clip set.
        if (clip != null)
        {
            musicSource.Play();
        }
    }

    // plays another clip from the position the current music has reached, so that the beat goes on
    public static void SwitchMusic(AudioClip clip)
    {
        // Asking for the clip already set returns here, so the music is not restarted.
        if (musicSource == null || musicSource.clip == clip)
        {
            return;
        }

        float time = musicSource.isPlaying ? musicSource.time : 0f;

        PlayMusic(clip);

        // Example: the old music is at 37.5 s and the new clip is 30 s long; 37.5 is not below 30,
        // so the new clip starts from 0.
        if (clip != null && time < clip.length)
        {
            musicSource.time = time;
        }
    }

    public static void MusicJumpToSeconds(float seconds)
    {
        // The time must be below the clip length: for a 120 s clip, 120 is ignored and 119.9 is
        // accepted.
        if (musicSource == null || musicSource.clip == null || seconds < 0 || seconds >= musicSource.clip.length)
        {
            return;
        }

        musicSource.time = seconds;
    }

    public static void SetMusicPitch(float pitch)
    {
        musicPitch = pitch;

        if (musicSource != null)
        {
            musicSource.pitch = pitch;
        }
    }
    #endregion

    #region Mute
    public static void SetMute(bool isSoundMuted, bool isMusicMuted)
    {
        SoundManager.isSoundMuted = isSoundMuted;
        SoundManager.isMusicMuted = isMusicMuted;

        if (musicSource != null)
        {
            musicSource.mute = isMusicMuted;
        }

        // Pooled free sources are not updated here; PlaySFX sets their mute when it reuses them.
        for (int i = 0; i < playingSounds.Count; i++)
        {
            playingSounds[i].source.mute = isSoundMuted;
        }
    }

    // silences the playing sound effects that carry the tag: they stop and their sources are freed
    public static void MuteSoundsWithTag(string tag)
    {
        // The loop runs backwards because Release removes index i. Going forwards would skip the
        // entry that shifts into i.
        for (int i = playingSounds.Count - 1; i >= 0; i--)
        {
            AudioData sound = playingSounds[i];
            // A null tag matches only the sounds played without a tag.
            if (sound.tag == tag)
            {
                sound.source.Stop();
                Release(i);
            }
        }
    }
    #endregion

    #region Sound Effects
    public static void PlaySFX(AudioClip clip, float volume = 1f, string tag = null)
    {
        if (gameObject == null || clip == null)
        {
            return;
        }

        AudioSource source;
        if (freeSources.Count > 0)
        {
            // Taking the last entry means RemoveAt has nothing to shift.
            source = freeSources[freeSources.Count - 1];
            freeSources.RemoveAt(freeSources.Count - 1);
        }
        else
        {
            source = gameObject.AddComponent<AudioSource>();
        }

        source.clip = clip;
        source.volume = volume;
        // Every setting is written again because a pooled source keeps whatever the previous sound
        // left on it.
        source.pitch = 1f;
        source.loop = false;
        source.mute = isSoundMuted;
        source.Play();

        AudioData sound = new AudioData(clip);
        sound.source = source;
        sound.tag = tag;
        playingSounds.Add(sound);
    }

    // frees the sources of the sound effects that have ended
    public static void AdvanceTime(float dt)
    {
        // Backwards for the same reason as in MuteSoundsWithTag; an entry is released once its
        // HasEnded returns true.
        for (int i = playingSounds.Count - 1; i >= 0; i--)
        {
            if (playingSounds[i].HasEnded())
            {
                Release(i);
            }
        }
    }

    private static void Release(int index)
    {
        // The source must be read before RemoveAt drops its entry.
        AudioSource source = playingSounds[index].source;
        source.clip = null;
        freeSources.Add(source);
        playingSounds.RemoveAt(index);
    }
    #endregion
}
