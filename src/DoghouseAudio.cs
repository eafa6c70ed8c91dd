/*
 * Plays all game sound through three AudioSources: the one on this object for looping music and
 * one-shot effects, a child named "Hold Audio Source" for one looping held effect, and a child
 * named "Hold Audio Source 2" for looping ambience. Music and effect calls check the Global.Data
 * switches first, while ambience plays regardless of them. Each looping channel treats its current
 * clip as its state, so a repeat call with the same clip does nothing and the Stop methods reset
 * that clip to null. Effects, held effects and ambience get a per-clip gain from VolumeForClip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class DoghouseAudio : MonoBehaviour {
  /// <summary>
  /// Source on this object. Its clip carries the looping music, and PlaySfx layers one-shots on it
  /// with PlayOneShot, which leaves that clip in place.
  /// </summary>
  AudioSource audioSource;
  /// <summary>
  /// Child source for the single looping effect started by PlayAndHoldSfx. Its clip also marks
  /// which held effect is playing.
  /// </summary>
  AudioSource holdAudioSource1;
  /// <summary>
  /// Child source for looping ambience. Its clip likewise marks which ambience is playing.
  /// </summary>
  AudioSource holdAudioSource2;
  public AudioClip ingameMusic;
  public AudioClip titleMusic;
  public AudioClip sfxBeep;
  public AudioClip sfxBoneLand;
  public AudioClip sfxCatHiss;
  public AudioClip sfxClick1;
  public AudioClip sfxClick2;
  public AudioClip sfxClick3;
  public AudioClip sfxLift;
  public AudioClip sfxRalnozo;
  public AudioClip sfxSliding;
  public AudioClip sfxWoof;
  public AudioClip sfxChihuahuaBark;
  public AudioClip sfxChihuahuaBarks;
  public AudioClip sfxDobermannBark;
  public AudioClip sfxDoggoBark;
  public AudioClip sfxDoggoBarks;
  public AudioClip sfxPoodleBark;
  public AudioClip sfxPugBark;
  public AudioClip sfxPugBarks;
  public AudioClip sfxSaintBernardBark;
  public AudioClip sfxGrowl;
  public AudioClip sfxSleepSnore;
  public AudioClip sfxWalkStairs;
  public AudioClip sfxBall;
  public AudioClip sfxBoneOrStick;
  public AudioClip sfxDuck;
  public AudioClip sfxNewspaper;
  public AudioClip sfxSlipper;
  public AudioClip sfxTeddy;
  public AudioClip sfxDrumRoll;
  public AudioClip sfxGong;
  public AudioClip sfxTransitionIn;
  public AudioClip sfxTransitionOut;
  public AudioClip sfxAmbienceRain;
  public AudioClip sfxAmbienceNight;
  public AudioClip sfxWeightDrop;

  /// <summary>
  /// Resolves all three sources, so it must run before any Play or Stop call. transform.Find
  /// matches a direct child by name; if either child is renamed, Find returns null and the
  /// GetComponent call on it throws.
  /// </summary>
  void Awake() {
    audioSource = GetComponent<AudioSource>();
    holdAudioSource1 = transform.Find("Hold Audio Source").GetComponent<AudioSource>();
    holdAudioSource2 = transform.Find("Hold Audio Source 2").GetComponent<AudioSource>();
  }

  /// <summary>
  /// Returns early when music is disabled, so any track already playing keeps going. It also
  /// returns early when the clip is already assigned, so calling it again does not restart the
  /// track. StopMusic clears the clip so the same track can be started over.
  /// </summary>
  public void PlayMusic(AudioClip clip) {
    if (!Global.Data.musicEnabled) {
      return;
    }
    if (audioSource.clip == clip) {
      return;
    }
    audioSource.clip = clip;
    audioSource.loop = true;
    audioSource.volume = 0.8f;
    audioSource.Play();
  }

  public void StopMusic() {
    audioSource.Stop();
    audioSource.clip = null;
  }
  /// <summary>
  /// Scales the caller's volume by the clip's gain. For example, PlaySfx(sfxPugBark, 0.5f) passes
  /// 0.5 × 3.5 = 1.75 to PlayOneShot.
  /// </summary>
  public void PlaySfx(AudioClip clip, float volume = 1.0f) {
    if (!Global.Data.sfxEnabled) {
      return;
    }
    audioSource.PlayOneShot(clip, volume * VolumeForClip(clip));
  }

  /// <summary>
  /// Follows the same early-return rule as PlayMusic: the same clip is not restarted, and
  /// StopHoldingSfx must clear it before it can play from the start again.
  /// </summary>
  public void PlayAndHoldSfx(AudioClip clip) {
    if (!Global.Data.sfxEnabled) {
      return;
    }
    if (holdAudioSource1.clip == clip) {
      return;
    }
    holdAudioSource1.clip = clip;
    holdAudioSource1.volume = VolumeForClip(clip);
    holdAudioSource1.loop = true;
    holdAudioSource1.Play();
  }

  public void StopHoldingSfx() {
    holdAudioSource1.Stop();
    holdAudioSource1.clip = null;
  }

  /// <summary>
  /// Unlike the other play methods, this ignores the music and sfx settings. A null clip is skipped
  /// rather than silencing the current ambience.
  /// </summary>
  public void PlayAmbience(AudioClip clip) {
    if (clip == null) {
      return;
    }
    if (holdAudioSource2.clip == clip) {
      return;
    }
    holdAudioSource2.clip = clip;
    holdAudioSource2.volume = VolumeForClip(clip);
    holdAudioSource2.loop = true;
    holdAudioSource2.Play();
  }

  public void StopAmbience() {
    holdAudioSource2.Stop();
    holdAudioSource2.clip = null;
  }

  /// <summary>
  /// Looks up a gain by comparing clip references in order, and the first match wins. Clips not
  /// listed get 1.0.
  /// </summary>
  float VolumeForClip(AudioClip clip) {
    if (clip == sfxWoof) {
      return 1.8f;
    }
    if (clip == sfxChihuahuaBark) {
      return 6.5f;
    }
    if (clip == sfxDobermannBark) {
      return 6.0f;
    }
    if (clip == sfxDoggoBark) {
      return 5.0f;
    }
    if (clip == sfxPoodleBark) {
      return 4.0f;
    }
    if (clip == sfxPugBark) {
      return 3.5f;
    }
    if (clip == sfxSaintBernardBark) {
      return 5.0f;
    }
    if (clip == sfxBall) {
      return 3.0f;
    }
    if (clip == sfxBoneOrStick) {
      return 3.0f;
    }
    if (clip == sfxDuck) {
      return 3.0f;
    }
    if (clip == sfxNewspaper) {
      return 3.0f;
    }
    if (clip == sfxSlipper) {
      return 1.4f;
    }
    if (clip == sfxTeddy) {
      return 1.2f;
    }
    if (clip == sfxChihuahuaBarks) {
      return 2.3f;
    }
    if (clip == sfxPugBarks) {
      return 2.3f;
    }
    if (clip == sfxDoggoBarks) {
      return 2.3f;
    }
    if (clip == sfxGrowl) {
      return 2.0f;
    }
    if (clip == sfxSleepSnore) {
      return 4.0f;
    }
    if (clip == sfxWalkStairs) {
      return 8.0f;
    }
    if (clip == sfxLift) {
      return 1.2f;
    }
    if (clip == sfxDrumRoll) {
      return 3.0f;
    }
    if (clip == sfxGong) {
      return 3.0f;
    }
    if (clip == sfxWeightDrop) {
      return 5.0f;
    }
    if (clip == sfxAmbienceNight) {
      return 0.7f;
    }
    if (clip == sfxAmbienceRain) {
      return 4.0f;
    }
    return 1.0f;
  }
}
