/*
 * Component that forwards its Show call to the static UserInfoWindow.Show.
 */
using UnityEngine;

namespace CyroNor.TunerLife {
	public class ShowUserInfoWindow : MonoBehaviour {
		
		public void Show() {
			UserInfoWindow.Show ();
		}
	}
}
