/*
 * Holds the anchor roots that UI objects are parented to, and manages their lifetime. On Start it
 * creates the persistent MainApp if none exists and shows the Login scene; otherwise it hides
 * popups and shows Main. AddObject places an object under the root that matches its Anchor and
 * tracks it unless main is set, and Clear destroys tracked objects and frees assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using CyroNor.TunerLife;

public class Root : MonoBehaviour {
	public MainApp mainApp;
	
	public Transform rootCenter;
	public Transform rootTop;
	public Transform rootBottom;
	public Transform rootLeft;
	public Transform rootRight;
	public Transform rootTopLeft;
	public Transform rootTopRight;
	public Transform rootBottomLeft;
	public Transform rootBottomRight;
	public Transform rootBackGUI;
	public Transform rootVinyls;
	
	/// <summary>
	/// Holds only objects added with main false; Clear empties it.
	/// </summary>
	public List<GameObject> listGUI;
	
	void Start() {
		ListGUI.curScene = GarageSceneType.None;
		
		if(FindObjectOfType<MainApp>() == null) {	
			Instantiate( mainApp );
			//init GUI List
			listGUI = new List<GameObject>();
			GameEventDispatcher.GameEvent( ClientEvent.SceneSet, new object[]{ GarageSceneType.Login } );
		} else {
			GameEventDispatcher.GameEvent( ClientEvent.PopUpHide );
			GameEventDispatcher.GameEvent( ClientEvent.SceneSet, new object[]{ GarageSceneType.Main } );
		}
	}
	
	public void Clear() {
		// Each tracked object should have a UIPanel as its first child; objects without one leave
		// the list but are not destroyed here.
		foreach(GameObject g in listGUI) {
			Transform child = g.transform.GetChild( 0 );
			if(child != null) {
				UIPanel panel = child.GetComponent<UIPanel>();
				if(panel != null) {
					StartCoroutine(DelayedPanelDestroy( panel ));
				}
			}
		}
		listGUI.Clear();
	
		Lib.RemoveObjects(rootBackGUI);
		Lib.RemoveObjects(rootVinyls);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	public void AddObject(GameObject obj, bool main = false) {
		Anchor anchor = obj.GetComponent<Anchor>();
		Transform root = rootCenter;
		
		if(anchor != null) {
			switch(anchor.anchor) {
				case AnchorType.Top: root = rootTop; break;
				case AnchorType.Bottom: root = rootBottom; break;
				case AnchorType.Left: root = rootLeft; break;
				case AnchorType.Right: root = rootRight; break;
				case AnchorType.TopLeft: root = rootTopLeft; break;
				case AnchorType.TopRight: root = rootTopRight; break;
				case AnchorType.BottomLeft: root = rootBottomLeft; break;
				case AnchorType.BottomRight: root = rootBottomRight; break;
			}
		}
		
		GameObject g = Lib.AddObject(obj, root);
	
		Vector3 pos = g.transform.localPosition;
		
		// Width 1080 gives 1080 % 2 = 0, so x moves by 0.5; width 1081 gives 0.5 - 0.5 = 0.
		pos.x += 0.5f - Screen.width % 2 * 0.5f;
		pos.y += 0.5f - Screen.height % 2 * 0.5f;
		
		g.transform.localPosition = pos;
	
		if(!main) listGUI.Add(g);
	}
	
    /// <summary>
    /// Textures go first; after a frame the panel's parent, the tracked object, is destroyed; after
    /// another frame unused assets are unloaded.
    /// </summary>
    private IEnumerator DelayedPanelDestroy(UIPanel p)
    {
		UITexture[] textures = p.GetComponentsInChildren<UITexture>();
		for(int i = 0; i < textures.Length; i++)
		{
	        UITexture texture = textures[i];
			Destroy( texture.gameObject );
			textures[i] = null;
		}
		textures = null;

		yield return new WaitForEndOfFrame();
        Destroy(p.transform.parent.gameObject);
		p = null;
		
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
    }
}
