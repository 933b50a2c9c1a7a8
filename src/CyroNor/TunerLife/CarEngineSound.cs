/*
 * Mixes pitched engine samples taken from the EngineSoundSources object. Start collects their base
 * RPMs. Each Update finds the nearest enabled samples below and above RPM, then passes Load, a
 * distance-based volume and RPM to each sample, which sets its own pitch and load crossfade.
 */
namespace CyroNor.TunerLife {
	using UnityEngine;
	
	public class CarEngineSound : MonoBehaviour {
	
		public int RPM = 750;
		public float Load = 0.5F;
	
		private CarEngineSoundSample[] mSamples = new CarEngineSoundSample[0];
		
		public bool Turbo;
		public AudioSource TurboSound;
		
		private int mMinSampleRPM;
		private int mMaxSampleRPM;
		
		void Start () {
			var staticSources = GameObject.Find("EngineSoundSources");
			if(staticSources != null) {
				mSamples = staticSources.GetComponents<CarEngineSoundSample>();
				if(mSamples != null) {
					foreach(CarEngineSoundSample sample in mSamples) {
						if(sample.mBaseRPM < mMinSampleRPM) mMinSampleRPM = sample.mBaseRPM;
						if(sample.mBaseRPM > mMaxSampleRPM) mMaxSampleRPM = sample.mBaseRPM;
					}
				}
			}
		}
		
		void Update () {
			
			if(!MainApp.sound) return;
		
			int min_rpm = mMinSampleRPM;
			int max_rpm = mMaxSampleRPM;

			var length = mSamples.Length;
			for(int j = 0; j < length; j++) {
				var engine_sound_sample = mSamples[j];
				if(!engine_sound_sample.enabled) continue;
				if(engine_sound_sample.mBaseRPM > min_rpm && engine_sound_sample.mBaseRPM <= RPM && engine_sound_sample.mBaseRPM < mMaxSampleRPM) {
					min_rpm = engine_sound_sample.mBaseRPM;
				}
				if(engine_sound_sample.mBaseRPM < max_rpm && engine_sound_sample.mBaseRPM > RPM) {
					max_rpm = engine_sound_sample.mBaseRPM;
				}
			}
			
			float rpm_factor = max_rpm - min_rpm;

			for(int j = 0; j < length; j++) {
				var engine_sound_sample = mSamples[j];
				
				
				// Load is set before volume because the volume setter splits the level using the
				// current load.
				engine_sound_sample.load = Load;
				// Example: samples at 1000, 3000 and 5000 with RPM 2000 give bounds of 1000 and
				// 3000, so those two play at 0.5 each. The 5000 sample gets -0.5, which the sample
				// clamps to 0 and mutes. Above the highest base RPM, each sample plays at 1.
				engine_sound_sample.volume = (RPM <= mMaxSampleRPM) ? (1.0F - Mathf.Abs(engine_sound_sample.mBaseRPM - RPM) / rpm_factor) : 1.0F;
				engine_sound_sample.rpm = RPM;
			}



		}
		
	
		public void BlowTurbo() {
			if(Turbo && TurboSound != null && !TurboSound.isPlaying && MainApp.sound) {
				TurboSound.Play();
			}
		}
		
	}

}
