// Stand-in of NGUI: UISpriteAnimation, UIPlaySound, NGUITools (sounds) and UICamera.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flips a sprite through the frames of an atlas. There is no atlas or renderer here, so there is
/// nothing to flip: restarting it is all it does.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
	public void ResetToBeginning() { }
}

/// <summary>Plays its clip through NGUITools.PlaySound.</summary>
public class UIPlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
	public float pitch = 1f;

	public void Play()
	{
		NGUITools.PlaySound(audioClip, volume, pitch);
	}
}

public static class NGUITools
{
	/// <summary>A sound played: there is no audio output, so each one is only recorded.</summary>
	public struct PlayedSound
	{
		public AudioClip clip;
		public float volume;
		public float pitch;
		public float time;
	}

	/// <summary>Every sound played, oldest first; the host may clear it.</summary>
	public static readonly List<PlayedSound> playedSounds = new List<PlayedSound>();

	public static void PlaySound(AudioClip clip) { PlaySound(clip, 1f, 1f); }

	public static void PlaySound(AudioClip clip, float volume) { PlaySound(clip, volume, 1f); }

	public static void PlaySound(AudioClip clip, float volume, float pitch)
	{
		if (clip == null || volume <= 0.01f) return;
		lock (playedSounds) playedSounds.Add(new PlayedSound { clip = clip, volume = volume, pitch = pitch, time = Time.time });
	}
}

/// <summary>The UI camera's event handler. With no input events, currentCamera is the camera of the
/// UICamera enabled last (until it is disabled).</summary>
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>The camera the current event came through.</summary>
	public static Camera currentCamera;

	protected virtual void OnEnable()
	{
		currentCamera = GetComponent<Camera>();
	}

	protected virtual void OnDisable()
	{
		if (currentCamera == GetComponent<Camera>())
		{
			currentCamera = null;
			foreach (UICamera other in FindObjectsOfType<UICamera>())
				if (other != this && other.enabled) currentCamera = other.GetComponent<Camera>();
		}
	}
}
