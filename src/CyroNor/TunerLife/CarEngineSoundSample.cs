/*
 * Holds one engine sample as two AudioSources, a normal one and a loaded one. Their volumes split
 * an overall level by load, and their pitch follows RPM over the sample's base RPM.
 */
namespace CyroNor.TunerLife {
	using UnityEngine;
	
	public class CarEngineSoundSample : MonoBehaviour {
	
		public AudioSource mSoundNormal;
		public AudioSource mSoundLoad;
		
		public int mBaseRPM = 0;
	
		protected float mLoad = 0.0F;
		private float mVolume = 0.15F;
		private float mRPM = 0.0F;
		
		void Start () {
		
		}
		
		public float load {
			get {
				return mLoad;
			}
			
			// Setting load alone does not touch the sources; it takes effect on the next volume
			// set.
			set {
				mLoad = value;
				mLoad = (mLoad < 0.0F) ? 0.0F : mLoad;
				mLoad = (mLoad > 1.0F) ? 1.0F : mLoad;
			}
			
		}
		
		public float volume {
			get {
				return mVolume;
			}
			
			set {
				// A NaN keeps the previous volume but still reapplies it. Example: volume 0.5 at
				// load 0.25 gives 0.375 normal and 0.125 loaded, and volume 0 mutes both sources.
				if(!float.IsNaN(value)) {
					mVolume = (value < 0.0F) ? 0.0F : ((value > 1.0F) ? 1.0F : value);
				}
				
				
				if(mSoundNormal != null) {
					if(mVolume > 0.0F) {
						mSoundNormal.mute = false;
						mSoundNormal.volume = mVolume * (1.0F - mLoad);
					} else {
						mSoundNormal.mute = true;
					}
				}
				
				if(mSoundLoad != null) {
					if(mVolume > 0.0F) {
						mSoundLoad.mute = false;
						mSoundLoad.volume = mVolume * mLoad;
					} else {
						mSoundLoad.mute = true;
					}
				}
				
				
			}
			
		}
		
		public float rpm {
			get {
				return mRPM;
			}
			
			set {
				mRPM = value;
				// A base RPM of 0 or below leaves pitch untouched. At base 1000, RPM 2000 plays at
				// pitch 2.
				if(mBaseRPM > 0) {
					float pitch = value / (float)mBaseRPM;
					if(mSoundNormal != null) {
						mSoundNormal.pitch = pitch;
					}
					if(mSoundLoad != null) {
						mSoundLoad.pitch = pitch;
					}
				}
			}
			
		}
		
		
	}

}
