using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;

/// <summary>
/// The chat window of the Chat section: the channels, the current channel's latest messages (the
/// sender and the text), an input said in the channel or privately to a chosen sender, each
/// sender's profile, and for a moderator the mute of a sender. A message is chosen by its number
/// among those shown, from 1.
/// </summary>
public class UIChat : ServerEventQueueMonoBehaviour
{
	public const int MESSAGES_SHOWN = 10;

	public UILabel labelChannels;
	public UILabel labelChannel;
	public UILabel labelMessages;
	public UILabel labelTo;
	public UILabel labelStatus;
	public UIInput input;

	private readonly List<DC_ChatMessage> mMessages = new List<DC_ChatMessage>();
	private ArrayList mChannels;
	private DC_ChatMessage mTo;

	void Start()
	{
		Listen("ChatChannelList", OnChannelList);
		Listen("ChatChannelChanged", e => ShowChannel());
		Listen("ChatInitialMessagesReceived", e => {
			mMessages.Clear();
			foreach (ExpandoObject message in (ArrayList)e.Data["data"])
				mMessages.Add(DataClass.Parse<DC_ChatMessage>(message));
			ShowMessages();
		});
		Listen("ChatMessageReceived", e => {
			mMessages.Add(DataClass.Parse<DC_ChatMessage>(e.Data));
			ShowMessages();
		});
		Listen("ChatMuted", e => labelStatus.text = LocaleManager.GetString("CHAT_MUTED"));
		Listen("ChatChannelChangeError", e => labelStatus.text = LocaleManager.GetString("CHAT_CHANNEL_NOT_ALLOWED"));
		Listen("ChatUserMuted", e => labelStatus.text = LocaleManager.GetString("CHAT_USER_MUTED"));
		Listen("ChatMuteError", e => labelStatus.text = LocaleManager.GetString("CHAT_MUTE_TIMEOUT"));
		Listen("UserNetworkInfoReceived", e => GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, User.SetNetworkInfo(DataClass.Parse<DC_NetworkInfo>(e.Data))));
		Global.Server.Chat.RequestChannelList();
		// Joining the channel again brings its latest messages, those said while the chat was closed too.
		Global.Server.Chat.Channel = Global.Server.Chat.Channel;
	}

	void OnDestroy()
	{
		StopListening();
	}

	void Update()
	{
		ProcessEventQueue();
	}

	void OnChannelList(DataEventArgs e)
	{
		mChannels = (ArrayList)e.Data["data"];
		List<string> names = new List<string>();
		foreach (ExpandoObject channel in mChannels)
			names.Add((names.Count + 1) + ". " + channel["name"]);
		labelChannels.text = string.Join("\n", names.ToArray());
		ShowChannel();
	}

	void ShowChannel()
	{
		if (mChannels == null) return;
		labelChannel.text = (string)((ExpandoObject)mChannels[Global.Server.Chat.Channel])["name"];
	}

	void ShowMessages()
	{
		List<string> lines = new List<string>();
		foreach (DC_ChatMessage message in Shown())
			lines.Add((lines.Count + 1) + ". " + message.networkInfo.first_name + (message.isPrivate ? " (private)" : string.Empty) + ": " + message.text);
		labelMessages.text = string.Join("\n", lines.ToArray());
	}

	List<DC_ChatMessage> Shown()
	{
		int first = System.Math.Max(0, mMessages.Count - MESSAGES_SHOWN);
		return mMessages.GetRange(first, mMessages.Count - first);
	}

	/// <summary>
	/// The channel by its number in the list, from 1.
	/// </summary>
	public void Channel(int number)
	{
		labelStatus.text = string.Empty;
		Global.Server.Chat.Channel = number - 1;
	}

	/// <summary>
	/// Says the input: privately when a sender is chosen, else in the channel; an empty input is not
	/// said.
	/// </summary>
	public void Send()
	{
		if (string.IsNullOrEmpty(input.value)) return;
		if (mTo != null)
			Global.Server.Chat.SendPrivateMessage(input.value, mTo.networkInfo.id);
		else
			Global.Server.Chat.SendPublicMessage(input.value);
		input.value = string.Empty;
	}

	public void Reply(int number)
	{
		mTo = Shown()[number - 1];
		labelTo.text = mTo.networkInfo.first_name;
	}

	public void ToChannel()
	{
		mTo = null;
		labelTo.text = string.Empty;
	}

	public void Profile(int number)
	{
		DC_NetworkInfo sender = Shown()[number - 1].networkInfo;
		Global.Server.Chat.RequestNetworkInfo(sender.id, sender.networktype);
	}

	public void Mute(int number)
	{
		if (!System.Convert.ToBoolean(Global.Server.Pers.Info["isModerator"])) return;
		GameEventDispatcher.GameEvent(ClientEvent.ChatMuteWindowShow, User.SetNetworkInfo(Shown()[number - 1].networkInfo));
	}
}
