/*
 * A map dialog that asks the server for the track list each time it is enabled and shows the
 * RaceMapItem whose TrackName matches each track. The reply is queued and handled in Update. The
 * handler unsubscribes itself, so only one reply is handled per enable. It hides every item, then
 * turns on and fills the matching ones. Items add king network IDs to the static mKingsNetworkIDs
 * during SetData, and the handler sends all of them in a single profile request at the end.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife {
  [RequireComponent(typeof(UIDialogWindow))]
  public class RaceMapWindow : ServerEventQueueMonoBehaviour
  {
    public RaceMapItem[] items;

	  private CyroNor.TunerLife.Net.Server.ServerEventHandler mRaceTracksListReceivedHandler;
    
    /// <summary>
    /// Shared with RaceMapItem.SetData, which appends to it; cleared at the start of each
    /// track-list reply.
    /// </summary>
    internal static List<string> mKingsNetworkIDs = new List<string>();
    
    public static void Show()
    {
		  GameObject window = UIDialogWindow.Show("UI/_Panels/Map", false);
		
	    UIDialogWindow dialog = window.GetComponent<UIDialogWindow>();
      TweenAlpha tween_a = dialog.panel.GetComponent<TweenAlpha>();
      if (tween_a != null) {
        tween_a.PlayForward();
      }
      TweenScale tween_s = dialog.panel.GetComponent<TweenScale>();
      if (tween_s != null) {
        tween_s.PlayForward();
      }
    }

	  void OnEnable() {
      // The handler is subscribed before the request is sent and kept in a field so Unsubscribe
      // can remove exactly this listener.
      Global.Server.RaceTracksListReceived += mRaceTracksListReceivedHandler = CreateQueuedListener(OnRaceTracksListReceived);
		  Global.Server.Race.RequestTracksList();
	  }

	  void OnDisable() {
		  Unsubscribe();
	  }

    private void Unsubscribe() {
      if (mRaceTracksListReceivedHandler != null) {
        Global.Server.RaceTracksListReceived -= mRaceTracksListReceivedHandler;
        mRaceTracksListReceivedHandler = null;
      }
    }
    
    void Update() {
      // Queued server events are delivered here, so OnRaceTracksListReceived runs during this
      // component's Update.
      ProcessEventQueue();
    }
    
    void OnRaceTracksListReceived(DataEventArgs e) {
      Unsubscribe();
      
      mKingsNetworkIDs.Clear();

      // All items are hidden first, so a marker with no matching track in this reply stays hidden.
      foreach (RaceMapItem item in items) {
        if (item != null) {
          item.gameObject.SetActive(false);
        }
      }

      ArrayList tracks = (ArrayList)e.Data["tracks"];
		
      if (tracks != null) {
          for (int i = 0; i < tracks.Count; i++) {
			    ExpandoObject track = (ExpandoObject)tracks[i];

			    if (track != null && track.HasMember("clientData")) {
            string track_name = (string)track["clientData"];
            if (!string.IsNullOrEmpty(track_name)) {
              // The clientData parts are split on '_'. For "city_2_a" the name is "city_2_a" and
              // the distance comes from "type"; for "city_2_a_x" the name is still "city_2_a" and
              // the type is Limited. int.Parse throws if the second part is not a number.
              string[] track_arr = track_name.Split('_');

              if (track_arr.Length > 2) {
                int quality = int.Parse(track_arr[1]);
                track_name = track_arr[0] + "_" + track_arr[1] + "_" + track_arr[2];
                
                RaceMapItem.TrackType type = RaceMapItem.TrackType.QuarterMile;

                if (track_arr.Length > 3)
                {
                  if (!string.IsNullOrEmpty(track_arr[3]))
                  {
                    type = RaceMapItem.TrackType.Limited;
                  }
                }
                else
                {
                  // Type 0 gives QuarterMile and 1 gives OneMile; any other value keeps the
                  // QuarterMile default.
                  int track_type = (int)track["type"];
				          if (track_type == 0) //1/4 mile
                  {
                    type = RaceMapItem.TrackType.QuarterMile;
                  }
                  else if (track_type == 1) //1 mile
                  {
                    type = RaceMapItem.TrackType.OneMile;
                  }
                }

                // Every item with a matching name gets the track, so duplicates all show it.
                foreach (RaceMapItem item in items) {
						      if (item != null && item.TrackName == track_name) {
						        item.gameObject.SetActive(true);
						        item.SetTrackType(type);
                    item.SetData(track);
                  }
				        }
              }
            }
			    }
		    }
      }
		
		// Sent only when at least one item queued a king from the player's network.
		if (mKingsNetworkIDs.Count > 0) {
			CyroNor.Social.SocialNetwork.RequestProfiles(mKingsNetworkIDs.ToArray());
		}
	  }
  }
}
