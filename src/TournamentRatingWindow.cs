/*
 * Tournament leaderboard dialog. Each time the window is enabled, it subscribes to the server's
 * TournamentRating event through CreateQueuedListener and requests fresh data, and Update calls
 * ProcessEventQueue every frame. OnTournamentRating rebuilds the rows, the winner block, the
 * reward text and the description. A coroutine then counts down to the next reward once per
 * second, unless the player is below the tournament's minimum level.
 */
using UnityEngine;
using System;
using System.Collections;
using CyroNor;
using CyroNor.Utils;
using CyroNor.Analytics;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.TunerLife.Net;

[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class TournamentRatingWindow : ServerEventQueueMonoBehaviour
{
	public UIGrid grid;
	public TournamentRatingWindowItem itemPrototype;
	public GameObject itemPrototypeEmpty;

	public UILabel labelWinnerName;
	public UITexture winnerAvatar;
	public UILabel labelTimeLeft;
	public UILabel labelReward;
	public UILabel labelNote;
	public UILabel labelHeader;

	private Transform mGridTransform;
	private Vector3 mItemScale;
	private DC_User mWinnerUser;
	/// <summary>
	/// Seconds until the next reward, counted down by UpdateTimer; it stays -1 until the first
	/// rating arrives.
	/// </summary>
	private int mTimeout = -1;

	void Start()
	{
		itemPrototype.gameObject.SetActive(false);
		itemPrototypeEmpty.gameObject.SetActive(false);

		mItemScale = itemPrototype.transform.localScale;

		// Prototypes are moved out of the grid, so the clearing loop never sees them. mItemScale
		// keeps their local scale for the clones.
		itemPrototype.transform.parent = grid.transform.parent;
		itemPrototypeEmpty.transform.parent = grid.transform.parent;

		labelTimeLeft.text = string.Empty;
		labelHeader.text = LocaleManager.GetString("TOURNAMENT_HEADER");
		// Below the minimum level, the header also shows the required level.
		if(CyroNor.TunerLife.Global.Server.Tournament.MinLevel > Player.UserInfo.level)
		{
			labelHeader.text += " " + LocaleManager.GetString("TOURNAMENT_HEADER_LEVEL").Replace("%level%", CyroNor.TunerLife.Global.Server.Tournament.MinLevel.ToString());
		}

		mGridTransform = grid.transform;
	}
	
	// User action
	public static void Show()
	{
		GameObject window = CyroNor.UIDialogWindow.Show("UI/_Panels/TournamentRatingWindow", false);
		CyroNor.UIDialogWindow dialogWindow = window.GetComponent<CyroNor.UIDialogWindow>();
		
		TweenAlpha tAlpha = dialogWindow.panel.GetComponent<TweenAlpha>();
		if(tAlpha != null)
		{
			tAlpha.PlayForward();
		}
		
		TweenScale tScale = dialogWindow.panel.GetComponent<TweenScale>();
		if(tScale != null)
		{
			tScale.PlayForward();
		}
	}
	
	/// <summary>
	/// Hides the first TournamentRatingWindow found in the scene, if there is one.
	/// </summary>
	public static void TryHide()
	{
		TournamentRatingWindow window = FindObjectOfType<TournamentRatingWindow>();
		if(window != null)
		{
			CyroNor.UIDialogWindow dialog = window.GetComponent<CyroNor.UIDialogWindow>();
			if(dialog != null)
			{
				dialog.Hide();
			}
		}
	}
	
	void OnEnable()
	{
		// The request is sent on every enable, so reopening the window refreshes the list.
		CyroNor.TunerLife.Global.Server.TournamentRating += CreateQueuedListener(OnTournamentRating);
		CyroNor.TunerLife.Global.Server.Tournament.Request();
	}
	
	void Update()
	{
		ProcessEventQueue();
	}
	
	void OnTournamentRating(DataEventArgs e)
	{
		// Only active children are destroyed, so inactive objects under the grid survive the
		// rebuild.
		for(int i = mGridTransform.childCount - 1; i >= 0; i--)
		{
			GameObject child = mGridTransform.GetChild(i).gameObject;
			if(child.activeSelf)
			{
				Destroy(child);
			}
		}

		if(CyroNor.TunerLife.Global.Server.Tournament.Winner != null && CyroNor.TunerLife.Global.Server.Tournament.Winner.networkInfo != null)
		{
			// With a winner, the name is transliterated for any locale other than ru, and the
			// avatar uses an already loaded texture or is fetched from photo_medium. Otherwise the
			// placeholder text is shown and ShowWinnerPopUp does nothing.
			DC_NetworkInfo networkinfo = DataClass.Parse<DC_NetworkInfo>(CyroNor.TunerLife.Global.Server.Tournament.Winner.networkInfo);
			
			mWinnerUser = User.SetNetworkInfo(networkinfo);
			
			string name = networkinfo.first_name + " " + networkinfo.last_name;
			if(CyroNor.TunerLife.AppConfig.locale != "ru")
			{
				name = Translit.Transliterate(name);
			}
			
			labelWinnerName.text = name;
			
			if(networkinfo.avatar != null)
			{
				winnerAvatar.mainTexture = networkinfo.avatar;
			}
			else
			{
				ImageLoader.Load(networkinfo.photo_medium, winnerAvatar, false);
			}
		}
		else
		{
			mWinnerUser = null;
			labelWinnerName.text = LocaleManager.GetString("TOURNAMENT_WINNER_EMPTY");
		}
		

		// Rows are numbered from 1. If the viewer has not appeared by the sixth entry, that row
		// shows the viewer's profile and MyPoints instead.
		int place = 1;
		bool viewerInTopList = false;
		
		foreach(ExpandoObject item in CyroNor.TunerLife.Global.Server.Tournament.RatingList)
		{
			ExpandoObject networkinfoObject = (ExpandoObject)item["networkinfo"];
			DC_NetworkInfo networkinfo = DataClass.Parse<DC_NetworkInfo>(networkinfoObject);

			int points = (int)item["rating"];
			
			viewerInTopList = viewerInTopList || (networkinfo.id == SocialNetwork.ViewerID);
			if(place == 6 && ! viewerInTopList)
			{
				// Last element
				networkinfo = DataClass.Parse<DC_NetworkInfo>(SocialNetwork.ViewerProfile.ToObject());
				points = CyroNor.TunerLife.Global.Server.Tournament.MyPoints;
			}
			
			TournamentRatingWindowItem newItem = Instantiate(itemPrototype);
			// Assigning the parent preserves world scale, so the local scale is reset to the
			// prototype's value.
			newItem.transform.parent = mGridTransform;
			newItem.transform.localScale = mItemScale;
			
			newItem.SetData(place, networkinfo, points);
			
			newItem.gameObject.SetActive(true);
			
			place ++;
		}
		
		// A shorter list without the viewer gets the viewer appended. With four entries, place
		// ends at 5, so the viewer row shows place 5. If the sixth row was already replaced, place
		// is 7 and nothing is added.
		if(place < 7 && ! viewerInTopList)
		{
			TournamentRatingWindowItem newItem = Instantiate(itemPrototype);
			newItem.transform.parent = mGridTransform;
			newItem.transform.localScale = mItemScale;
			
			newItem.SetData(Mathf.Min(place, 6), SocialNetwork.ViewerProfile, CyroNor.TunerLife.Global.Server.Tournament.MyPoints);
			
			newItem.gameObject.SetActive(true);
		}

		grid.Reposition();
		
		// A car name takes priority over EUR money, then RUR money. With none of them, the label
		// keeps its previous text.
		if(!string.IsNullOrEmpty(Global.Server.Tournament.EventRewardCarName))
		{
			// CAR
			labelReward.text = Global.Server.Tournament.EventRewardCarName;
		}
		else if(Global.Server.Tournament.EventRewardMoneyEUR > 0)
		{
			labelReward.text = Global.Server.Tournament.EventRewardMoneyEUR.ToString();
		}
		else if(Global.Server.Tournament.EventRewardMoneyRUR > 0)
		{
			labelReward.text = Global.Server.Tournament.EventRewardMoneyRUR.ToString();
		}
		
		// %hours% is filled with EventTimeout, and %car% with the required model's name, or with
		// the all-cars text when CarModelID is zero or less.
		string description = LocaleManager.GetString("TOURNAMENT_DESCRIPTION").Replace("%hours%", Global.Server.Tournament.EventTimeout.ToString());
		if(Global.Server.Tournament.CarModelID > 0)
		{
			description = description.Replace("%car%", ShopModule.GetCarByModelID(CyroNor.TunerLife.Global.Server.Tournament.CarModelID).name);
		}
		else
		{
			description = description.Replace("%car%", LocaleManager.GetString("TOURNAMENT_DESCRIPTION_ALL_CARS"));
		}
		labelNote.text = description;
		
		mTimeout = CyroNor.TunerLife.Global.Server.Tournament.NextRewardTimeout;
		// Stopping first keeps a single countdown running when ratings arrive more than once;
		// otherwise mTimeout would drop by two each second.
		StopCoroutine("UpdateTimer");
		// Below the minimum level, the timer label shows the level requirement and no countdown
		// runs.
		if(CyroNor.TunerLife.Global.Server.Tournament.MinLevel > Player.UserInfo.level)
		{
			labelTimeLeft.text = LocaleManager.GetString("TOURNAMENT_LEVEL_NEEDED").Replace("%level%", CyroNor.TunerLife.Global.Server.Tournament.MinLevel.ToString());
		}
		else
		{
			StartCoroutine("UpdateTimer");
		}
	}
	
	IEnumerator UpdateTimer()
	{
		WaitForSeconds waiter = new WaitForSeconds(1.0f);
		// Shows the time, waits one second, then decrements. A timeout already at zero or below
		// skips the loop and shows zero.
		while(mTimeout > 0)
		{
			labelTimeLeft.text = LocaleManager.GetString("TOURNAMENT_TIMER").Replace("%time%", CyroNor.TunerLife.Global.TimeToString(mTimeout));
			yield return waiter;
			
			mTimeout -= 1;
		}
		
		mTimeout = 0;
		labelTimeLeft.text = LocaleManager.GetString("TOURNAMENT_TIMER").Replace("%time%", CyroNor.TunerLife.Global.TimeToString(mTimeout));
	}
	
	void OnDisable()
	{
		StopCoroutine("UpdateTimer");
	}
	
	// Messages
	public void ShowWinnerPopUp()
	{
		if(mWinnerUser != null)
		{
			GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, new object[]{mWinnerUser});
		}
	}
}
