/*
 * A clickable map marker for one race track that shows the track's type icon, its name, the medals
 * earned and the avatar of the track's king. SetData either uses a profile that comes with the
 * king record or, failing that, stores the king's network ID and type. In that case it adds the ID
 * to RaceMapWindow.mKingsNetworkIDs so the map can request all profiles in one batch, and listens
 * on ProfilesEvent until the matching profile arrives. A click opens RaceMapPointWindow with the
 * stored track data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CyroNor.TunerLife.Net;
using CyroNor.TunerLife;

using UnityEngine;
namespace CyroNor.TunerLife {
  [RequireComponent(typeof(UIButton))]
  public class RaceMapItem : MonoBehaviour
  {
    public string TrackName;

    public GameObject OneMileIcon;
    public GameObject QuarterMileIcon;
    public GameObject LimitedIcon;
    public UILabel    LabelTrackName;
    public GameObject MedalBronze;
    public GameObject MedalSilver;
    public GameObject MedalGold;
    public GameObject KingContainer;
    public UITexture KingAvatar;
    public GameObject KingAvatarPreloader;

    /// <summary>
    /// Kept only to hand to RaceMapPointWindow when the marker is clicked.
    /// </summary>
    private ExpandoObject mTrackData;

    /// <summary>
    /// Set only on the fallback path of SetData; OnSocialProfiles compares incoming profiles
    /// against this ID and type.
    /// </summary>
    private string mKingNetworkID = null;
    private string mKingNetworkType = null;

    public enum TrackType {
      OneMile,
      QuarterMile,
      Limited
    }

    void Start() {
      if (KingContainer != null) {
        KingContainer.SetActive(false);
      }

      // The click handler is attached here once, so clicks reach OnButtonClick.
      this.GetComponent<UIButton>().onClick.Add(new EventDelegate(OnButtonClick));
    }

    public void SetTrackType(TrackType type)
    {
      if (OneMileIcon != null) {
        OneMileIcon.SetActive((type == TrackType.OneMile));
      }
      if (QuarterMileIcon != null) {
        QuarterMileIcon.SetActive((type == TrackType.QuarterMile));
      }
      if (LimitedIcon != null) {
        LimitedIcon.SetActive((type == TrackType.Limited));
      }
    }

    public void SetData(ExpandoObject track) {
      mTrackData = track;

      LabelTrackName.text = (string)track["name"];

      // A count from 0 to 3 where each medal needs the ones below it; for example 2 shows bronze
      // and silver and hides gold. A missing key counts as 0.
      int medal = track.HasMember("medal") ? (int)track["medal"] : 0;
      MedalBronze.SetActive((medal > 0));
      MedalSilver.SetActive((medal > 1));
      MedalGold.SetActive((medal > 2));

      if (KingContainer != null) {
        if (track.HasMember("kingOfTrack")) {
          ExpandoObject _king = (ExpandoObject)track["kingOfTrack"];

          if (_king.HasMember("networkinfo")) {
            CyroNor.Social.SocialUserProfile profile = CyroNor.Social.SocialUserProfile.FromObject(_king["networkinfo"]);
            // A profile with a non-empty combined ID is used at once and cached through
            // SetProfileData, and the method returns without queuing a profile request.
            if(profile != null && !string.IsNullOrEmpty(profile.CombinedUserID)) {
              CyroNor.Social.SocialNetwork.SetProfileData(profile);

              SetKing(profile);

              KingContainer.SetActive(true);

              return;
            }
          }

          mKingNetworkID = (string)_king["networkid"];
          mKingNetworkType = (string)_king["networktype"];
          if (string.IsNullOrEmpty(mKingNetworkType)) {
            // A king record without a network type is treated as "VK".
            mKingNetworkType = "VK";
          }

          // Only kings on the player's own network are shown and requested; otherwise
          // KingContainer keeps its current state.
          if (CyroNor.Social.SocialNetwork.NetworkType.Equals(mKingNetworkType)) {
            KingContainer.SetActive(true);
            RaceMapWindow.mKingsNetworkIDs.Add(mKingNetworkID);

            // Removing before adding keeps a single subscription when SetData runs again on the
            // same item.
            CyroNor.Social.SocialNetwork.ProfilesEvent -= OnSocialProfiles;
            CyroNor.Social.SocialNetwork.ProfilesEvent += OnSocialProfiles;
          }
        } else {
          KingContainer.SetActive(false);
        }
      }
    }

    void OnDestroy() {
      // The profiles event is static, so without this a destroyed item would still be called.
      CyroNor.Social.SocialNetwork.ProfilesEvent -= OnSocialProfiles;
    }

    void OnSocialProfiles(DataEventArgs e) {
      // Expects an IList of SocialUserProfile under "data"; any other element type makes the
      // foreach cast throw.
      IList profiles = (IList)e.Data["data"];
      foreach (CyroNor.Social.SocialUserProfile profile in profiles) {
        // Until the item is destroyed, the handler unsubscribes only when its own king arrives, so
        // it stays attached across batches that do not contain it.
        if (profile.network_type.Equals(mKingNetworkType) && profile.id == mKingNetworkID) {
          CyroNor.Social.SocialNetwork.ProfilesEvent -= OnSocialProfiles;

          SetKing(profile);
          break;
        }
      }
    }

    void SetKing(CyroNor.Social.SocialUserProfile profile) {
      if (KingAvatar != null) {
        // The avatar loads into KingAvatar, and the preloader is hidden once ImageLoader calls
        // back; without a KingAvatar nothing is loaded.
        ImageLoader.Load(profile.photo_small, delegate(DataImage obj)
        {
          if (KingAvatarPreloader != null) {
            KingAvatarPreloader.SetActive(false);
          }
        }, KingAvatar);
      }
    }

    public void OnButtonClick() {
      RaceMapPointWindow.Show(mTrackData);
    }
  }
}
