/*
 * Implements the client side of the chat protocol. Public methods send chat requests through the
 * shared Server, and OnResponse routes each reply by its "type" to handlers that update local
 * state and raise named Server events. The current channel id and initial messages arrive with
 * "user.list", while the sorted channel list arrives with "chat.getChannels". Whichever reply
 * comes second releases ChatChannelChanged and ChatInitialMessagesReceived, so the two replies may
 * arrive in either order. Callers address channels by list index; the wire uses server ids.
 */
using System;
using System.Runtime;
using System.Collections;
using System.Text.RegularExpressions;
using CyroNor.TunerLife;
using CyroNor.Snipe;
using CyroNor.Utils;
using Debug = CyroNor.Utils.DebugHTML;

namespace CyroNor.TunerLife.Net {
	public class Chat : ServerModule {
		/// <summary>
		/// Channels sorted by ascending id, cloned from the last "chat.getChannels" reply; null
		/// until the first one arrives.
		/// </summary>
		protected ArrayList mChannelList;
		/// <summary>
		/// Message history from the last "user.list" reply, held until the channel list is
		/// available.
		/// </summary>
		protected ArrayList mInitialMessages;
		/// <summary>
		/// Server id of the joined channel; -1 until a "user.list" reply names one.
		/// </summary>
		protected int mChannelID = -1;
		/// <summary>
		/// Copy of the joined channel's "isAllowed" flag; true when the flag is absent.
		/// </summary>
		protected bool mChannelAllowed = true;

		public Chat(Server server) : base(server) {
		}

		/// <summary>
		/// Replies of type "chat.system", and the "notAllowed" error of "chat.say", are received
		/// but raise nothing.
		/// </summary>
		protected override void OnResponse (ExpandoObject data)
		{
			string responseType = (string)data["type"];
			string errorCode = (string)data["errorCode"];

			switch (responseType) {
			case "chat.add":
				OnResponseChatAdd(data);
				break;

			case "chat.say":
				if (errorCode == "muted") {
					mServer.DispatchEvent("ChatMuted", null);
				}
				else if (errorCode == "notAllowed") {
				}
				break;

			case "chat.system":
				break;

			case "chat.mute":
				OnResponseChatMute(data);
				break;

			case "user.list":
				OnResponseUserList(data);
				break;

			case "chat.getChannels":
				OnChannelList(data);
				break;

			case "chat.join":
				// Only failures are reported here; the channel change itself is picked up when a
				// "user.list" reply carries a different channelID.
				if (errorCode != "ok") {
					mServer.DispatchEvent("ChatChannelChangeError", null);
				}
				break;

			case "chat.getNetworkInfo":
				OnNetworkInfo(data);
				break;
			}
		}

		private void OnResponseChatAdd(ExpandoObject data) {
			mServer.DispatchEvent("ChatMessageReceived", data);
		}

		/// <summary>
		/// A reply with "nid" reports a muted user: the cached user info, if found, is marked muted
		/// with the reason. The event is then raised with the keys renamed to networkid,
		/// networktype and reason. Without "nid", only the "muteTimeout" error is reported.
		/// </summary>
		private void OnResponseChatMute(ExpandoObject data) {
			if (data.HasMember("nid")) {
				ExpandoObject uinfo = mServer.Pers.GetUserInfoByNetworkID((string)data["nid"], (string)data["nt"]);
				if (uinfo != null) {
					uinfo["muted"] = true;
					uinfo["muteReason"] = data["msg"];
				}

				ExpandoObject response = new ExpandoObject();
				response["networkid"] = data["nid"];
				response["networktype"] = data["nt"];
				response["reason"] = data["msg"];

				mServer.DispatchEvent("ChatUserMuted", response);
			}
			else if ((string)data["errorCode"] == "muteTimeout") {
				mServer.DispatchEvent("ChatMuteError", null);
			}
		}

		/// <summary>
		/// A channel change is announced only when the id differs from the stored one, and
		/// NotifyChannelChanged stays silent until the channel list exists. Stored messages
		/// likewise wait for the list; OnChannelList replays both when it arrives.
		/// </summary>
		private void OnResponseUserList(ExpandoObject data) {
			// chat channel loaded
			if (data.HasMember("channelID") && mChannelID != (int)data["channelID"]) { 
				mChannelID = (int)data["channelID"];
				NotifyChannelChanged();
			}

			if (data.HasMember("msgs")) {
				mInitialMessages = data["msgs"] as ArrayList;
				DispatchInitialMessages();
			}
		}

		private void OnChannelList(ExpandoObject data) {
			// Captured before the list is replaced, to recognize the first channel list.
			bool bFirst = (mChannelList == null);

			ArrayList raw_list = data["list"] as ArrayList;
			if (raw_list != null) {
				mChannelList = new ArrayList();
				ExpandoObject minChannel = null;
				// Selection sort by id: each pass scans the whole raw list for the smallest id,
				// stores a clone of it, then sets the original's id to Int32.MaxValue so later
				// passes skip it. For ids 5, 2, 9 the passes pick 2, then 5, then 9. The clones
				// keep the real ids, while the raw reply items stay marked.
				for (int i = 0; i < raw_list.Count; ++i) {
					foreach (ExpandoObject channel in raw_list) {
						if (minChannel == null || (int)minChannel["id"] > (int)channel["id"]) {
							minChannel = channel;
						}
					}
					mChannelList.Add(minChannel.Clone());
					minChannel["id"] = Int32.MaxValue;
				}
			}

			// Raised even when the reply had no list; the previous list, possibly null, is sent in
			// that case.
			ExpandoObject response = new ExpandoObject();
			response["data"] = mChannelList;
			mServer.DispatchEvent("ChatChannelList", response);

			// If "user.list" arrived before the first channel list, its channel change and
			// messages were held back; they are replayed now that ids can be turned into indexes.
			if (bFirst && mChannelID >= 0) {
				NotifyChannelChanged();
				DispatchInitialMessages();
			}
		}

