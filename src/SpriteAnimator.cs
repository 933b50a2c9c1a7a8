/*
 * Plays a sprite-sheet animation on a UITexture by moving its uvRect across a tileX by tileY grid
 * at framePerSec. Frames are read left to right, top to bottom.
 */
using UnityEngine;
public class SpriteAnimator : MonoBehaviour {
	private UITexture texture;
	public float framePerSec=1;
	public int tileX=4;
	public int tileY=4;
	public bool animated=true;
	public float timer=0;
	public int index=0;
	void Start(){
		texture = GetComponent<UITexture> ();
	}
	void Update(){
		if (texture == null) {
			return;
		}
		if (!animated) {
			return;
		}
		// timer holds fractional frames: whole frames go into index and the fraction carries over.
		// At framePerSec 10 and a 0.25 s frame, timer reaches 2.5, index advances by 2 and 0.5
		// remains. The check is strictly greater than 1, so exactly 1.0 waits one more frame.
		timer += Time.deltaTime*framePerSec;
		if (timer > 1) {
			index += ((int)timer); 
			timer -= ((int)timer);
		}
		// Wraps the frame number at the tile count, which is 16 for the default 4 by 4 grid.
		index = index % (tileX * tileY);
		float w = 1f / tileX;
		float h = 1f / tileY;

		// The column is index % tileX, and rows count from the top, so V is measured down from 1.
		// In a 4 by 4 sheet, frame 5 is column 1, row 1, giving x 0.25, y 0.5, and width and
		// height 0.25.
		texture.uvRect = new Rect (
			index % tileX * w,
			1 - (index / tileX + 1) * h,
			w,
			h);
	}

}
