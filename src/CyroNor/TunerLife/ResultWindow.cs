/*
 * Fills and drives the post-race results panel, with the player in the left column and the
 * opponent in the right. Start caches child labels and icons by name. Clear resets them to
 * placeholders, FillPreresults shows locally measured figures, and FillResults overwrites both
 * sides from the server's result data, where index 0 of each list is the player and index 1 the
 * opponent. In a championship race the bet and reputation rows give way to win or lose medal
 * containers, which FillTrackWin and FillTrackKing fill. Social network data, when present,
 * replaces names and loads avatars through coroutines, and TakeScreenshot captures the screen and
 * posts it through the current network's provider.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Utils;
using CyroNor.Social;

namespace CyroNor.TunerLife
{
	public class ResultWindow : MonoBehaviour
	{
		/// <summary>
		/// Camera used by DoTakeScreenshot to project the results panel corner into screen space.
		/// </summary>
		public Camera ui_camera;

		/// <summary>
		/// TakeScreenshot disables this button and Clear is the only place in this class that
		/// enables it again, so further captures wait until Clear runs.
		/// </summary>
		public UIButton btnScreenshot;

		/// <summary>
		/// Left column widgets are found by child name in Start and are null when the child is
		/// missing. Every write goes through SetLabelText or a null check, so a missing child only
		/// leaves that field blank.
		/// </summary>
		private UILabel mLeftUserNameLabel;
		private UILabel mLeftCarInfoLabel;
		private UILabel mLeftTimeLabel;
		private UILabel mLeftSpeedLabel;
		private UILabel mLeftAccelerationLabel;
		private UILabel mLeftBetValueLabel;
		private UILabel mLeftBetCurrencyLabel;
		private UILabel mLeftComissionLabel;
		private UILabel mLeftReputationLabel;
		private UILabel mLeftReputationValueLabel;
		private UILabel mLeftVictoryLabel;
		private UILabel mLeftRatingLabel;

		private GameObject mLeftNitroIcon;
		private GameObject mLeftFuelIcon;

		/// <summary>
		/// The right column mirrors the left one and shows the opponent.
		/// </summary>
		private UILabel mRightUserNameLabel;
		private UILabel mRightCarInfoLabel;
		private UILabel mRightTimeLabel;
		private UILabel mRightSpeedLabel;
		private UILabel mRightAccelerationLabel;
		private UILabel mRightBetValueLabel;
		private UILabel mRightBetCurrencyLabel;
		private UILabel mRightComissionLabel;
		private UILabel mRightReputationLabel;
		private UILabel mRightReputationValueLabel;
		private UILabel mRightVictoryLabel;
		private UILabel mRightRatingLabel;

		private GameObject mRightNitroIcon;
		private GameObject mRightFuelIcon;

		/// <summary>
		/// The victory flags also parent the winner labels, so Start looks those labels up under
		/// them.
		/// </summary>
		private GameObject mLeftVictoryFlag;
		private GameObject mRightVictoryFlag;

		/// <summary>
		/// Each help button is shown only when a commission above zero is displayed on its side.
		/// </summary>
		private GameObject mBtnCommissionHelpLeft;
		private GameObject mBtnCommissionHelpRight;

		/// <summary>
		/// These are found with GameObject.Find across the scene rather than under this transform,
		/// and each must carry a UI2DSprite for the avatar coroutine.
		/// </summary>
		private GameObject mLeftAvatarContainer;
		private GameObject mRightAvatarContainer;

		/// <summary>
		/// FillPreresults and FillResults read these without null checks, so they must be set
		/// before either runs.
		/// </summary>
		internal RaceCarParameters mPlayerCarParams;
		internal RaceCarParameters mOpponentCarParams;

		/// <summary>
		/// Caption of the restart button, switched between the ordinary race text and the
		/// championship repeat text.
		/// </summary>
		public UILabel btnRestartLabel;

		/// <summary>
		/// These championship widgets are used when the race is a championship challenge, and
		/// ChampionshipHideContainer is hidden in that case.
		/// </summary>
		[Header("Championship Map")]
		public GameObject ChampionshipHideContainer;

		/// <summary>
		/// The lose container shows the medal while the last medal count is under 3 and the crown
		/// otherwise.
		/// </summary>
		public GameObject ChampionshipLoseContainer;
		public GameObject ChampionshipLoseMedal;
		public GameObject ChampionshipLoseCrown;

		public GameObject ChampionshipWinContainer;
		public UILabel ChampionshipWinRewardValue;
		public UILabel ChampionshipWinRewardCurrency;

		/// <summary>
		/// FillTrackWin and FillTrackKing call SetActive on these objects without null checks, so
		/// each must be assigned.
		/// </summary>
		public GameObject ChampionshipWinMedalBronze;
		public GameObject ChampionshipWinMedalSilver;
		public GameObject ChampionshipWinMedalGold;
		public GameObject ChampionshipWinCrown;

		/// <summary>
		/// Children are looked up once here. Transform.FindChild searches direct children by name
		/// or slash path, so renaming or re-nesting a child in the prefab turns its field null and
		/// its value silently stops showing. Both victory labels get the localized winner text only
		/// here; later code only toggles their flags.
		/// </summary>
		void Start()
		{
			mLeftVictoryFlag = FindChildGameObject("ResultsLeftVictory");
			mRightVictoryFlag = FindChildGameObject("ResultsRightVictory");

			mLeftVictoryLabel = FindChildLabel(mLeftVictoryFlag, "ResultsLeftVictoryLabel");
			mRightVictoryLabel = FindChildLabel(mRightVictoryFlag, "ResultsRightVictoryLabel");

			SetLabelText(mLeftVictoryLabel, LocaleManager.GetString("RACE_RESULT_WINNER"));
			SetLabelText(mRightVictoryLabel, LocaleManager.GetString("RACE_RESULT_WINNER"));

			mLeftUserNameLabel = FindChildLabel("ResultsLeftUsernameLabel");
			mLeftCarInfoLabel = FindChildLabel("ResultsLeftCarInfoLabel");
			mLeftTimeLabel = FindChildLabel("ResultsLeftTimeValueLabel");
			mLeftSpeedLabel = FindChildLabel("ResultsLeftSpeedValueLabel");
			mLeftAccelerationLabel = FindChildLabel("ResultsLeftAccelerationLabel");
			mLeftBetValueLabel = FindChildLabel("ResultsLeftRurValueLabel");
			mLeftBetCurrencyLabel = FindChildLabel("ResultsLeftRurLabel");
			mLeftComissionLabel = FindChildLabel("ResultsLeftComissionLabel");
			mLeftReputationLabel = FindChildLabel("ResultsLeftReputationLabel");
			mLeftReputationValueLabel = FindChildLabel("ResultsLeftReputationValueLabel");
			mLeftRatingLabel = FindChildLabel("ResultsLeftRatingLabel");

			mLeftNitroIcon = FindChildGameObject("ResultsLeftNosSign");
			mLeftFuelIcon = FindChildGameObject("ResultsLeftFuelSign");

			mRightUserNameLabel = FindChildLabel("ResultsRightUsernameLabel");
			mRightCarInfoLabel = FindChildLabel("ResultsRightCarInfoLabel");
			mRightTimeLabel = FindChildLabel("ResultsRightTimeValueLabel");
			mRightSpeedLabel = FindChildLabel("ResultsRightSpeedValueLabel");
			mRightAccelerationLabel = FindChildLabel("ResultsRightAccelerationLabel");
			mRightBetValueLabel = FindChildLabel("ResultsRightRurValueLabel");
			mRightBetCurrencyLabel = FindChildLabel("ResultsRightRurLabel");
			mRightComissionLabel = FindChildLabel("ResultsRightComissionLabel");
			mRightReputationLabel = FindChildLabel("ResultsRightReputationLabel");
			mRightReputationValueLabel = FindChildLabel("ResultsRightReputationValueLabel");
			mRightRatingLabel = FindChildLabel("ResultsRightRatingLabel");

			mRightNitroIcon = FindChildGameObject("ResultsRightNosSign");
			mRightFuelIcon = FindChildGameObject("ResultsRightFuelSign");

			mBtnCommissionHelpLeft = FindChildGameObject("BtnLeftHelp");
			mBtnCommissionHelpRight = FindChildGameObject("BtnRightHelp");

			mLeftAvatarContainer = GameObject.Find("ResultLeftAvatarBack");
			mRightAvatarContainer = GameObject.Find("ResultRightAvatarBack");
		} // void Start()


		/// <summary>
		/// Returns the named child's GameObject, or null, so Start can cache optional widgets
		/// without throwing.
		/// </summary>
		private GameObject FindChildGameObject(string object_name)
		{
			Transform tr = this.transform.FindChild(object_name);
			return tr != null ? tr.gameObject : null;
		}

		private UILabel FindChildLabel(string object_name)
		{
			Transform tr = this.transform.FindChild(object_name);
			return tr != null ? tr.GetComponent<UILabel>() : null;
		}

		/// <summary>
		/// Returns null when the parent is missing, so a missing victory flag yields a null label
		/// rather than an exception.
		/// </summary>
		private UILabel FindChildLabel(GameObject parent, string object_name)
		{
			if (parent == null)
				return null;

			Transform tr = parent.transform.FindChild(object_name);
			return tr != null ? tr.GetComponent<UILabel>() : null;
		}

		/// <summary>
		/// All label writes go through these overloads, so a label missing from the prefab is
		/// skipped.
		/// </summary>
		private void SetLabelText(UILabel label, string text)
		{
			if (label != null)
				label.text = text;
		}

		private void SetLabelText(UILabel label, string text, Color color)
		{
			if (label != null)
			{
				label.text = text;
				label.color = color;
			}
		}

		/// <summary>
		/// Resets both columns to placeholders: "---" for time and speed, "-" inside the
		/// acceleration template, and empty bet, commission and reputation text, with flags, icons
		/// and help buttons hidden. Names come from RaceState, which FillResultWindowPlayersInfo
		/// may already have replaced with network names.
		/// </summary>
		public void Clear()
		{
			// left
			SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);
			SetLabelText(mLeftCarInfoLabel, string.Empty);
			SetLabelText(mLeftTimeLabel, "---");
			SetLabelText(mLeftSpeedLabel, "---");
			SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
			SetLabelText(mLeftBetValueLabel, string.Empty);
			SetLabelText(mLeftBetCurrencyLabel, string.Empty);
			SetLabelText(mLeftComissionLabel, string.Empty);
			if (mBtnCommissionHelpLeft)
				mBtnCommissionHelpLeft.SetActive(false);

			SetLabelText(mLeftReputationValueLabel, string.Empty);
			SetLabelText(mLeftReputationLabel, string.Empty);
			if (mLeftVictoryFlag != null)
				mLeftVictoryFlag.SetActive(false);
			if (mLeftNitroIcon != null)
				mLeftNitroIcon.SetActive(false);
			if (mLeftFuelIcon != null)
				mLeftFuelIcon.SetActive(false);

			// right
			SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);
			SetLabelText(mRightCarInfoLabel, string.Empty);
			SetLabelText(mRightTimeLabel, "---");
			SetLabelText(mRightSpeedLabel, "---");
			SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
			SetLabelText(mRightBetValueLabel, string.Empty);
			SetLabelText(mRightBetCurrencyLabel, string.Empty);
			SetLabelText(mRightComissionLabel, string.Empty);
			if (mBtnCommissionHelpRight)
				mBtnCommissionHelpRight.SetActive(false);

			SetLabelText(mRightReputationValueLabel, string.Empty);
			SetLabelText(mRightReputationLabel, string.Empty);

			if (mRightVictoryFlag != null)
				mRightVictoryFlag.SetActive(false);
			if (mRightNitroIcon != null)
				mRightNitroIcon.SetActive(false);
			if (mRightFuelIcon != null)
				mRightFuelIcon.SetActive(false);

			// StartCoroutine fails on an inactive object, and FillResultWindowPlayersInfo starts
			// avatar downloads, so the refresh runs only while the window is active.
			if (gameObject.activeSelf && SocialNetwork.Initialized)
				FillResultWindowPlayersInfo();

			// Re-arms the screenshot button that TakeScreenshot disabled.
			if (btnScreenshot != null)
				btnScreenshot.isEnabled = true;
		}

		/// <summary>
		/// Shows the player's own figures from local data before the server result arrives, and
		/// only the left column is touched. Time, speed and acceleration appear only once RaceState
		/// reports the race finished; otherwise the time and speed read a single space and the
		/// acceleration is empty.
		/// </summary>
		public void FillPreresults()
		{
			float raceTime = RaceState.RaceTime;
			// Car name and power come from Global.Server.Pers.Info and are joined on a newline.
			string left_text = Convert.ToString(Global.Server.Pers.Info["carName"]);
			left_text = left_text + "\n" + Convert.ToString(Global.Server.Pers.Info["carPower"]);
			SetLabelText(mLeftCarInfoLabel, left_text);

			// This is the same championship switch as in FillResults, so the layout is right even
			// before results come in.
			if(!Global.Server.Race.championship_challenge)
			{
				if(ChampionshipHideContainer != null)
				{
					ChampionshipHideContainer.SetActive(true);
				}

				btnRestartLabel.text = LocaleManager.GetString("RACE_RESULT_BTN_RACE");
			}
			else
			{
				if(ChampionshipHideContainer != null)
				{
					ChampionshipHideContainer.SetActive(false);
				}

				btnRestartLabel.text = LocaleManager.GetString("СHAMPIONSHIP_RESULT_REPEAT");
			}

			// Race time is shown with three decimals, so 12.3456 becomes "12.346".
			SetLabelText(mLeftTimeLabel, (RaceState.mRaceFinished == true ? raceTime.ToString("F3") : " "));
			float speed = 0;
			float r100 = 0;
				// Speed: mSpeed 30.5 times 3.6 is 109.8, rounded to 110 and shown as "110.00".
				// Acceleration is rounded to hundredths by scaling: 7.456 becomes 745.6, then 746,
				// then 7.46 after the division below. The "en" locale divides both values by
				// Global.KM_PER_MILE first.
				if (Global.Server.Locale != "en")
				{
					speed = (Mathf.Round(mPlayerCarParams.mSpeed * 3.6f));
					r100 = (Mathf.Round((100 * mPlayerCarParams.Reached100kmhTime)));
				}
				else
				{
					speed = (Mathf.Round((mPlayerCarParams.mSpeed / Global.KM_PER_MILE) * 3.6f));
					r100 = (Mathf.Round(100 * (mPlayerCarParams.Reached100kmhTime / Global.KM_PER_MILE)));
				}
				SetLabelText(mLeftSpeedLabel, (RaceState.mRaceFinished == true ? speed.ToString("F2") : " "));
				SetLabelText(mLeftAccelerationLabel, (RaceState.mRaceFinished == true ? LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", (r100 / 100).ToString("F2")) : string.Empty));
		}

		/// <summary>
		/// Fills both columns from the server result. Lists under keys such as cars, enginePower,
		/// resultTime, finishSpeed, bet and reputation hold the player at index 0 and the opponent
		/// at index 1. isWinner is from the player's view, so the right column takes the opposite
		/// sign, color and flag. Null data leaves the window unchanged.
		/// </summary>
		public void FillResults(ExpandoObject data)
		{
			if (data != null)
			{
				// A won race asks for a rating once back in the garage.
				if ((bool)data["isWinner"])
					RateGameWindow.Show();

				// With no stake the commission list is replaced by two zeros, so both commission
				// labels come out blank and both help buttons are hidden.
				if ((int)((ArrayList)data["bet"])[0] <= 0)
				{
					ArrayList betCommissions = new ArrayList();

					betCommissions.Add(0);
					betCommissions.Add(0);

					data["betCommission"] = betCommissions;
				}

				//
				// LEFT
				//
				SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);

				// Engine power is rounded to two decimals: 123.456 times 100 is 12345.6, which
				// rounds to 12346 and divides back to 123.46.
				string car_info = Convert.ToString(((ArrayList)data["cars"])[0]);
				car_info = car_info + "\n" + LocaleManager.GetString("RACE_RESULT_POWER").Replace("%value%",
					Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["enginePower"])[0]) * 100.0f) / 100.0f));
				SetLabelText(mLeftCarInfoLabel, car_info);

				// resultTime is in milliseconds here, so 12345 shows as "12.345".
				SetLabelText(mLeftTimeLabel, RaceState.mRaceFinished == true ? (Convert.ToSingle(((ArrayList)data["resultTime"])[0]) / 1000.0f).ToString("F3") : "---");

				// The rating line is written only when both old and new ratings came back. For
				// example, 1512 minus 1500 shows "+12", a negative delta keeps its own minus sign,
				// and zero shows "+0".
				if (data.HasMember("ratings") && data.HasMember("newRatings"))
				{
					int dr = (int)((IList)data["newRatings"])[0] - (int)((IList)data["ratings"])[0];
					SetLabelText(mLeftRatingLabel, LocaleManager.GetString("RACE_RESULT_ELO_RATING").Replace(
						"%value%", Convert.ToString(((IList)data["newRatings"])[0])).Replace("%delta%", (dr >= 0 ? "+" : string.Empty) + dr.ToString()));
				}

				// finishSpeed is scaled by 3.6 and rounded to hundredths, so 30.5 gives 10980
				// before the division and shows as "109.8". A value of zero or less shows "---".
				float finishSpeed = 0;
				float r100 = 0;
				if (Global.Server.Locale != "en")
				{
					finishSpeed = (Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[0]) * 3.6f * 100));
				}
				else
				{
					finishSpeed = (Mathf.Round((Convert.ToSingle(((ArrayList)data["finishSpeed"])[0]) / Global.KM_PER_MILE) * 3.6f * 100));
				}

				SetLabelText(mLeftSpeedLabel, Convert.ToSingle(((ArrayList)data["finishSpeed"])[0]) > 0 ? Convert.ToString(finishSpeed / 100) : "---" );

				// LEFT
				if (RaceState.mOpponentIsBot)
				{
					// Against a bot, the time to 100 comes from the local car parameters, while
					// the branch below reads it from the server list. It shows "-" when that speed
					// was never reached.
					if (Global.Server.Locale != "en")
					{
						r100 = mPlayerCarParams.Reached100kmhTime;
						SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							mPlayerCarParams.Reached100kmhTime > 0.0f ? r100.ToString("F2") : "-"));
					}
					else
					{
						r100 = mPlayerCarParams.Reached100kmhTime / Global.KM_PER_MILE;
						SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							mPlayerCarParams.Reached100kmhTime > 0.0f ? r100.ToString("F2") : "-"));
					}
					
				}
				else try
				{
					// A missing value throws, and the catch then shows "-".
					float timeTo100kh = Convert.ToSingle(((ArrayList)data["timeTo100kph"])[0]);
					// A positive server time is used first, then a positive locally measured time,
					// and a single space when neither exists. The right column has no local
					// fallback.
					if (Global.Server.Locale != "en")
						SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							(timeTo100kh > 0.0f ? timeTo100kh.ToString("F2") : (mPlayerCarParams.Reached100kmhTime > 0.0f ? mPlayerCarParams.Reached100kmhTime.ToString("F2") : " "))));
					else
						SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							(timeTo100kh > 0.0f ? (timeTo100kh / Global.KM_PER_MILE).ToString("F2") : (mPlayerCarParams.Reached100kmhTime > 0.0f ? (mPlayerCarParams.Reached100kmhTime / Global.KM_PER_MILE).ToString("F2") : " "))));
				} catch (Exception)
				{
					SetLabelText(mLeftAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
				}

				// In an ordinary race the bet, commission, reputation and victory flag are shown,
				// colored white on the winner's side and red on the loser's.
				if(!Global.Server.Race.championship_challenge)
				{
					if(ChampionshipHideContainer != null)
					{
						ChampionshipHideContainer.SetActive(true);
					}

					btnRestartLabel.text = LocaleManager.GetString("RACE_RESULT_BTN_RACE");

					Color clLeft = ((bool)data["isWinner"]) == true ? Color.white : Color.red;

					// The bet is shown as an absolute value with a sign taken from isWinner, so a
					// stake of -50 for a winner shows "+50". The currency uses the EUR text when
					// betCurrency is 1 and the other money text otherwise.
					SetLabelText(mLeftBetValueLabel, ((bool)data["isWinner"] == true ? "+" : "-") + Math.Abs((int)((IList)data["bet"])[0]).ToString(), clLeft);
					SetLabelText(mLeftBetCurrencyLabel, (Convert.ToInt32(data["betCurrency"]) == 1 ? LocaleManager.GetString("MONEY_EUR") : LocaleManager.GetString("MONEY_RUR")), clLeft);
					SetLabelText(mLeftComissionLabel, data["betCommission"] != null && ((ArrayList)data["betCommission"])[0] != null ? "-" + (Convert.ToSingle(((ArrayList)data["betCommission"])[0]) * 2.0f) + "%" : " ");

					// The commission percent is twice the value sent, so 2.5 shows "-5%". Zero, or
					// a missing entry, shows a single space and hides the help button.
					float commLevel = (data["betCommission"] != null && ((ArrayList)data["betCommission"])[0] != null ? Convert.ToSingle(((ArrayList)data["betCommission"])[0]) : 0.0f);
					SetLabelText(mLeftComissionLabel, commLevel > 0.0f ? "-" + (Convert.ToString(commLevel * 2.0f)) + "%" : " ");

					if (mBtnCommissionHelpLeft)
						mBtnCommissionHelpLeft.SetActive(commLevel > 0.0f);

					// Reputation under 10000 shows as sent. From 10000 up it is shown in
					// thousands: 12600 becomes 12.6, rounds to 13 and shows "+13K".
					SetLabelText(mLeftReputationValueLabel, "+" + (Convert.ToInt32(((ArrayList)data["reputation"])[0]) < 10000 ? Convert.ToString(((ArrayList)data["reputation"])[0]) : Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["reputation"])[0]) / 1000.0f)) + "K"), clLeft);
					SetLabelText(mLeftReputationLabel, LocaleManager.GetString("RACE_RESULT_TO_REPUTATION"), clLeft);

					if (mLeftVictoryFlag != null)
						mLeftVictoryFlag.SetActive((bool)data["isWinner"]);

					// The nitro icon shows if either the server reports nitro or the local car
					// parameters do.
					if (mLeftNitroIcon != null)
						mLeftNitroIcon.SetActive(((data.HasMember("nitroUsed") && Convert.ToBoolean(((IList)data["nitroUsed"])[0])) || mPlayerCarParams.NitroUsed));

					if (mLeftFuelIcon != null)
						mLeftFuelIcon.SetActive(data.HasMember("fuelUsed") && Convert.ToBoolean(((IList)data["fuelUsed"])[0]));
				}
				else
				{
					// In a championship race the bet rows stay hidden and isWinner chooses the win
					// or lose container. On a loss nothing changes unless the lose container is
					// assigned.
					if(ChampionshipHideContainer != null)
					{
						ChampionshipHideContainer.SetActive(false);
					}

					btnRestartLabel.text = LocaleManager.GetString("СHAMPIONSHIP_RESULT_REPEAT");

					if(((bool)data["isWinner"]) == true)
					{
						if(ChampionshipWinContainer != null)
						{
							ChampionshipWinContainer.SetActive(true);
						}

						if(ChampionshipLoseContainer != null)
						{
							ChampionshipLoseContainer.SetActive(false);
						}
					}
					else
					{
						if(ChampionshipLoseContainer != null)
						{
							if(ChampionshipWinContainer != null)
							{
								ChampionshipWinContainer.SetActive(false);
							}

							ChampionshipLoseContainer.SetActive(true);

							// Under three medals the lose screen shows the medal, and from three
							// up the crown: 2 shows the medal, 3 the crown.
							bool isCountMedalLess3 = Global.Server.Race.championship_last_count_medal < 3;

							if(ChampionshipLoseMedal != null)
							{
								ChampionshipLoseMedal.SetActive(isCountMedalLess3);
							}

							if(ChampionshipLoseCrown != null)
							{
								ChampionshipLoseCrown.SetActive(!isCountMedalLess3);
							}
						}
					}

					// In a championship both icons come from local state rather than from the
					// result data.
					if (mLeftNitroIcon != null)
					{
						mLeftNitroIcon.SetActive(mPlayerCarParams.NitroUsed);
					}

					if (mLeftFuelIcon != null)
					{
						mLeftFuelIcon.SetActive(Global.Server.Race.championship_player_use_fuel);
					}
				}

				// RIGHT
				SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);
				// Against a bot with an empty network ID, the player's car name at index 0 is
				// shown on the right as well. Every other case reads index 1.
				car_info = (RaceState.mOpponentIsBot ? (RaceState.mOpponentNetworkID == string.Empty ? Convert.ToString(((ArrayList)data["cars"])[0]) : Convert.ToString(((ArrayList)data["cars"])[1])) : Convert.ToString(((ArrayList)data["cars"])[1]));
				car_info = car_info + "\n" + LocaleManager.GetString("RACE_RESULT_POWER").Replace("%value%",
					Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["enginePower"])[1]) * 100.0f) / 100.0f));
				SetLabelText(mRightCarInfoLabel, car_info);
				// Unlike the left side, the opponent time is shown whenever it is above zero,
				// whatever RaceState.mRaceFinished says.
				float time = Convert.ToSingle(((ArrayList)data["resultTime"])[1]);
				SetLabelText(mRightTimeLabel, time > 0.0f ? (time / 1000.0f).ToString("F3") : "---");
				if (data.HasMember("ratings") && data.HasMember("newRatings"))
				{
					int dr = (int)((IList)data["newRatings"])[1] - (int)((IList)data["ratings"])[1];
					SetLabelText(mRightRatingLabel, LocaleManager.GetString("RACE_RESULT_ELO_RATING").Replace(
						"%value%", Convert.ToString(((IList)data["newRatings"])[1])).Replace("%delta%", (dr >= 0 ? "+" : string.Empty) + dr.ToString()));
				}

				if (Global.Server.Locale != "en")
				{
					finishSpeed = (Mathf.Round(Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) * 3.6f * 100));
				}
				else
				{
					finishSpeed = (Mathf.Round((Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) / Global.KM_PER_MILE) * 3.6f * 100));
				}
				SetLabelText(mRightSpeedLabel, Convert.ToSingle(((ArrayList)data["finishSpeed"])[1]) > 0 ? Convert.ToString(finishSpeed / 100) : "---" );

				// RIGHT
				if (RaceState.mOpponentIsBot)
				{
					if (Global.Server.Locale != "en")
					{
						r100 = mOpponentCarParams.Reached100kmhTime;
						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							mOpponentCarParams.Reached100kmhTime > 0.0f ? r100.ToString("F2") : "-"));
					}
					else
					{
						r100 = mOpponentCarParams.Reached100kmhTime / Global.KM_PER_MILE;
						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
							mOpponentCarParams.Reached100kmhTime > 0.0f ? r100.ToString("F2") : "-"));
					}
				}
				else try
				{
					// The opponent's time to 100 comes only from the server list, and zero or less
					// shows "-".
					float timeTo100kh = Convert.ToSingle(((ArrayList)data["timeTo100kph"])[1]);
					if (Global.Server.Locale != "en")

						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
						(timeTo100kh > 0.0f ? timeTo100kh.ToString("F2") : "-")));
					else
						SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%",
						(timeTo100kh > 0.0f ? (timeTo100kh / Global.KM_PER_MILE).ToString("F2") : "-")));
				} catch (Exception)
				{
					SetLabelText(mRightAccelerationLabel, LocaleManager.GetString("RACE_RESULT_100KMH").Replace("%value%", "-"));
				}

				// Mirrors the left block with sign and color inverted. A player win paints the
				// opponent's bet red with a minus, and the opponent's flag shows only when the
				// player lost.
				if(!Global.Server.Race.championship_challenge)
				{
					Color clRight = ((bool)data["isWinner"]) == true ? Color.red : Color.white;
					SetLabelText(mRightBetValueLabel, ((bool)data["isWinner"] == true ? "-" : "+") + Math.Abs((int)((ArrayList)data["bet"])[1]).ToString(), clRight);
					SetLabelText(mRightBetCurrencyLabel, (Convert.ToInt32(data["betCurrency"]) == 1 ? LocaleManager.GetString("MONEY_EUR") : LocaleManager.GetString("MONEY_RUR")), clRight);
					float commLevel = (data["betCommission"] != null && ((ArrayList)data["betCommission"])[1] != null ? Convert.ToSingle(((IList)data["betCommission"])[1]) : 0.0f);
					SetLabelText(mRightComissionLabel, commLevel > 0.0f ? "-" + (Convert.ToString(commLevel * 2.0f)) + "%" : " ");

					if (mBtnCommissionHelpRight)
						mBtnCommissionHelpRight.SetActive(commLevel > 0.0f);

					SetLabelText(mRightReputationValueLabel, "+" + (Convert.ToInt32(((ArrayList)data["reputation"])[1]) < 10000 ? Convert.ToString(((ArrayList)data["reputation"])[1]) : Convert.ToString(Math.Round(Convert.ToSingle(((ArrayList)data["reputation"])[1]) / 1000.0f)) + "K"), clRight);
					SetLabelText(mRightReputationLabel, LocaleManager.GetString("RACE_RESULT_TO_REPUTATION"), clRight);

					if (mRightVictoryFlag != null)
						mRightVictoryFlag.SetActive(!(bool)data["isWinner"]);
				}

				// Unlike the left side, these icons are set in championship races too, and local
				// nitro counts only for a bot opponent.
				if (mRightNitroIcon != null)
					mRightNitroIcon.SetActive((data.HasMember("nitroUsed") && Convert.ToBoolean(((IList)data["nitroUsed"])[1])) || (RaceState.mOpponentIsBot && mOpponentCarParams.NitroUsed));

				if (mRightFuelIcon != null)
					mRightFuelIcon.SetActive(data.HasMember("fuelUsed") && Convert.ToBoolean(((IList)data["fuelUsed"])[1]));

				// Network names and avatars are applied last, so they override the RaceState names
				// written above.
				if (SocialNetwork.Initialized)
					FillResultWindowPlayersInfo();
			}
		}

		/// <summary>
		/// Runs only when both players have network data. It joins first and last name on a
		/// newline, passes the result through Global.PrepareName and writes it back into RaceState,
		/// so later Clear calls reuse it. It then starts one avatar download per side.
		/// </summary>
		public void FillResultWindowPlayersInfo()
		{
			if (RaceState.mPlayerNetworkData != null && RaceState.mOpponentNetworkData != null)
			{
				RaceState.mPlayerName = Global.PrepareName(RaceState.mPlayerNetworkData.first_name + "\n" + RaceState.mPlayerNetworkData.last_name);
				RaceState.mOpponentName = Global.PrepareName(RaceState.mOpponentNetworkData.first_name + "\n" + RaceState.mOpponentNetworkData.last_name);

				SetLabelText(mLeftUserNameLabel, RaceState.mPlayerName);
				SetLabelText(mRightUserNameLabel, RaceState.mOpponentName);

				LoadAvatar(mLeftAvatarContainer, RaceState.mPlayerNetworkData.photo_small);
				LoadAvatar(mRightAvatarContainer, RaceState.mOpponentNetworkData.photo_small);
			}
		}// FillResultWindowPlayersInfo

		/// <summary>
		/// The EUR amount is shown when above zero, otherwise the RU amount, which reads "0" when
		/// neither key exists. A medal of 1 to 4 picks bronze, silver, gold or crown, and any other
		/// value hides all four. The cast needs an int stored under "medal".
		/// </summary>
		public void FillTrackWin(ExpandoObject data)
		{
			int amountEUR = data.HasMember("amountEU") ? Convert.ToInt32(data["amountEU"]) : 0;
			int amountRUR = data.HasMember("amountRU") ? Convert.ToInt32(data["amountRU"]) : 0;

			SetLabelText(ChampionshipWinRewardValue, amountEUR > 0 ? amountEUR.ToString() : amountRUR.ToString());
			SetLabelText(ChampionshipWinRewardCurrency, amountEUR > 0 ?
				LocaleManager.GetString("MONEY_EUR") : LocaleManager.GetString("MONEY_RUR"));

			int medal = (int)data["medal"];

			ChampionshipWinMedalBronze.SetActive(medal == 1);
			ChampionshipWinMedalSilver.SetActive(medal == 2);
			ChampionshipWinMedalGold.SetActive(medal == 3);
			ChampionshipWinCrown.SetActive(medal == 4);
		}

		/// <summary>
		/// Shows only the crown among the win medals.
		/// </summary>
		public void FillTrackKing(ExpandoObject data)
		{
				ChampionshipWinMedalBronze.SetActive(false);
				ChampionshipWinMedalSilver.SetActive(false);
				ChampionshipWinMedalGold.SetActive(false);
				ChampionshipWinCrown.SetActive(true);
		}

		/// <summary>
		/// Needs this object active, because StartCoroutine fails otherwise.
		/// </summary>
		void LoadAvatar(GameObject spriteObjectAvatar, string image_url)
		{
			StartCoroutine(WaitForLoadAvatarTexture(spriteObjectAvatar, image_url));
		}

		/// <summary>
		/// Yielding the WWW waits for the download. On success, LoadImageIntoTexture resizes the
		/// 1x1 texture to the image size, and the sprite is set to 50x50 with its pivot at the
		/// bottom-left corner. On error the container keeps its old sprite, and the loader is
		/// disposed either way.
		/// </summary>
		IEnumerator WaitForLoadAvatarTexture(GameObject container, string image_url)
		{
			WWW loader = new WWW(image_url);
			yield return loader;

			if (loader.isDone)
			{
				if (loader.error == null)
				{
					Texture2D tmpAvatar = new Texture2D(1, 1);
					loader.LoadImageIntoTexture(tmpAvatar);
					container.GetComponent<UI2DSprite>().SetDimensions(50, 50);
					container.GetComponent<UI2DSprite>().sprite2D = Sprite.Create(tmpAvatar, new Rect(0.0f, 0.0f, tmpAvatar.width, tmpAvatar.height), new Vector2(0, 0));
				}
			}
			loader.Dispose();
		} // IEnumerator WaitForLoadAvatarTexture

		/// <summary>
		/// Activates before filling, because FillResults may start avatar coroutines that need an
		/// active object.
		/// </summary>
		public void Show(ExpandoObject data)
		{
			Show();
			FillResults(data);
		}

		/// <summary>
		/// Raises FaderShow on every call, while Hide raises FaderHide only if the window was
		/// shown.
		/// </summary>
		public void Show()
		{
			this.gameObject.SetActive(true);
			GameEventDispatcher.GameEvent(ClientEvent.FaderShow);
		}

		public void Hide()
		{
			// IsShown uses activeInHierarchy, so under an inactive parent Hide neither deactivates
			// this object nor sends FaderHide.
			if (IsShown)
			{
				this.gameObject.SetActive(false);
				GameEventDispatcher.GameEvent(ClientEvent.FaderHide);
			}
		}

		public bool IsShown
		{
			get
			{
				return this.gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// The button stays disabled until Clear runs. With the GAME_CENTER network type only an
		/// auth window opens and no capture happens. Other types capture once the album check calls
		/// ReadyToTakeScreenshot.
		/// </summary>
		public void TakeScreenshot()
		{
			if (btnScreenshot != null)
				btnScreenshot.isEnabled = false;

			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.GAME_CENTER))
			{
				SocialAuthNeededWindow.Show();
			}
			else
			{
				VKCreatePhotoAlbumConfirmWindow.CheckNeedToCreateAlbum(new Action(ReadyToTakeScreenshot));
			}
		}

		private void ReadyToTakeScreenshot()
		{
			StartCoroutine(DoTakeScreenshot());
		}

		/// <summary>
		/// Waits for the end of the frame so ReadPixels copies the fully rendered screen. The whole
		/// screen is read into an RGB24 texture without mipmaps and posted with localized title and
		/// text, where %game_url% becomes the network's game URL. The event is then tracked for
		/// analytics and the texture is released through DestroyTexture.
		/// </summary>
		IEnumerator DoTakeScreenshot()
		{
			yield return new WaitForEndOfFrame();

			string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
			string post_title = LocaleManager.GetString("RACE_RESULT_POST_TITLE");
			string post_text = LocaleManager.GetString("RACE_RESULT_POST_TEXT");
			post_title = post_title.Replace("%game_url%", game_url);
			post_text = post_text.Replace("%game_url%", game_url);

			UISprite panel = this.transform.FindChild("ResultBack").GetComponent<UISprite>();

			Vector3 p = ui_camera.WorldToScreenPoint(panel.worldCorners[0]);

			Texture2D texture =
				new Texture2D(Screen.width,
							  Screen.height,
							  TextureFormat.RGB24, false);
			texture.ReadPixels(
				new Rect (0, 0, Screen.width, Screen.height),
				0, 0, false);
			texture.Apply(false);

			// Network types without a branch here skip the upload but still log the event and free
			// the texture.
			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.VKONTAKTE))
			{
				(SocialNetwork.Provider as VKProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}
			else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.FACEBOOK))
			{
				(SocialNetwork.Provider as FacebookProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}
			else if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI))
			{
				(SocialNetwork.Provider as OdnoklassnikiProvider).UploadImageToAppAlbumAndWallPost(texture, post_text, post_title, post_text, null);
			}

			CyroNor.Analytics.GATracker.TrackEvent("Social", "Boast screenshot", "Race results");

			DestroyTexture(texture);
		} // Coroutine DoTakeScreenshot()

		/// <summary>
		/// While an OKWidgets widget is active, the texture is kept and the check repeats every two
		/// seconds through DestroyTextureLater. Once no widget is active, the texture is destroyed.
		/// </summary>
		private void DestroyTexture(Texture texture)
		{
			if (SocialNetwork.NetworkType.Equals(SocialNetworkType.ODNOKLASSNIKI) && Odnoklassniki.OKWidgets.HasActiveWidget())
			{
				StartCoroutine(DestroyTextureLater(texture));
				return;
			}

			Destroy(texture);
		}

		IEnumerator DestroyTextureLater(Texture texture)
		{
			yield return new WaitForSeconds(2.0f);
			DestroyTexture(texture);
		}

		/// <summary>
		/// Runs only for a human opponent with network data. It fetches the user record, sets its
		/// profile and requests user info when the record has none. It then raises PopUpShow with
		/// that user without waiting for the request.
		/// </summary>
		public void ShowOpponentPopUp()
		{
			if (!RaceState.mOpponentIsBot && RaceState.mOpponentNetworkData != null)
			{
				DC_User user = User.GetUser(RaceState.mOpponentNetworkData.id, RaceState.mOpponentNetworkData.network_type.StringID);
				user.SetProfile(RaceState.mOpponentNetworkData, true);

				if (user.userInfo == null)
				{
					Request.GetUserInfo(RaceState.mOpponentNetworkData.id, RaceState.mOpponentNetworkData.network_type.StringID);
				}

				GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
			}
		}
	} // ResultWindow class
} // namespace CyroNor.TunerLife
