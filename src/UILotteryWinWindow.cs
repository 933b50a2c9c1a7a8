/*
 * Shows the prize dialog when LotteryDialogShow arrives with the win and the raw prize, and on
 * close may post the prize to the player's social wall. Hide always raises LotteryNextRoll, so the
 * slot machine continues with the next queued prize. Sharing is offered on every network except
 * Game Center. The post image comes from the per-network "gamble" node of the post-image config,
 * chosen by item id or prize type.
 */
using System.Xml;
using UnityEngine;

using CyroNor.Utils;
using CyroNor.Social;
using CyroNor.Analytics;
using CyroNor.TunerLife;

public class UILotteryWinWindow : GameEvent
{
	public UIPanel panel;
	public UILabel labelPrice;
	public UISprite icon;
	public AudioClip soundShow;
	public UIToggle toggleShare;
	public GameObject checkerBlock;
	private bool mCanPost;
	private DC_LotteryWin lotteryWin;
	private DC_GambleRollPrize prize;

	#region	Constants
	private const int PRIZE_NITRO_ITEM_ID = 361;
	private const int PRIZE_FUEL_ITEM_ID = 363;
	private const int PRIZE_COFFEE_ITEM_ID = 364;
	#endregion
	
	/*
	 * MonoBehaviour
	 */

	private void Start()
	{
		// Starts fully transparent until Show plays the alpha tween.
		panel.alpha = 0.0f;
	}

	/*
	 * GameEvent
	 */

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.LotteryDialogShow:
				lotteryWin = (DC_LotteryWin)args[0];
				prize = (DC_GambleRollPrize)args[1];
				Show();
				break;

			case ClientEvent.LotteryDialogHide:
				Hide();
				break;
		}
	}

	public void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();
		panel.GetComponent<TweenScale>().PlayForward();
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow);

		icon.spriteName = lotteryWin.iconName;
		labelPrice.text = lotteryWin.price;

		// Posting is disabled on Game Center, and the share checkbox block is hidden there.
		mCanPost = !SocialNetwork.NetworkType.Equals(SocialNetworkType.GAME_CENTER);
		
		if (checkerBlock != null)
			checkerBlock.SetActive(mCanPost);
		
		if (soundShow != null && MainApp.sound)
		{
			NGUITools.PlaySound(soundShow);
		}
	}
	
	public void Hide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);

		panel.GetComponent<TweenScale>().PlayReverse();
		panel.GetComponent<TweenAlpha>().PlayReverse();

		// Sent on every close, shared or not, so UILottery moves on to its next queued prize.
		GameEventDispatcher.GameEvent(ClientEvent.LotteryNextRoll);
	}

	public void OnButtonCloseClick()
	{
		if (SocialNetwork.Initialized)
		{
			// Without a toggle, sharing follows only what the network allows.
			bool canShare = mCanPost;
			if (mCanPost && toggleShare != null)
				canShare = toggleShare.value;
				
			if (canShare && lotteryWin != null)
			{
				string imageUrl = string.Empty;

				try
				{
					// The config is indexed first by network id, then by the "gamble" child node.
					XmlNode rootNode = Global.postImagesConfig[SocialNetwork.NetworkType.StringID]["gamble"];

					if (rootNode != null && !string.IsNullOrEmpty(rootNode.InnerText))
					{
						// For Odnoklassniki the image is taken from the ogid attribute rather than
						// from the node text.
						if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
						{
							if (prize.type == "item")
							{
								// Item prizes are matched by their id attribute; for example, id
								// 361 selects "item[@id='361']".
								XmlNode ndItem = rootNode.SelectSingleNode("item[@id='" + prize.id + "']");
								imageUrl = ndItem.Attributes["ogid"].InnerText;
							}
							else
							{
								imageUrl = rootNode[prize.type].Attributes["ogid"].InnerText;
							}
						}
						else
						{
							if (prize.type == "item")
							{
								XmlNode ndItem = rootNode.SelectSingleNode("item[@id='" + prize.id + "']");
								imageUrl = ndItem.InnerText;
							}
							else
							{
								imageUrl = rootNode[prize.type].InnerText;
							}
						}
					}
				}
				catch(System.Exception)
				{
					// Any failed lookup, such as a missing node, leaves the image empty, and the
					// post is still sent.
					imageUrl = string.Empty;
				}

				// The text is rebuilt from the raw prize with formatted amounts, unlike
				// lotteryWin.price, which uses plain ToString.
				string text = string.Empty;
				if( prize.type == "item" )
				{
					if( prize.id == PRIZE_NITRO_ITEM_ID )
					{
						text = LocaleManager.GetString("SLOTMACHINE_PRIZE_NITRO");
					}
					else if( prize.id == PRIZE_COFFEE_ITEM_ID )
					{
						text = LocaleManager.GetString("SLOTMACHINE_PRIZE_COFFEE");
					}
					else if( prize.id == PRIZE_FUEL_ITEM_ID )
					{
						text = LocaleManager.GetString("SLOTMACHINE_PRIZE_FUEL");
					}
				}
				else if( prize.type == "reputation" )
				{
					text = LocaleManager.GetString("SLOTMACHINE_PRIZE_REPUTATION").Replace("%value%", prize.amount.ToString());
				}
				else if( prize.type == "garageSlot" )
				{
					text = LocaleManager.GetString("SLOTMACHINE_PRIZE_GARAGESLOT");
				}
				else if( prize.type == "moneyRU" )
				{
					text = LocaleManager.GetString("SLOTMACHINE_PRIZE_RUR").Replace("%value%", TextUtil.FormatPriceValue(prize.amount));
				}
				else if( prize.type == "moneyEU" )
				{
					text = LocaleManager.GetString("SLOTMACHINE_PRIZE_EUR").Replace("%value%", TextUtil.FormatPriceValue(prize.amount));
				}
				else if( prize.type == "car" )
				{
					text = LocaleManager.GetString("SLOTMACHINE_PRIZE_CAR");
				}

				string subj = LocaleManager.GetString("SLOTMACHINE_PRIZE_POST_TITLE");
				string message = LocaleManager.GetString("SLOTMACHINE_PRIZE_POST_TEXT").Replace("%value%", text);
				// The game link comes from a per-network locale key and replaces %game_url% in
				// both the subject and the message.
				string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);

				subj = subj.Replace("%game_url%", game_url);
				message = message.Replace("%game_url%", game_url);

				SocialNetwork.WallPost(subj, message, imageUrl);
				GATracker.TrackEvent("Social", "Boast offer", "slotmachine prize");
			}
		}

		Hide();
	}
}
