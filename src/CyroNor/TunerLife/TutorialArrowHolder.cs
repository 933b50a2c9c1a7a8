/*
 * Marks places in the UI where a tutorial arrow can appear. Each holder adds itself to a static
 * list on Awake and removes itself on OnDestroy. The static Show, Hide and HideAll calls walk that
 * list and create or destroy each holder's arrow from the TutorialArrow prefab.
 */
namespace CyroNor.TunerLife {
	using UnityEngine;
	using System.Collections.Generic;
	
	public class TutorialArrowHolder : MonoBehaviour {
	
		private static string PREFAB_PATH = "UI/_Panels/TutorialArrow";
		private static List<TutorialArrowHolder> mInstances;
	
		public TutorialArrowPlace place;
		public Vector3 position = Vector3.zero;
		public Vector3 rotation = Vector3.zero;
		public Vector3 scale = Vector3.one;
		
		private GameObject mArrow;
		
		private void Awake() {
			if(mInstances == null) {
				mInstances = new List<TutorialArrowHolder>();
			}
			mInstances.Add(this);
		}
		
		private void OnDestroy() {
			if(mInstances != null) {
				mInstances.Remove(this);
			}
		}
		
		private void Show() {
			// A holder has at most one arrow; a second Show keeps the existing one.
			if(mArrow != null || gameObject == null) return;
			
			mArrow = Instantiate(Resources.Load(PREFAB_PATH)) as GameObject;
			mArrow.transform.parent = transform;
			// The arrow is placed by this holder's inspector offsets, relative to the holder.
			mArrow.transform.localPosition = position;
			mArrow.transform.localRotation = Quaternion.Euler(rotation);
			mArrow.transform.localScale = scale;
		}
		
		private void Hide() {
			if(mArrow != null) {
				Destroy(mArrow);
			}
		}
		
		public static void Show(TutorialArrowPlace place) {
			if(mInstances != null) {
				foreach(TutorialArrowHolder instance in mInstances) {
					if(instance.place == place) {
						instance.Show();
					} else {
						// Holders for every other place lose their arrow, so Show leaves only one
						// place's arrows visible.
						instance.Hide();
					}
				}
			}
		}
		
		public static void Hide(TutorialArrowPlace place) {
			if(mInstances != null) {
				foreach(TutorialArrowHolder instance in mInstances) {
					if(instance.place == place) {
						instance.Hide();
					}
				}
			}
		}
		
		public static void HideAll() {
			if(mInstances != null) {
				foreach(TutorialArrowHolder instance in mInstances) {
					instance.Hide();
				}
			}
		}
		
	}
	
}
