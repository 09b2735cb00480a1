/*
 * Keeps one menu source and one intro source active, picked by the current track's position in the
 * track list, and plays, fades or stops them. Fade runs as a coroutine whose handle FadeMenu and
 * ResetMenuVolume share, so only one fade runs at a time. UpdateActiveCapsule must run before the
 * start and fade calls, which have no effect while no source is chosen.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

// Music per track and mixer snapshots, on the base object (kept across scene loads)
public class SoundControl : MonoBehaviour
{
    private static SoundControl instance;

    public static SoundControl I
    {
        get
        {
            if (instance == null) { instance = new SoundControl(); }
            return instance;
        }
    }

    public AudioMixer Mixer;
    public AudioMixerSnapshot SnapshotMain;
    public AudioMixerSnapshot SnapshotPaused;

    // one entry per track, in BaseInfo.I.ListAllTracks order
    public List<AudioSource> MenuMusic = new List<AudioSource>();
    public List<AudioSource> IntroMusic = new List<AudioSource>();
    public float MenuVolume = 1f;

    public bool VibrationAllowed = true;

    AudioSource activeMenu;
    AudioSource activeIntro;
    IEnumerator fadeCoroutine;

    void Awake()
    {
        instance = this;
    }

    public void UpdateActiveCapsule()
    {
        // IndexOf gives -1 for a track that is not in the list, and Max turns that into the first
        // entry.
        int index = Mathf.Max(0, BaseInfo.I.ListAllTracks.IndexOf(BaseInfo.I.CurrentTrackInfo()));
        // A music list shorter than the track list leaves the source null.
        activeMenu = index < MenuMusic.Count ? MenuMusic[index] : null;
        activeIntro = index < IntroMusic.Count ? IntroMusic[index] : null;
    }

    public void StartMenu()
    {
        if (activeMenu != null && !activeMenu.isPlaying)
        {
            activeMenu.volume = MenuVolume;
            activeMenu.Play();
        }
    }

    public void FadeMenu(float seconds)
    {
        // Stopping the running fade first keeps two fades from writing the same volume.
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = Fade(activeMenu, seconds);
        StartCoroutine(fadeCoroutine);
    }

    IEnumerator Fade(AudioSource source, float seconds)
    {
        if (source != null)
        {
            float start = source.volume;
            float timer = 0;
            while (timer < seconds)
            {
                timer += Time.deltaTime;
                // For example, a 2 s fade from volume 1 is at 0.5 after 1 s; seconds of 0 skips
                // the loop and stops the source at once.
                source.volume = Mathf.Lerp(start, 0, timer / seconds);
                yield return null;
            }
            source.volume = 0;
            source.Stop();
        }
        // Cleared so that ResetMenuVolume can tell no fade is running.
        fadeCoroutine = null;
    }

    public void ResetMenuVolume()
    {
        // a fade cut short still ends with the menu music stopped
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
            if (activeMenu != null)
            {
                activeMenu.Stop();
            }
        }

        if (activeMenu != null)
        {
            activeMenu.volume = MenuVolume;
        }
    }

    public void StartIntro()
    {
        if (activeIntro != null)
        {
            activeIntro.Play();
        }
    }

    public void StopAll()
    {
        foreach (AudioSource source in MenuMusic)
        {
            if (source != null) source.Stop();
        }
        foreach (AudioSource source in IntroMusic)
        {
            if (source != null) source.Stop();
        }
    }
}
