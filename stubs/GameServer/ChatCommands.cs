// Stand-in of the game's servers: the chat. Each chat connection is in one channel; a public message
// goes to the channel's chat connections and the last ones are kept in memory for user.list, a private
// one goes to the addressee and the sender only. Moderators mute players from the common connection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace TunerLife.GameServer
{
	internal sealed partial class GameCommands
	{
		/// <summary>How many public messages each channel keeps for user.list.</summary>
		private const int ChatHistory = 20;

		/// <summary>The channel id each chat connection is in.</summary>
		private readonly Dictionary<Connection, int> mChatChannels = new Dictionary<Connection, int>();
		/// <summary>The last public chat.add messages per channel id, oldest first.</summary>
		private readonly Dictionary<int, List<JsonObject>> mChatHistory = new Dictionary<int, List<JsonObject>>();

		private void AddChatHandlers()
		{
			mHandlers["chat.join"] = ChatJoin;
			mHandlers["chat.say"] = ChatSay;
			mHandlers["chat.getNetworkInfo"] = ChatGetNetworkInfo;
			mHandlers["chat.mute"] = ChatMute;
		}

		/// <summary>After the chat log-in: the player is put in the first channel his level allows.</summary>
		private void AttachChat(Connection connection)
		{
			JsonNode channel = mCatalog["chatChannels"].AsArray().FirstOrDefault(c => connection.Account.Level >= (int)c["minLevel"]);
			if (channel != null)
			{
				EnterChannel(connection, (int)channel["id"]);
			}
		}

		/// <summary>Puts the connection in the channel and pushes it the channel's user.list.</summary>
		private void EnterChannel(Connection connection, int channelId)
		{
			mChatChannels[connection] = channelId;
			List<JsonObject> history;
			mChatHistory.TryGetValue(channelId, out history);
			JsonArray msgs = new JsonArray((history ?? new List<JsonObject>()).Select(message => (JsonNode)message.DeepClone()).ToArray());
			Push(connection, new JsonObject { ["type"] = "user.list", ["errorCode"] = "ok", ["channelID"] = channelId, ["msgs"] = msgs });
		}

		/// <summary>The chat connections still logged in, with their channel ids.</summary>
		private IEnumerable<KeyValuePair<Connection, int>> ChatOnline
		{
			get { return mChatChannels.Where(entry => entry.Key.Account != null && entry.Key.Role == "chat"); }
		}

		private string ChatJoin(Connection connection, JsonObject args, JsonObject reply)
		{
			JsonObject channel = FindItem("chatChannels", "id", Int(args, "id"));
			if (channel == null)
			{
				return "noSuchChannel";
			}
			if (connection.Account.Level < (int)channel["minLevel"])
			{
				return "notAllowed";
			}
			EnterChannel(connection, (int)channel["id"]);
			return "ok";
		}

		/// <summary>A public message to the sender's channel, or with "to" (a network id) a private one.</summary>
		private string ChatSay(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = connection.Account;
			if (account.MutedUntil > DateTime.UtcNow)
			{
				return "muted";
			}
			string text = Str(args, "text");
			if (string.IsNullOrEmpty(text))
			{
				return "badParameters";
			}
			int channelId;
			JsonObject channel = mChatChannels.TryGetValue(connection, out channelId) ? FindItem("chatChannels", "id", channelId) : null;
			if (channel == null || account.Level < (int)channel["minLevel"])
			{
				return "notAllowed";
			}

			string to = Str(args, "to");
			JsonObject message = new JsonObject
			{
				["type"] = "chat.add",
				["errorCode"] = "ok",
				["channelID"] = channelId,
				["text"] = text,
				["name"] = account.Name,
				["networkInfo"] = NetworkInfo(account),
				["time"] = DateTime.UtcNow.ToString("HH:mm", CultureInfo.InvariantCulture),
				["isPrivate"] = !string.IsNullOrEmpty(to),
			};
			if (string.IsNullOrEmpty(to))
			{
				List<JsonObject> history;
				if (!mChatHistory.TryGetValue(channelId, out history))
				{
					mChatHistory[channelId] = history = new List<JsonObject>();
				}
				history.Add(message);
				if (history.Count > ChatHistory)
				{
					history.RemoveAt(0);
				}
				foreach (KeyValuePair<Connection, int> member in ChatOnline.Where(entry => entry.Value == channelId))
				{
					Push(member.Key, message);
				}
				return "ok";
			}

			Connection target = ChatOnline.Select(entry => entry.Key).LastOrDefault(c => c.Account.NetworkId == to);
			if (target == null)
			{
				return "userNotOnline";
			}
			message["to"] = to;
			foreach (Connection receiver in new[] { target, connection }.Distinct())
			{
				Push(receiver, message);
			}
			return "ok";
		}

		private string ChatGetNetworkInfo(Connection connection, JsonObject args, JsonObject reply)
		{
			Account account = FindByNetwork(Str(args, "networktype") ?? string.Empty, Str(args, "id"));
			if (account == null)
			{
				return "noSuchUser";
			}
			reply["networkInfo"] = NetworkInfo(account);
			return "ok";
		}

		/// <summary>A moderator mutes a player for chatMuteSeconds; one still muted can't be muted again.</summary>
		private string ChatMute(Connection connection, JsonObject args, JsonObject reply)
		{
			if (!connection.Account.IsModerator)
			{
				return "notModerator";
			}
			Account target = FindByNetwork(Str(args, "networktype") ?? string.Empty, Str(args, "name"));
			if (target == null)
			{
				return "noSuchUser";
			}
			if (target.MutedUntil > DateTime.UtcNow)
			{
				return "muteTimeout";
			}
			target.MutedUntil = DateTime.UtcNow.AddSeconds((int)mCatalog["chatMuteSeconds"]);
			string reason = Str(args, "msg") ?? string.Empty;
			reply["nid"] = target.NetworkId;
			reply["nt"] = target.NetworkType;
			reply["msg"] = reason;
			foreach (KeyValuePair<Connection, int> link in ChatOnline.Where(entry => entry.Key.Account == target))
			{
				Push(link.Key, new JsonObject { ["type"] = "chat.muted", ["errorCode"] = "ok", ["reason"] = reason });
			}
			return "ok";
		}
	}
}
