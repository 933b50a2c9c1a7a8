/*
 * Shows the popup that follows a car purchase and, when it closes, can post about the car to the
 * player's social network. The CarShopWindowBuyedShow event stores the car, and Show fills in
 * localized texts with its name and reputation. Show also records whether any network is connected
 * and sets mShown. Hide runs its body once per Show: if the boast toggle is on, it posts an Open
 * Graph action on Facebook or a wall post on other networks, then hides the fader and switches the
 * garage scene to the car front view.
 */
using UnityEngine;
using System;
using CyroNor.Social;

public class UICarShopWindowBuyed : GameEvent
{
	public UIPanel panel;
	public UILabel labelTitle;
	public UILabel labelMessage1;
	public UILabel labelMessage2;
	public UIToggle chkBoast;
	public GameObject checkerBlock;

	/// <summary>
	/// True when the network type at the last Show was not NONE; it sets the visibility of the
	/// checkbox block and gates posting in Hide.
	/// </summary>
	private bool mCanPost;
	private DC_ShopCar car;
	private bool mShown;

	private void Start()
	{
		panel.alpha = 0f;
	}
	
	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.CarShopWindowBuyedShow:
				car = (DC_ShopCar)args[0];
				Show();
				break;
		}
	}
	
	public void Show()
	{
		if (car == null) return;

		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		labelTitle.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_HEADER");
		// Replaces the %carname% and %reputation% placeholders; reputation is cast to int first,
		// so any fractional part is dropped.
		labelMessage1.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_TEXT").Replace("%carname%", car.name).Replace("%reputation%", ((int)car.attrs.reputation).ToString());
		labelMessage2.text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_WIN_BTN_BOAST");

		mCanPost = !SocialNetwork.NetworkType.Equals(SocialNetworkType.NONE);
		if (checkerBlock != null) checkerBlock.SetActive(mCanPost);

		mShown = true;
	}
	
	public void Hide()
	{
		// Stops a second Hide without a new Show from posting again or switching the scene again.
		if (!mShown) return;
		mShown = false;

		if (mCanPost)
		{
			if (chkBoast != null && chkBoast.value && SocialNetwork.Initialized)
			{
				string post_title = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_POST_TITLE");
				string post_text = CyroNor.Utils.LocaleManager.GetString("CAR_BOUGHT_POST_TEXT");

				if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
				{
					// VK posts get the localized game link appended on a new line.
					post_text += "\n" + CyroNor.Utils.LocaleManager.GetString("URL_GAME_VK");
				}

				if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
				{
					CyroNor.ExpandoObject data = new CyroNor.ExpandoObject();
					// Passing ogid makes a matching item node return its ogid attribute; a
					// non-empty pattern still takes precedence over the item lookup.
					data["car"] = GetWallPostImage(car.itemid, "ogid");

					FacebookProvider provider = SocialNetwork.Provider as FacebookProvider;
					// The action name is the provider's ApplicationNamespace followed by :buy,
					// e.g. a namespace ns gives ns:buy.
					provider.PostOpenGraph(provider.ApplicationNamespace + ":buy", data);
				}
				else
				{
					SocialNetwork.Provider.WallPost(post_title, post_text, GetWallPostImage(car.itemid), null);
				}
			}
		}

		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();
		
		GameEventDispatcher.GameEvent(ClientEvent.SceneSet, GarageSceneType.CarFront);
	}

	/// <summary>
	/// Reads the cars node of postImagesConfig for the current network. A non-empty pattern is
	/// returned with %img_path% and %item_id% substituted. Otherwise the first item whose id
	/// matches is used, returning its attr_name attribute or its inner text. Any exception or miss
	/// gives an empty string.
	/// </summary>
	private string GetWallPostImage(int item_id, string attr_name = "")
	{
		try
		{
			System.Xml.XmlNode node = CyroNor.TunerLife.Global.postImagesConfig[SocialNetwork.NetworkType.StringID]["cars"];
			if (node != null)
			{
				System.Xml.XmlNode pattern = node["pattern"];
				if (pattern != null && !string.IsNullOrEmpty(pattern.InnerText))
				{
					return pattern.InnerText.Replace("%img_path%", CyroNor.TunerLife.Global.WALL_POST_IMAGES_PATH).Replace("%item_id%", item_id.ToString());
				}

				// XPath picks item children whose id attribute equals the number, e.g.
				// item[@id="42"] for item 42.
				System.Xml.XmlNodeList nodes = node.SelectNodes("item[@id=\"" + item_id + "\"]");
				if (nodes != null && nodes.Count > 0)
				{
					System.Xml.XmlNode item_node = nodes[0];
					if (item_node != null)
					{
						if (attr_name != string.Empty) return item_node.Attributes[attr_name].InnerText;
						else return item_node.InnerText;
					}
				}
			}
		}
		catch (Exception)
		{
		}

		return string.Empty;
	}
}
