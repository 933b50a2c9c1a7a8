// Stand-in of the Unity engine: AudioSource and AudioListener. There is no audio output: a source
// remembers its clip and settings and whether it is playing (a looping clip until stopped, another
// for the clip's length), as the code reads them back.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private float m_Pitch = 1f;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_Mute;
		[SerializeField] private bool m_PlayOnAwake = true;
		private bool mPlaying;
		private float mStartTime;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		public bool isPlaying
		{
			get
			{
				if (!mPlaying) return false;
				if (m_Loop) return true;
				float speed = Mathf.Abs(m_Pitch);
				if (speed > 0f && Time.time - mStartTime >= m_Clip.length / speed) mPlaying = false;
				return mPlaying;
			}
		}

		/// <summary>Plays from the start; a disabled or inactive source, or one without a clip, plays nothing.</summary>
		public void Play()
		{
			if (m_Clip == null || !isActiveAndEnabled)
			{
				mPlaying = false;
				return;
			}
			mPlaying = true;
			mStartTime = Time.time;
		}

		public void Stop() { mPlaying = false; }

		public void Pause() { mPlaying = false; }

		/// <summary>A one-shot plays over the source's own clip without changing what the source plays.</summary>
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		internal override void OnEngineEnable()
		{
			if (m_PlayOnAwake) Play();
		}

		internal override void OnEngineDisable() { mPlaying = false; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
