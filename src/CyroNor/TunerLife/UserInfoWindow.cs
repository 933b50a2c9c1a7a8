/*
 * Shows a profile window for the current friend, or for the local player when no friend is set.
 * Name, ID, level and reputation are filled at once; race statistics and badge cells are filled
 * once the server answers. Start clears the statistic labels and sends a badge request, and
 * OnGameEvent passes the BadgeGet payload to FillData. FillData also hands each badge to every
 * badge cell in the scene. A cell click calls OnBadgeSelected to show that badge's details, and
 * the static shown flag is set by Show and cleared when the dialog's Hide sends OnDialogHide.
 */
using System;
using System.Collections;
using UnityEngine;
using CyroNor;
using CyroNor.Social;
using CyroNor.Utils;

namespace CyroNor.TunerLife
{
	[RequireComponent(typeof(UIDialogWindow))]
	public class UserInfoWindow : GameEvent
	{
		// Cached references
		public UITexture imgAvatar;
		public UILabel txtUserName, txtLevel, txtID, txtReputation, txtRacesCount, txtWinsCount, txtDays;
		public UILabel txtRecordShort, txtRecordLong, txtReaction, txtMilage;
		public UISprite imgSelectedBadge;
		public UILabel txtSelectedBadgeName, txtSelectedBadgeNote, txtSelectedBadgeValue;
		public UISprite imgSelectedProgressBar;
		public GameObject selectedBadgeCntainer;
		
		/// <summary>
		/// Static, so any code can read whether the window is open without holding a reference to
		/// it.
		/// </summary>
		public static bool shown
		{
			get;
			private set;
		}

		public static void Show()
		{
			// Passes false for click_to_close, which UIDialogWindow forwards with its FaderShow
			// event.
			GameObject panel = UIDialogWindow.Show("UI/_Panels/UserInfo", false);
			// The window is under the scene's root, so this keeps nothing: a scene change destroys it.
			GameObject.DontDestroyOnLoad(panel);
			
			UIDialogWindow dialog = panel.GetComponent<UIDialogWindow>();
			
			TweenAlpha tween_alpha = dialog.panel.GetComponent<TweenAlpha>();
			if (tween_alpha != null)
			{
				tween_alpha.PlayForward();
			}
			
			TweenScale tween_scale = dialog.panel.GetComponent<TweenScale>();
			if (tween_scale != null)
			{
				tween_scale.PlayForward();
			}
			
			shown = true;
		}

		/// <summary>
		/// Called by name through SendMessage in UIDialogWindow.Hide; RequireComponent keeps both
		/// components on one object, so the message reaches here.
		/// </summary>
		private void OnDialogHide()
		{
			shown = false;
		}

		protected void Start()
		{
			// curFriend takes priority; when it is null the player's own record is shown.
			DC_User user = (Player.curFriend != null) ? Player.curFriend : Player.Data;

			SocialUserProfile profile = user.networkInfo.ToSocialUserProfile();

			imgAvatar.mainTexture = user.avatar;
			
			txtUserName.text = profile.first_name + "\n" + profile.last_name;
			txtID.text = profile.CombinedUserID;
			txtLevel.text = user.level.ToString();
			txtReputation.text = user.userInfo.reputation.ToString();
			
			// These labels stay blank rather than keep prefab text until the badge reply reaches
			// FillData.
			txtRacesCount.text = string.Empty;
			txtWinsCount.text = string.Empty;
			txtDays.text = string.Empty;
			txtRecordShort.text = string.Empty;
			txtRecordLong.text = string.Empty;
			txtReaction.text = string.Empty;
			txtMilage.text = string.Empty;

			if (selectedBadgeCntainer != null)
			{
				selectedBadgeCntainer.SetActive(false);
			}
			
			ExpandoObject data = new ExpandoObject();
			// The request is keyed by the user's infoUID; the reply is handled in OnGameEvent
			// under ClientEvent.BadgeGet.
			data["id"] = user.userInfo.infoUID;
			Global.Server.Request("badge.get", data);
		}
		
		public override void OnGameEvent(ClientEvent eName, params object[] args)
		{
			if (eName == ClientEvent.BadgeGet)
			{
				ExpandoObject data = (ExpandoObject)args[0];
				FillData(data);
			}
		}
		
