/*
 * Drives one card in a paint or disk styling carousel. SetData fills the labels and either uses
 * the cached icon or loads an image chosen by colour or disk id. Each frame, Update scales,
 * offsets and fades the card by its distance from the carousel centre. On mouse release it checks
 * whether this card is the spring panel's target, previews that paint or disk if so, and enables
 * the card's button only for the centred card.
 */
using UnityEngine;
using System.Collections;
using CyroNor.TunerLife;

public class UIStylingItem : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelPrice;
	public UITexture texture;
	public UIButton button;
	public GameObject bought;
	public Transform scale;

	public DC_ShopPart shopItem;
	
	private StylingState state;
	private string iconName;
	private UIWidget widget;
	private UIButton buttonBox;
	private UIWidget mButtonWidget;
	private const string IMAGE_PATH = "%model%.png";

	public void SetData(DC_ShopPart part, StylingState state)
	{
		widget = GetComponent<UIWidget>();
		button.enabled = false;
		shopItem = part;
		this.state = state;
		labelName.text = shopItem.name;
		labelPrice.text = TextUtil.GetPrice(shopItem.attrs);
		// The GameObject name becomes 1000 plus the EUR price: a price of 250 gives "1250".
		name = (1000+shopItem.attrs.priceEU).ToString();
		mButtonWidget = button.GetComponent<UIWidget>();

        if (shopItem.icon != null)
        {
            texture.mainTexture = shopItem.icon;
        }
        else
        {
            // For other states, iconName keeps whatever value it had before.
            if (state == StylingState.Paints) iconName = "colors/color" + shopItem.attrs.colorID;
            if (state == StylingState.Disks) iconName = "disks/wheel" + shopItem.attrs.diskID;
            LoadItemImage();
        }


    }


    private void LoadItemImage()
    {
		// For colour 3 this loads ClientPath + "colors/color3.png".
		string loadingImage = AppConfig.ClientPath + IMAGE_PATH.Replace("%model%", iconName);
		ImageLoader.Load(loadingImage, texture, true);
    }


	private IEnumerator WaitForLoadTexture(string url, UITexture uiTexture)
	{
		WWW loader = new WWW(url);
		yield return loader;

        if (loader.error == null)
        {
            Texture2D tex = new Texture2D(2, 2);
            loader.LoadImageIntoTexture(tex);
            loader.Dispose();
            uiTexture.mainTexture = tex;
            uiTexture.width = tex.width;
            uiTexture.height = tex.height;
            shopItem.icon = tex;
        }
        else
        {
            Debug.Log("Error shopItem loader :" + url);
        }
	}


	public void Select()
	{
		UIStylingWindow.state = state;
		GameEventDispatcher.GameEvent(ClientEvent.StylingDialogShow, shopItem);
	}

	void Update()
	{
		if(! UIStyling.show) return;

		if(Input.GetMouseButtonUp(0))
		{
			// The card counts as centred when its negated local x, offset by 0.5 and cast to int,
			// equals the spring target's x treated the same way.
			if((int)(-transform.localPosition.x+0.5f) == (int)(transform.parent.parent.GetComponent<SpringPanel>().target.x+0.5f))
			{
				if(state == StylingState.Paints)
				{
					GameEventDispatcher.GameEvent(ClientEvent.StylingColorView, shopItem.attrs.colorID);
				}
				if(state == StylingState.Disks)
				{
					GameEventDispatcher.GameEvent(ClientEvent.StylingDiskView, shopItem.attrs.diskID);
					if(bought.activeSelf)
					{
						// An already bought disk is also applied right away, not only previewed.
						GameEventDispatcher.GameEvent(ClientEvent.StylingDiskSet, shopItem.attrs.diskID);
					}
				}
				button.enabled = true;
			}
			else
			{
				button.enabled = false;
			}
		}
	
		float x = transform.parent.parent.localPosition.x + transform.localPosition.x;
		// Scale drops by 0.25 for every 180 units from centre: x=180 gives 0.75 and x=360 gives
		// 0.5. The scale used for sizing never goes below 0.3.
		float s = 1f - Mathf.Abs(x) / 180 * 0.25f;
		float s2 = s;
		if(s2 < 0.3f) s2 = 0.3f;
		
		scale.localScale = new Vector3(s2, s2, 1);
		float f = 1f - s2;
		float d = 360f;
		if(x > 0) d = -d;
		// Pulls the card toward the centre by (1-s2)² * 360: s2=0.5 gives a 90-unit shift, against
		// the sign of x.
		scale.localPosition = new Vector3(f * f * d, 0, 0);

		// Alpha follows s down to 0.3, then falls off as s*|s|, and is clamped at 0 once s turns
		// negative.
		widget.alpha = Mathf.Max(0, (s >= 0.3f) ? s : s * Mathf.Abs(s));
		// The button is fully visible above scale 0.9 and fades linearly to 0 at 0.8.
		mButtonWidget.alpha = (s2 > 0.9f) ? 1f : Mathf.Max(0, (s2 - 0.8f) / 0.1f);
	}
}
