/*
 * Drives a three-reel slot machine. Show asks the server for gamble state, and its timeLeft starts
 * a countdown that requests state again when it reaches zero. Lever1 costs one EU per roll. Lever2
 * rolls free when the countdown is zero and otherwise costs 10000 RU; balances are decremented
 * locally right after the request. The roll response carries a list of prizes that ParsePrize
 * consumes one at a time: it sets the reel icons and a DC_LotteryWin, then starts the reel tweens.
 * After a pause, EndRoll either opens the win dialog or goes straight to the next prize, and the
 * wait flag blocks both levers until the prize list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroNor;
using CyroNor.Snipe;
using CyroNor.Utils;
using CyroNor.Analytics;
using CyroNor.TunerLife;

public class UILottery : GameEvent
{
	private const int NITRO_ITEM_ID = 361;
	private const int FUEL_ITEM_ID = 363;
	private const int COFFE_ITEM_ID = 364;
	private const string ICON_NITRO = "Nitro";
	private const string ICON_FUEL = "Fuel";
	private const string ICON_COFFEE = "Coffee";
	private const string ICON_CROWBAR = "Crowbar";
	private const string ICON_EUR = "EUR";
	private const string ICON_RUR = "RUR";
	private const string ICON_REPUTATION = "Reputation";
	private const string ICON_PRM = "PRM";
	private const string ICON_SLOT = "Slot";
	private const string ICON_SPRAY = "Spray";
	private const string ICON_TOOLS = "Tools";

	public UIPanel panel;
	public UIPanel panelHelp;

	public UISpriteAnimation lever1;
	public UISpriteAnimation lever2;
	public UILabel labelLever2;

	public GameObject objTimer;
	public UILabel labelTimer;

	public UILabel labelTicker;
	
	public UILabel labelFreeTurnAvailable;

	public GameObject slotsReady;
	
	public List<TweenAlpha> tweenSlots;

	public List<UISprite> spriteSlots;

	// server result
	public DC_GambleGet gambleGet;
	private DC_GambleRoll gambleRoll;
	/// <summary>
	/// Set when a lever is pulled and cleared only when NextRoll finds no prizes left.
	/// </summary>
	private bool wait = false;
	private DC_GambleRollPrize prize;
	private DC_LotteryWin lotteryWin;

	/// <summary>
	/// Seconds until the free roll; 0 means no countdown is running and Lever2 rolls free.
	/// </summary>
	private float timer = 0.0f;

	// Sound
	public AudioClip soundLever;
	public AudioClip soundExhaust;
	public AudioClip soundStopSlot;
	public AudioSource rollingSlotsAudioSource;


	/*
	 * MonoBehaviour
	 */

	private void Start()
	{
		if (objTimer != null)
		{
			objTimer.SetActive(false);
		}

		if (labelFreeTurnAvailable != null)
		{
			labelFreeTurnAvailable.gameObject.SetActive(false);
		}
	}
	
	private void OnEnable() 
	{
		if (rollingSlotsAudioSource != null)
		{
			// The looping reel sound source is enabled only when game sound is on.
			rollingSlotsAudioSource.enabled = MainApp.sound;
		}
	}

	/*
	 * GameEvent
	 */

	public override void OnGameEvent(ClientEvent eName, params object[] args)
	{
		switch (eName)
		{
			case ClientEvent.SceneSetted:
				GarageSceneType scene = (GarageSceneType)args[0];
				if (scene == GarageSceneType.Lottery)
				{
					Show();
				}
				else
				{
					Hide();
				}
				
				break;
				
			case ClientEvent.ResponseGambleGet:
				gambleGet = DataClass.Parse<DC_GambleGet>((ExpandoObject)args[0]);
				UpdateTimer();
				break;
				
			case ClientEvent.ResponseGambleRoll:
				gambleRoll = DataClass.Parse<DC_GambleRoll>((ExpandoObject)args[0]);
				ParsePrize();
				break;
				
			case ClientEvent.LotteryNextRoll:
				NextRoll();
				break;
		}
	}

	private void Show()
	{
		panel.GetComponent<TweenAlpha>().PlayForward();

		Request.GambleGet();

		labelTicker.text = LocaleManager.GetString("SLOTMACHINE_WELCOME");
	}

	private void Hide()
	{
		panel.GetComponent<TweenAlpha>().PlayReverse();
	}

	private void Update()
	{
		// A zero timer is idle; once the countdown reaches zero it stays idle until a GambleGet
		// response sets it again.
		if (timer == 0.0f)
		{
			return;
		}

		timer -= Time.deltaTime;

		// For example, a timer of 0.5 with a deltaTime of 0.6 drops to -0.1, is clamped to 0, and
		// triggers one state request.
		if (timer <= 0.0f)
		{
			timer = 0.0f;
			Request.GambleGet();
		}

		// The countdown label is refreshed only while the panel is at least partly visible.
		if (panel.alpha > 0.0f)
		{
			labelTimer.text = Lib.FloatToTime(timer);
		}
	}

	/*
	 * Input
	 */

	public void Lever1()
	{
		if (wait)
			return;

		// A paid EU roll needs at least one EU; otherwise the pull is ignored.
		if (Player.GetUserInfo().moneyEU <= 0)
			return;

		wait = true;
		slotsReady.SetActive(false);
		lever1.ResetToBeginning();
		lever1.enabled = true;

		Request.GambleRoll(0);
		// The balance is reduced locally rather than taken from the roll response.
		Player.GetUserInfo().moneyEU--;
		GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
		if (soundLever != null && MainApp.sound)
		{
			NGUITools.PlaySound(soundLever);
		}
	}

	public void Lever2()
	{
		if (wait)
			return;

		// The RU balance is checked only for the paid roll; with the timer at zero the roll is
		// free.
		if (timer > 0.0f)
		{
			if (Player.GetUserInfo().moneyRU < 10000)
				return;
		}

		wait = true;
		slotsReady.SetActive(false);
		lever2.ResetToBeginning();
		lever2.enabled = true;

		if (timer == 0.0f)
		{
			// The free roll is type 2, and the state is requested again so the timer and lever
			// label update.
			Request.GambleRoll(2);

			Request.GambleGet();
		}
		else
		{
			Request.GambleRoll(1);
			Player.GetUserInfo().moneyRU -= 10000;
			GameEventDispatcher.GameEvent(ClientEvent.PlayerDataChanged);
		}

		if (soundLever != null && MainApp.sound)
		{
			NGUITools.PlaySound(soundLever);
		}
	}
	
	public void EndRoll()
	{
		foreach (TweenAlpha tween in tweenSlots)
		{
			tween.enabled = false;
		}
		
		StartCoroutine(ProcessEndRoll());
	}
	
	private IEnumerator ProcessEndRoll()
	{
		// Leaves the stopped reels on screen for 1.5 seconds before the result is handled.
		yield return new WaitForSeconds(1.5f);
		
		// SetSlots leaves price empty for a "nothing" prize, which skips the dialog and moves to
		// the next queued prize.
		if (lotteryWin.price != string.Empty)
		{
			Player.SetLotteryWin(lotteryWin);
			GameEventDispatcher.GameEvent(ClientEvent.LotteryDialogShow, lotteryWin, prize);
			labelTicker.text = LocaleManager.GetString("SLOTMACHINE_LAST_PRIZE").Replace("%value%", lotteryWin.price);
		}
		else
		{
			NextRoll();
		}
	}

	public void NextRoll()
	{
		// Reached from ProcessEndRoll or from the win dialog's LotteryNextRoll event; with no
		// prizes left the levers are unlocked and the reels reset.
		if (gambleRoll.prizes.Count == 0)
		{
            wait = false;
			slotsReady.SetActive(true);
			
			foreach (TweenAlpha tween in tweenSlots)
			{
				tween.ResetToBeginning();
			}
		}
		else
		{
			ParsePrize();
		}
	}

	private void ParsePrize()
	{
		if (gambleRoll.prizes == null || gambleRoll.prizes.Count == 0)
		{
			return;
		}

		// Taking and removing the first prize shrinks the queue by one on each spin.
		prize = gambleRoll.prizes[0];
		gambleRoll.prizes.Remove(prize);

		if (prize.addToWinners)
		{
			Request.GambleGet();
		}

		SetSlots(prize);
	}

	private void SetSlots(DC_GambleRollPrize prize)
	{
		lotteryWin = new DC_LotteryWin();

		// An unmatched item id or amount leaves all three entries at 0, which gives the sprite
		// name "icon0".
		int[] slotIcons = new int[3];
		if (prize.type == "nothing")
		{
			lotteryWin.price = string.Empty;

			slotIcons = GetIcons(0);
		}
		else
		{
			// A type containing "nothing" anywhere is not tracked; "car" is reported as the
			// superprize.
			if (!string.IsNullOrEmpty(prize.type) && prize.type.IndexOf("nothing") < 0)
			{
				GATracker.TrackEvent("Social", "Boast offer", (prize.type == "car") ? "slotmachine superprize" : "slotmachine prize");
			}
			
			switch (prize.type)
			{
				case "item":
					switch (prize.id)
					{
						case NITRO_ITEM_ID:
							lotteryWin.iconName = ICON_NITRO;
							lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_NITRO");

							// Passing true shows three matching icons; without it, only two of the
							// three match.
							slotIcons = GetIcons(11, true);
							break;

						case FUEL_ITEM_ID:
							lotteryWin.iconName = ICON_FUEL;
							lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_FUEL");

							slotIcons = GetIcons(11);
							break;

						case COFFE_ITEM_ID:
							lotteryWin.iconName = ICON_COFFEE;
							lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_COFFEE");

							slotIcons = GetIcons(9, true);
							break;
					}

					// Runs after any item prize, including an unmatched id, so user data is
					// refreshed.
					Request.GetUserInfo();
					break;

				case "reputation":
					lotteryWin.iconName = ICON_REPUTATION;
					lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_REPUTATION").Replace("%value%", prize.amount.ToString());
					lotteryWin.addReputation = prize.amount;

					slotIcons = GetIcons(9);
					break;

				case "garageSlot":
					lotteryWin.iconName = ICON_SLOT;
					lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_GARAGESLOT");

					slotIcons = GetIcons(4);

					Request.GetUserInfo();
					break;

				case "moneyRU":
					lotteryWin.iconName = ICON_RUR;
					lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_RUR").Replace("%value%", prize.amount.ToString());
					lotteryWin.addMoneyRU = prize.amount;

					switch (prize.amount)
					{
						case 20000:slotIcons = GetIcons(6);break;
						case 100000:slotIcons = GetIcons(6, true);break;
					}
					break;

				case "moneyEU":
					lotteryWin.iconName = ICON_EUR;
					lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_EUR").Replace("%value%", prize.amount.ToString());
					lotteryWin.addMoneyEU = prize.amount;
					
					switch (prize.amount) 
					{
						case 2:slotIcons = GetIcons(8);break;
						case 10:slotIcons = GetIcons(4, true);break;
						case 100:slotIcons = GetIcons(8, true);break;
						case 200:slotIcons = GetIcons(2);break;
					}
					break;

				case "car":
					lotteryWin.iconName = ICON_TOOLS;
					lotteryWin.price = LocaleManager.GetString("SLOTMACHINE_PRIZE_CAR");

					slotIcons = GetIcons(2, true);
					Request.GetUserInfo();
					break;
			}
		}

		// Icon numbers map to sprite names; for example, 6 becomes "icon6".
		for (int i = 0; i < 3; i++)
		{
			UISprite sprite = spriteSlots[i];
			sprite.spriteName = "icon" + slotIcons[i];
		}

		foreach (TweenAlpha tween in tweenSlots)
		{
			// Restarting the tweens spins the reels again; EndRoll disables them when the spin
			// ends.
			tween.ResetToBeginning();
			tween.enabled = true;
			tween.PlayForward();
		}
	}

	/// <summary>
	/// With iconID 0, rolls three distinct random icons in 1 to 12; the +1 is needed because
	/// integer Random.Range excludes its maximum. Otherwise all three reels get iconID, and unless
	/// allSlots is set, one random reel (0 to 2) is rerolled until it differs. For example,
	/// GetIcons(9) might return {9, 4, 9}.
	/// </summary>
	private int[] GetIcons(int iconID, bool allSlots = false)
	{
		int iconIdMin = 1;
		int iconIdMax = 12;
		int[] icons = new int[3];

		if (iconID == 0)
		{
			do
			{
				icons[0] = Random.Range(iconIdMin, iconIdMax + 1);
				icons[1] = Random.Range(iconIdMin, iconIdMax + 1);
				icons[2] = Random.Range(iconIdMin, iconIdMax + 1);
			}
			while (icons[0] == icons[1] || icons[0] == icons[2] || icons[1] == icons[2]);
		}
		else
		{
			icons[0] = iconID;
			icons[1] = iconID;
			icons[2] = iconID;

			if (!allSlots)
			{
				int slotNum = Random.Range(0, 3);
				do
				{
					icons[slotNum] = Random.Range(iconIdMin, iconIdMax + 1);
				}
				while (icons[slotNum] == iconID);
			}
		}

		return icons;
	}
	
	public void HelpShow()
	{
		panelHelp.GetComponent<TweenAlpha>().PlayForward();
		// Gives the fader HelpHide as its callback.
		GameEventDispatcher.GameEvent(ClientEvent.FaderShow, (System.Action)HelpHide);
	}
	
	public void HelpHide()
	{
		GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
		panelHelp.GetComponent<TweenAlpha>().PlayReverse();
	}
	
	private void UpdateTimer()
	{
		// The server's seconds until the free roll feed the countdown in Update; zero switches
		// Lever2 to its free label.
		timer = gambleGet.timeLeft;
		
		if (gambleGet.timeLeft == 0.0f)
		{
			objTimer.SetActive(false);
			labelLever2.text = LocaleManager.GetString("SLOTMACHINE_LEVER_FREE");
			if (labelFreeTurnAvailable != null)
			{
				labelFreeTurnAvailable.gameObject.SetActive(true);
			}
		}
		else
		{
			objTimer.SetActive(true);
			labelLever2.text = LocaleManager.GetString("SLOTMACHINE_LEVER_RUR");
			if (labelFreeTurnAvailable != null)
			{
				labelFreeTurnAvailable.gameObject.SetActive(false);
			}
		}
	}
	
	public void PlayStopSlotSound()
    {
        if(soundStopSlot != null && MainApp.sound)
        {
            NGUITools.PlaySound(soundStopSlot);
        }
    }
}
