/*
 * Loads a dialog prefab, attaches it under a named container, localizes its labels and plays its
 * panel tweens forward. Hide plays them back, sends OnDialogHide to the object's components and
 * sets a flag that Update polls. Update destroys the object once no tweener on the panel is still
 * enabled. When fader is true, Show and Hide raise fader events, and Show hands Hide to the fader
 * as its callback.
 */
using UnityEngine;
using CyroNor.Utils;

namespace CyroNor
{
	[System.Serializable]
	public class LabelTextPair 
	{
		public UILabel label;
		public string text;
	}
	
	public class UIDialogWindow : MonoBehaviour 
	{	
		/// <summary>
		/// Only ever set to true, so a second Show on the same instance returns at once.
		/// </summary>
		public bool shown
		{
			get;
			private set;
		}
		
		public UIPanel panel;
		public LabelTextPair[] labels;
		public string containerName = "Anchor Center";
		public bool fader = true;
		
		private bool hiding = false;

		void Start()
		{
		}
		
		void Update()
		{
			// An enabled UITweener counts as still playing; with a null panel the object is
			// destroyed on the first frame after Hide.
			if(hiding)
			{
				bool isAnimation = false;
					if(panel != null)
					{
						UITweener[] tweens = panel.GetComponents<UITweener>();
						if(tweens != null)
						{
							foreach(UITweener tween in tweens)
							{
								if(tween != null && tween.enabled)
								{
									isAnimation = true;
									break;
								}
							}
						}
					}
					if(!isAnimation)
						Destroy(gameObject);
			}
		}
		
		public static GameObject Show(string prefab_path, bool click_to_close = true)
		{
			// Returns null when the path loads nothing or loads something that is not a
			// GameObject.
			GameObject prefab = Resources.Load(prefab_path) as GameObject;
			if(prefab != null)
			{				
				GameObject obj = Instantiate(prefab) as GameObject;
				obj.transform.localScale = Vector3.one;
				UIDialogWindow dialog = obj.GetComponent<UIDialogWindow>();
				if(dialog != null)
				{
					dialog.Show(click_to_close);
				}
				return obj;
			}
			return null;
		}
		
		public virtual void Show(bool click_to_close = true) 
		{
			if (shown)
				return;

			shown = true;

			if (!string.IsNullOrEmpty(containerName))
			{
				GameObject anchorCenter = GameObject.Find(containerName);
				if (anchorCenter != null)
				{
					// Without a matching container the window stays where Instantiate left it.
					transform.parent = anchorCenter.transform;
					transform.localScale = Vector3.one;
				}
			}
			
			foreach(LabelTextPair pair in labels)
			{
				if(pair != null && pair.label != null)
				{
					pair.label.text = LocaleManager.GetString(pair.text);
				}
			}
			if(panel != null && panel.gameObject != null) CyroNor.Utils.NGUIUtil.PlayAllTweens(panel.gameObject, true);
			if(fader) GameEventDispatcher.GameEvent(ClientEvent.FaderShow, click_to_close, (System.Action) Hide);
		}
		
		public virtual void Hide() 
		{
			hiding = true;
			if(panel != null && panel.gameObject != null) CyroNor.Utils.NGUIUtil.PlayAllTweens(panel.gameObject, false);
			
			SendMessage("OnDialogHide", SendMessageOptions.DontRequireReceiver);
			
			if (fader)
			{
				GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			}
		}
	}
	
}