		private void FillData(ExpandoObject data)
		{
			if (data != null)
			{
				txtRacesCount.text = Convert.ToString(data["raceCount"]);
				txtWinsCount.text = Convert.ToString(data["raceWinPercentage"]) + "%";
				txtDays.text = Convert.ToString(data["age"]);
				// Divides by 1000 before formatting, so a stored 12345 fills the template's
				// %value% slot as 12.345.
				txtRecordShort.text = LocaleManager.GetString("ACHIEVEMENTS_TIME_VALUE_TAMPLATE").Replace("%value%", (Convert.ToSingle(data["bestRaceResult0"]) / 1000).ToString());
				txtRecordLong.text = LocaleManager.GetString("ACHIEVEMENTS_TIME_VALUE_TAMPLATE").Replace("%value%", (Convert.ToSingle(data["bestRaceResult1"]) / 1000).ToString());
				txtReaction.text = LocaleManager.GetString("ACHIEVEMENTS_REACTION_VALUE").Replace("%value%", (Convert.ToSingle(data["raceReactionTime"]) / 1000).ToString());
				// Every locale except "en" shows the raw mileage; "en" divides by
				// Global.KM_PER_MILE and rounds to a whole number, so F2 prints two zero decimals,
				// such as 100.00.
				if (Global.Server.Locale != "en")
				{
					txtMilage.text = LocaleManager.GetString("ACHIEVEMENTS_MILEAGE_VALUE").Replace("%value%", Convert.ToString(data["raceMileage"]));
				}
				else
				{
					txtMilage.text = LocaleManager.GetString("ACHIEVEMENTS_MILEAGE_VALUE").Replace("%value%", Mathf.Round((Convert.ToSingle(data["raceMileage"])) / Global.KM_PER_MILE).ToString("F2"));
				}

				// Обновление данных о значках
				UserInfoWindowBadgeItem[] badgeItems = GameObject.FindObjectsOfType<UserInfoWindowBadgeItem>();
				if (badgeItems != null)
				{
					ArrayList badges = (ArrayList)data["badges"];
					if (badges != null)
					{
						// Each badge is offered to every cell, and UpdateData keeps only the one
						// whose string ID matches, so 10 badges and 10 cells make 100 calls. This
						// loop is also where cells get the window reference that Select needs.
						foreach (object badge in badges)
						{
							foreach (UserInfoWindowBadgeItem badgeItem in badgeItems)
							{
								badgeItem.mUserInfoWindow = this;
								badgeItem.UpdateData((ExpandoObject)badge);
							}
						}
					}
				}
			}
		}

		internal void OnBadgeSelected(UserInfoWindowBadgeItem badge)
		{
			ExpandoObject data = badge.mData;
			if (data != null)
			{
				// The sprite name always comes from the bronze icon; only the tint follows the
				// level, taken from the first active icon in the order none, bronze, silver, gold.
				imgSelectedBadge.spriteName = badge.icon_bronze.spriteName;

				if (badge.icon_none.gameObject.activeSelf)
				{
					imgSelectedBadge.color = badge.icon_none.color;
				}
				else if (badge.icon_bronze.gameObject.activeSelf)
				{
					imgSelectedBadge.color = badge.icon_bronze.color;
				}
				else if (badge.icon_silver.gameObject.activeSelf)
				{
					imgSelectedBadge.color = badge.icon_silver.color;
				}
				else if (badge.icon_gold.gameObject.activeSelf)
				{
					imgSelectedBadge.color = badge.icon_gold.color;
				}

				txtSelectedBadgeName.text = (string)data["name"];
				txtSelectedBadgeNote.text = (string)data["note"];
				// Both values are unboxed as int, so the payload must hold ints for these casts to
				// succeed.
				int count = (int)data["count"];
				int countMax = (int)data["countMax"];
				txtSelectedBadgeValue.text = LocaleManager.GetString("ACHIEVEMENTS_PROGRESS") 
					+ " " + count.ToString() + "/" + countMax.ToString();

				// Float division gives the bar's fraction, e.g. count 3 of countMax 10 fills 0.3.
				imgSelectedProgressBar.fillAmount = (float)count / (float)countMax;

				if (selectedBadgeCntainer != null)
				{
					selectedBadgeCntainer.SetActive(true);
				}
			}
		}
	}
}
