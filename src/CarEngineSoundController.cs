/*
 * Plays engine and gear-shift sounds from the RPM, maxRPM and throttle values that other code
 * sets. Start builds a child AudioSource for each clip, or deactivates the whole object when game
 * sound is off. FixedUpdate then crossfades the throttle and no-throttle loops, scales their
 * volume and pitch by RPM over maxRPM, and plays the shift sound once for each raised
 * shiftTriggered flag.
 */
using UnityEngine;

public class CarEngineSoundController : MonoBehaviour {
	
	public AudioClip engineThrottle; 
	public AudioClip engineNoThrottle;
	public AudioClip shiftTrigger;

	public float engineThrottleVolume   = 0.35F; 
	public float engineThrottlePitchFactor = 1.0F;
	public float engineNoThrottleVolume = 0.35F;
	public float engineNoThrottlePitchFactor = 1.0F;
	
	public float shiftTriggerVolume = 1.0F;
	
	public float RPM;
	public float maxRPM;
	
	[HideInInspector]
	public float throttle = 1.0F;
	
	private AudioSource engineThrottleSource;
	private AudioSource engineNoThrottleSource;
	private AudioSource shiftTriggerSource;
	
	public bool Turbo;
	public AudioSource TurboSound;
	
	public bool shiftTriggered;
	public bool turboTriggered;
	
	private float volumeFactor;
	private int i,k;
	
	/// <summary>
	/// Looping sources start at volume 0, so they stay silent until FixedUpdate sets a level.
	/// </summary>
	private AudioSource CreateAudioSource(AudioClip clip, bool loop, bool playImmediately) {
	
		GameObject g = new GameObject("audio");
		
		g.transform.parent = transform;
		g.transform.localPosition = Vector3.zero;
		
		AudioSource source = g.AddComponent<AudioSource>();
		source.clip = clip;
		source.playOnAwake = false;
	
		if (loop) {
			source.volume = 0;
			source.loop = true;
		} else {
			source.loop = false;
		}
		if (playImmediately) {
			source.Play();
		}
		
		return source;
	}
	
	// Use this for initialization
	void Start () {
	
		if(!CyroNor.TunerLife.MainApp.sound) {
			this.gameObject.SetActive(false);
			return;
		}
	
		engineThrottleSource = CreateAudioSource(engineThrottle, true, true);
		engineNoThrottleSource = CreateAudioSource(engineNoThrottle, true, true);
		
		shiftTriggerSource = CreateAudioSource(shiftTrigger, false, false);
		shiftTriggerSource.volume = shiftTriggerVolume;
	}
	
	void FixedUpdate () {
		
		if(Application.isEditor) {
			if(shiftTriggerSource != null) {
				shiftTriggerSource.volume = shiftTriggerVolume;
			}
		}

		// Example: RPM 3500 with maxRPM 7000 gives 0.5. Both pitches then become 0.5 plus factor
		// times 0.5, which is 1.0 at factor 1.
		float stress_factor = RPM / maxRPM;
	
		if (throttle < 0.0F) throttle = 0.0F;
		if (throttle > 1.0F) throttle = 1.0F;
		
		engineNoThrottleSource.volume = Mathf.Clamp01((1.0F - throttle) * engineNoThrottleVolume * stress_factor);
		engineNoThrottleSource.pitch = 0.5F + engineNoThrottlePitchFactor * stress_factor;
		
		if(!engineNoThrottleSource.isPlaying) engineNoThrottleSource.Play();
	
		// The throttle loop keeps a 20 percent floor. At stress 0.5 and volume 0.35 it plays at
		// 0.035 off throttle and 0.21 at full throttle, while the no-throttle loop goes from 0.175
		// down to 0.
		engineThrottleSource.volume = Mathf.Clamp01(throttle * engineThrottleVolume * stress_factor + engineThrottleVolume * 0.2F * stress_factor);
		engineThrottleSource.pitch = 0.5F + engineThrottlePitchFactor * stress_factor;
		
		if(!engineThrottleSource.isPlaying) engineThrottleSource.Play();
		
		// Both flags are cleared after use, so each raise plays the shift sound once.
		// turboTriggered is dropped even when no turbo sound plays.
		if(shiftTriggered) {
		
			shiftTriggerSource.PlayOneShot(shiftTrigger);
			if(turboTriggered && Turbo && TurboSound != null && !TurboSound.isPlaying && CyroNor.TunerLife.MainApp.sound) {
				TurboSound.Play();
			}
			shiftTriggered = false;
			turboTriggered = false;
		}
	}
	
}
