/*
 * A detail dialog for a selected map track that shows its name, medals, distance, level, car and
 * power limits, fuel and nitro restrictions, the reward for each medal, and the king of the track.
 * Show opens the prefab and stores the track, then Start passes it to SetData. SetData fills the
 * labels, writes the medal count, nitro flag and distance into global race state, and caches the
 * limits in fields. OnBtnRaceClick tests those cached limits through CheckTrackConditions. If they
 * pass, it sets the championship race flags and loads the Race scene; if not, it dispatches a
 * localized message chosen by the reason key.
 */
using System;
using UnityEngine;
using CyroNor.Utils;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife.Net;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife {
  [RequireComponent(typeof(UIDialogWindow))]
  public class RaceMapPointWindow : ServerEventQueueMonoBehaviour
  {
    public UILabel labelHeader;
    public UILabel labelNote;
    public UILabel labelDistance;
    public UILabel labelCar;
    public UILabel labelLevel;
    public UILabel labelPower;
    
    public GameObject iconNoFuel;
    public GameObject iconNoNitro;

    public GameObject iconMedalBronze;
    public GameObject iconMedalSilver;
    public GameObject iconMedalGold;

    public UILabel labelBronzeReward;
    public UILabel labelSilverReward;
    public UILabel labelGoldReward;

    public UITexture kingAvatar;
    public UILabel   labelKingName;
    public UILabel   labelKingLevel;
    public UILabel   labelKingTime;

    private int mMinLevel;
    private int mCarID;
    private float mMinEnginePower;
    private float mMaxEnginePower;
    private bool mFuelDisabled;
    private bool mNitroDisabled;
    private ExpandoObject mTrackData;
    
    public static void Show(ExpandoObject track) {
      GameObject window = UIDialogWindow.Show("UI/_Panels/MapSelectPoint", false);

      UIDialogWindow dialog = window.GetComponent<UIDialogWindow>();
      TweenAlpha tween_a = dialog.panel.GetComponent<TweenAlpha>();
      if (tween_a != null) {
        tween_a.PlayForward();
      }
      TweenScale tween_s = dialog.panel.GetComponent<TweenScale>();
      if (tween_s != null) {
        tween_s.PlayForward();
      }
      
      // Start runs later than this call, so the track is in place by the time SetData reads it.
      window.GetComponent<RaceMapPointWindow>().mTrackData = track;
    }

    private void Start() {
      SetData(mTrackData);
    }

    internal void SetData(ExpandoObject track) {
      labelHeader.text = (string)track["name"];

      // Reset first so a track without a "medal" key does not keep the previous track's count.
      Global.Server.Race.championship_last_count_medal = 0;
      if (track.HasMember("medal")) {
        int medal = (int)track["medal"]; // количество медалей (0-нет медалей, 1-бронза, 2-бронза и серебро, 3-все три медали)
        Global.Server.Race.championship_last_count_medal = medal;

        if (iconMedalBronze != null) {
          iconMedalBronze.SetActive((medal > 0));
        }
        if (iconMedalSilver != null) {
          iconMedalSilver.SetActive((medal > 1));
        }
        if (iconMedalGold != null) {
          iconMedalGold.SetActive((medal > 2));
        }
      }

      // Any type above 0 counts as the long distance; the map treats type 1 as one mile and type 0
      // as a quarter mile.
      Global.race_distance_long = ((int)track["type"] > 0);
      labelDistance.text = CyroNor.Utils.LocaleManager.GetString((Global.race_distance_long ? "СHAMPIONSHIP_DISTANCE_LONG" : "СHAMPIONSHIP_DISTANCE_SHORT"));
      // The level label appears only when the track carries a minLevel.
      labelLevel.text = track.HasMember("minLevel") ? LocaleManager.GetString("CHAMPIONSHIP_LEVEL_LIMIT_TITLE") + " " + System.Convert.ToString(track["minLevel"]) : string.Empty;
      labelCar.text = track.HasMember("carName") ? (string)track["carName"] : string.Empty;

      // Limits are cached here for CheckTrackConditions; a value of 0 for level, car or maximum
      // power there means no limit.
      mMinLevel = System.Convert.ToInt32(track["minLevel"]);
      mMinEnginePower = System.Convert.ToSingle(track["minEnginePower"]);
      mMaxEnginePower = System.Convert.ToSingle(track["maxEnginePower"]);
      mCarID = System.Convert.ToInt32(track["carID"]);
      mFuelDisabled = System.Convert.ToBoolean(track["fuelDisabled"]);
      if (iconNoFuel != null) {
        iconNoFuel.SetActive(mFuelDisabled);
      }
      mNitroDisabled = System.Convert.ToBoolean(track["nitroDisabled"]);
      if (iconNoNitro != null) {
        iconNoNitro.SetActive(mNitroDisabled);
      }
      Global.Server.Race.championship_nitro_disabled = mNitroDisabled;

      // These unboxing casts need the power values stored as ints. When both are 0 there is no
      // limit and the label stays empty; for example min 100 and max 200 gives two lines, "from
      // 100" and "to 200", each followed by the unit text.
      if ((int)track["maxEnginePower"] == 0 && (int)track["minEnginePower"] == 0) {
        labelPower.text = string.Empty;
      }
      else {
        labelPower.text = LocaleManager.GetString("CHAMPIONSHIP_TITLE_ATTRIBUTE_FROM") + " " + System.Convert.ToString(track["minEnginePower"]) + " " + LocaleManager.GetString("CHAMPIONSHIP_MIN_ENGINER_LS") + "\n" +
                          LocaleManager.GetString("CHAMPIONSHIP_TITLE_ATTRIBUTE_TO") + " " + System.Convert.ToString(track["maxEnginePower"]) + " " + LocaleManager.GetString("CHAMPIONSHIP_MIN_ENGINER_LS");
      }

      labelNote.text = (string)track["note"];

      // Rewards are read by position as bronze, silver, gold, so the list must have at least three
      // entries.
      if (track.HasMember("rewards")) {
        ArrayList _rewards = (ArrayList)track["rewards"];

        FillMedalRerward(labelBronzeReward, (ExpandoObject)_rewards[0]);
        FillMedalRerward(labelSilverReward, (ExpandoObject)_rewards[1]);
        FillMedalRerward(labelGoldReward, (ExpandoObject)_rewards[2]);
      }

      if (track.HasMember("kingOfTrack")) {
        ExpandoObject _king = (ExpandoObject)track["kingOfTrack"];

        // The king is filled in only when the profile is already in the provider's cache;
        // otherwise the king labels keep their current text.
        CyroNor.Social.SocialUserProfile profile = CyroNor.Social.SocialNetwork.Provider.GetCachedProfile((string)_king["networkid"], (string)_king["networktype"]);
        if (profile != null)
        {
          if (!string.IsNullOrEmpty(profile.photo_medium))
          {
            ImageLoader.Load(profile.photo_medium, kingAvatar);
          }

          labelKingName.text = Global.PrepareName(profile.first_name + "\n" + profile.last_name);
          labelKingLevel.text = _king.HasMember("level") ? System.Convert.ToString(_king["level"]) : string.Empty;
          labelKingTime.text = _king.HasMember("resultTime") ? FormatTime((int)_king["resultTime"]) : string.Empty;
        }
      }
      else
      {
        // Placeholder values used when the track has no king.
        labelKingName.text = LocaleManager.GetString("CHAMPIONSHIP_KING_DEFAULT_NAME");
        labelKingLevel.text = "0";
        labelKingTime.text = "00:00";
      }
    }

    /// <summary>
    /// Writes the label only for a positive amount. If both currencies are positive, the moneyRU
    /// text is written last and replaces the moneyEU text; with neither, the label is left
    /// unchanged.
    /// </summary>
    private void FillMedalRerward(UILabel label, ExpandoObject reward) {
      if (reward.HasMember("moneyEU"))
      {
        int amount = (int)reward["moneyEU"];
        if (amount > 0)
        {
          label.text = amount.ToString("N", Global.MoneyFormatter) + "\n" + LocaleManager.GetString("MONEY_EUR");
        }
      }

      if (reward.HasMember("moneyRU"))
      {
        int amount = (int)reward["moneyRU"];
        if (amount > 0)
        {
          label.text = amount.ToString("N", Global.MoneyFormatter) + "\n" + LocaleManager.GetString("MONEY_RUR");
        }
      }
    }
    
    /// <summary>
    /// Converts milliseconds to seconds with three decimals in the current culture's format; for
    /// example 12345 gives "12.345".
    /// </summary>
    private string FormatTime(int time) {
      return (time / 1000.0f).ToString("F3");
    }
    
    public void OnBtnRaceClick() {
      if (mTrackData != null) {
        string reason = string.Empty;
        if (CheckTrackConditions(out reason)) {
          // These race flags are set before the scene load so the Race scene starts as a
          // championship run on this track.
          Global.Server.Race.Active = true;
          Global.Server.Race.championship_challenge = true;
          // The track key comes from the "id" field, unboxed as an int.
          Global.Server.Race.championship_trackID = (int)mTrackData["id"];

          SceneLoader.Load("Race");
        }
        else {
          // The raw reason key goes into error, and each known key maps to its own localized text.
          // Any other key, including the empty string, gets the generic init-failed text.
          DC_Message mesage = new DC_Message();
          mesage.title = LocaleManager.GetString("SYSTEM_MESSAGE_HEADER");
          mesage.error = reason;

          switch (reason) {
            case "noCar":
              mesage.text = LocaleManager.GetString("RACE_TRACK_NO_CAR");
              break;
            case "wrongCar":
              mesage.text = LocaleManager.GetString("RACE_TRACK_WRONG_CAR");
              break;
            case "notEnoughReputation":
              mesage.text = LocaleManager.GetString("RACE_TRACK_NOT_ENOUGH_REPUTATION");
              break;
            case "notEnoughEnginePower":
              mesage.text = LocaleManager.GetString("RACE_TRACK_NOT_ENOUGH_ENGINE_POWER");
              break;
            case "enginePowerTooHigh":
              mesage.text = LocaleManager.GetString("RACE_TRACK_ENGINE_POWER_TOO_HIGH");
              break;
            case "fuelDisabled":
              mesage.text = LocaleManager.GetString("RACE_TRACK_FUEL_DISABLED");
              break;
            default:
              mesage.text = LocaleManager.GetString("RACE_TRACK_INIT_FAILED");
              break;
          }
          // The message is raised as a game event rather than shown here, so whatever handles
          // WindowMessageShow displays it.
          GameEventDispatcher.GameEvent(ClientEvent.WindowMessageShow, new object[]{mesage});
        }
      }
    }
    
    /// <summary>
    /// Checks run in order level, car, fuel, power, and the first failure is the reported reason; a
    /// limit of 0 for level, car or maximum power means no limit.
    /// </summary>
    private bool CheckTrackConditions(out string reason) {
      DC_User user = Player.Data;

      reason = string.Empty;

      // Проверяем уровень
      if (mMinLevel > 0 && user.level < mMinLevel)
      {
        // У игрока недостаточно репутации для прохождения этого трека
        reason = "notEnoughReputation";
        return false;
      }

      // Проверяем тачку
      if (mCarID > 0 && user.userInfo.carID != mCarID)
      {
        // Для прохождения этого трека нужна тачка определённой марки
        reason = "wrongCar";
        return false;
      }

      // Проверяем фюжн на использование
      bool fuel_used = false;
      // Fuel counts as in use when any inventory item has the stringID "gadget_fuel"; with no
      // inventory key it is treated as unused.
      if (Global.Server.Pers.Info.HasMember("inventory")) {
        foreach(ExpandoObject item in (IList)Global.Server.Pers.Info["inventory"])
        {
          if (item.HasMember("stringID") && ((string)item["stringID"]) == "gadget_fuel")
          {
            fuel_used = true;
            break;
          }
        }
      }

      if (mFuelDisabled && fuel_used) {
        reason = "fuelDisabled";
        return false;
      }

      // Проверяем мощность двигателя
      float carPower = (fuel_used ? user.userInfo.carPower / 1.2f : user.userInfo.carPower); // если используется фюэл, то нужно убрать соответствующую надбавку мощности
      // For example, a car power of 240 with fuel in use is checked as 200. The minimum has no
      // zero exemption, but a minimum of 0 passes any non-negative power.
      if (carPower < mMinEnginePower)
      {
        reason = "notEnoughEnginePower";
        return false;
      }
      else if (mMaxEnginePower > 0 && carPower > mMaxEnginePower)
      {
        reason = "enginePowerTooHigh";
        return false;
      }

      return true;
    }
  }
}
