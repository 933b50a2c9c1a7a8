/*
 * Reacts to the OnButtonDown and OnButtonUp messages on this object by animating the pedal and,
 * once the race is ready, setting the player car's throttle.
 */
namespace CyroNor.TunerLife {
	using UnityEngine;

	public class ThrottlePedal : MonoBehaviour {
		
		private Animator mAnimator;
		private CarPlayerController mCarPlayerController = null;
		
		private readonly int ANIMATOR_VAR_PRESED = Animator.StringToHash("pressing");
	
		void Start () {
			mAnimator = gameObject.GetComponent<Animator>();
			GameObject gameobject_player = GameObject.Find("CarPlayer");
			if(gameobject_player != null) {
				mCarPlayerController = gameobject_player.GetComponent<CarPlayerController>();
			}
		}
		
		public void OnButtonDown () {
			HandlePress(true);
		}
		
		public void OnButtonUp () {
			HandlePress(false);
		}
		
		private void HandlePress(bool pressed) {
			if(mAnimator != null) {
				mAnimator.SetBool(ANIMATOR_VAR_PRESED, pressed);
			}
			// Before RaceState.mRaceReady, neither a press nor a release reaches the car; only the
			// animation changes.
			if(mCarPlayerController != null && RaceState.mRaceReady) {
				mCarPlayerController.Throttle = pressed;
			}
		}
	}

}
