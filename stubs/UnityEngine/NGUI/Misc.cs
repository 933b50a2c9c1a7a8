// Stand-in of NGUI: UISpriteAnimation, UIPlaySound, NGUITools (sounds) and UICamera.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flips the sprite on its object through a list of sprite names at framesPerSecond, once or in a
/// loop. The names stand in for the atlas sprites sharing a prefix that NGUI reads: the prefab
/// fills them.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	[SerializeField] protected bool mLoop = true;
	[SerializeField] protected List<string> mSpriteNames = new List<string>();

	protected bool mActive = true;
	protected int mIndex = 0;
	protected float mDelta = 0f;

	public int framesPerSecond
	{
		get { return mFPS; }
		set { mFPS = value; }
	}

	public bool loop
	{
		get { return mLoop; }
		set { mLoop = value; }
	}

	/// <summary>Frame names in order.</summary>
	public List<string> spriteNames { get { return mSpriteNames; } }

	public int frames { get { return mSpriteNames.Count; } }

	public bool isPlaying { get { return mActive; } }

	protected virtual void Update()
	{
		if (!mActive || mSpriteNames.Count < 2 || mFPS <= 0) return;
		mDelta += Time.deltaTime;
		float rate = 1f / mFPS;
		while (mActive && mDelta >= rate)
		{
			mDelta -= rate;
			if (++mIndex >= mSpriteNames.Count)
			{
				mIndex = 0;
				mActive = mLoop;
			}
			if (mActive) ShowFrame();
		}
	}

	private void ShowFrame()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null && mIndex < mSpriteNames.Count) sprite.spriteName = mSpriteNames[mIndex];
	}

	public void Play() { mActive = true; }

	public void Pause() { mActive = false; }

	/// <summary>Back to the first frame, playing.</summary>
	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		ShowFrame();
	}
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
