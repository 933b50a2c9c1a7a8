/*
 * Turns touches on this object's collider into OnButtonDown and OnButtonUp messages on the same
 * object. It raycasts from the chosen camera, or the main camera if none is set, for each touch
 * that begins, ends or is canceled.
 */
namespace CyroNor.TunerLife {
    using UnityEngine;

    public class TouchScreenButton : MonoBehaviour {
		
		public Camera raytrace_camera = null;
		
		/// <summary>
		/// The finger that started the press, or -1 when there is none.
		/// </summary>
		private int mFingerId = -1;
		
		private Camera RaytraceCamera {
			get {
				return (raytrace_camera != null) ? raytrace_camera : Camera.main;
			}
		}

        void Update() {
            foreach(Touch touch in Input.touches) {
                if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
                    Ray ray = RaytraceCamera.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y));
                    RaycastHit hit_info;
                    // Only a hit on this object's own collider counts. Any finger ending on it
                    // sends a release, not only the finger that pressed.
                    if(Physics.Raycast(ray, out hit_info) && hit_info.collider == GetComponent<Collider>()) {
                        if(touch.phase == TouchPhase.Began) {
                            mFingerId = touch.fingerId;
                            OnPressedDown();
                        } else {
                            OnPressedUp();
                        }
                    } else if(touch.phase != TouchPhase.Began && touch.fingerId == mFingerId) {
                        // The finger that pressed the button is lifted off it: released all the same.
                        mFingerId = -1;
                        OnPressedUp();
                    }
                }
            }
        }
		

		protected void OnPressedDown() {
			SendMessage("OnButtonDown");
		}
		
		protected void OnPressedUp() {
			SendMessage("OnButtonUp");
		}

	}

}