		private void OnNetworkInfo(ExpandoObject data) {
			// Only a successful reply carrying networkInfo raises an event.
			if ((string)data["errorCode"] == "ok" && data.HasMember("networkInfo")) {
				mServer.DispatchEvent("UserNetworkInfoReceived", (ExpandoObject)data["networkInfo"]);
			}
		}

		/// <summary>
		/// Reads the logged-in player's "isModerator" flag; a missing flag counts as false.
		/// </summary>
		private bool IsModerator {
			get {
				return (mServer.Pers.Info.HasMember("isModerator") && Convert.ToBoolean(mServer.Pers.Info["isModerator"]));
			}
		}

		/// <summary>
		/// Moderators send text as typed; everyone else has tag-like fragments removed first.
		/// </summary>
		public void SendPublicMessage(string txt) {
			ExpandoObject req = new ExpandoObject();
			req["text"] = IsModerator ? txt : StripHTML(txt);

			mServer.Request("chat.say", req);
		}

		public void SendPrivateMessage(string txt, string user) {
			ExpandoObject req = new ExpandoObject();
			req["text"] = IsModerator ? txt : StripHTML(txt);
			req["to"] = user;
			mServer.Request("chat.say", req);
		}

		/// <summary>
		/// The target's network id is sent under "name" and the reason as "msg"; the reply comes
		/// back as "chat.mute".
		/// </summary>
		public void mute(string networkid, string networktype, string reason) {
			ExpandoObject req = new ExpandoObject();
			req["name"] = networkid;
			req["networktype"] = networktype;
			req["msg"] = reason;
			mServer.Request("chat.mute", req);
		}

		public void RequestNetworkInfo(string networkid, string networktype) {
			ExpandoObject req = new ExpandoObject();
			req["id"] = networkid;
			req["networktype"] = networktype;
			mServer.Request("chat.getNetworkInfo", req);
		}

		/// <summary>
		/// Does nothing until both the stored messages and the channel list exist.
		/// </summary>
		public void DispatchInitialMessages() {
			if (mInitialMessages != null && mChannelList != null) {
				ExpandoObject data = new ExpandoObject();
				data["data"] = mInitialMessages;
				mServer.DispatchEvent("ChatInitialMessagesReceived", data);
			}
		}

		/// <summary>
		/// Lazily matches from "&lt;" or "&amp;lt;" up to the nearest "&gt;" or "&amp;gt;", across
		/// newlines: "a&lt;b&gt;c" becomes "ac".
		/// </summary>
		static Regex mStripHtmlRegex = new Regex(@"(<|&lt;)(.|\n)*?(>|&gt;)", RegexOptions.Compiled);
		private string StripHTML(string text) {
			return mStripHtmlRegex.Replace(text, string.Empty);
		}


#region Chat channel list

		public void RequestChannelList()
		{
			mServer.Request("chat.getChannels");
		}

		/// <summary>
		/// The public channel number is a position in the sorted list, not a server id, and reads
		/// as 0 when the current channel is unknown. Setting it sends "chat.join" with that entry's
		/// id; a missing list or an out-of-range index throws inside the try and is only logged.
		/// The getter keeps returning the old index until a reply changes mChannelID.
		/// </summary>
		public int Channel {
			get {
				int index = FindCurrentChannelIndex();
				return (index >= 0) ? index : 0;
			}
			set {
				try {
					ExpandoObject request = new ExpandoObject();
					request["id"] = ((ExpandoObject)mChannelList[value])["id"];
					mServer.Request("chat.join", request);
				}
				catch(Exception ex) {
					Debug.Log("Chat chennel change error: " + ex.Message);
				}
			}
		}

		public int ChannelID {
			get {
				return mChannelID;
			}
		}

		public bool ChannelAllowed {
			get {
				return mChannelAllowed;
			}
		}

		/// <summary>
		/// Needs the channel list to turn mChannelID into an index; without a match it changes
		/// nothing and raises no event. The event carries the list index, not the id.
		/// </summary>
		protected void NotifyChannelChanged() {
			int index = FindCurrentChannelIndex();
			if (index >= 0) {
				ExpandoObject channelInfo = ((ExpandoObject)mChannelList [index]);
				if (channelInfo.HasMember ("isAllowed")) {
					mChannelAllowed = Convert.ToBoolean (channelInfo ["isAllowed"]);
				}
				else {
					mChannelAllowed = true;
				}

				ExpandoObject data = new ExpandoObject ();
				data ["data"] = index;
				mServer.DispatchEvent("ChatChannelChanged", data);
			}
		}

		/// <summary>
		/// Linear search for the entry whose id equals mChannelID; returns -1 when the list is
		/// missing or has no match.
		/// </summary>
		protected int FindCurrentChannelIndex() {
			int curIndex = -1;
			if (mChannelList != null) {
				for (int i = 0; i < mChannelList.Count; ++i) {
					if (Convert.ToInt32(((ExpandoObject)mChannelList[i])["id"]) == mChannelID) {
						curIndex = i;
						break;
					}
				}
			}
			return curIndex;
		}

#endregion


	}
}
