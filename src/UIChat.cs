/*
 * Shows a chat window driven by server events. Start subscribes queued listeners and asks for the
 * channel list and the current channel's messages. Update drains the queue, so the handlers run
 * there. Channels and messages are kept in mChannels and mMessages and rendered as numbered lines.
 * The public methods take those numbers (from 1) and map them through Shown() to a message, whose
 * sender is replied to, shown or muted. mTo holds the chosen private recipient until ToChannel
 * clears it.
 */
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
	/// <summary>
	/// Only this many of the latest messages are numbered, so Reply, Profile and Mute index into
	/// that window alone.
	/// </summary>
	public const int MESSAGES_SHOWN = 10;

	public UILabel labelChannels;
	public UILabel labelChannel;
	public UILabel labelMessages;
	public UILabel labelTo;
	public UILabel labelStatus;
	public UIInput input;

	/// <summary>
	/// Every received message is appended; only OnInitialMessagesReceived clears the list, so it
	/// keeps more than is shown.
	/// </summary>
	private readonly List<DC_ChatMessage> mMessages = new List<DC_ChatMessage>();
	/// <summary>
	/// Stays null until the first channel list arrives. Its positions are the 0-based channel
	/// indices used by Chat.Channel.
	/// </summary>
	private ArrayList mChannels;
	/// <summary>
	/// The message whose sender gets private replies; null sends to the channel.
	/// </summary>
	private DC_ChatMessage mTo;
	/// <summary>
	/// The handler fields keep the exact delegates added in Start, so OnDestroy can remove them.
	/// </summary>
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatChannelListHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatChannelChangedHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatInitialMessagesReceivedHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatMessageReceivedHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatMutedHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatChannelChangeErrorHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatUserMutedHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mChatMuteErrorHandler;
	private CyroNor.TunerLife.Net.Server.ServerEventHandler mUserNetworkInfoReceivedHandler;

	void Start()
	{
		Global.Server.ChatChannelList += mChatChannelListHandler = CreateQueuedListener(OnChannelList);
		Global.Server.ChatChannelChanged += mChatChannelChangedHandler = CreateQueuedListener(OnChannelChanged);
		Global.Server.ChatInitialMessagesReceived += mChatInitialMessagesReceivedHandler = CreateQueuedListener(OnInitialMessagesReceived);
		Global.Server.ChatMessageReceived += mChatMessageReceivedHandler = CreateQueuedListener(OnMessageReceived);
		Global.Server.ChatMuted += mChatMutedHandler = CreateQueuedListener(OnMuted);
		Global.Server.ChatChannelChangeError += mChatChannelChangeErrorHandler = CreateQueuedListener(OnChannelChangeError);
		Global.Server.ChatUserMuted += mChatUserMutedHandler = CreateQueuedListener(OnUserMuted);
		Global.Server.ChatMuteError += mChatMuteErrorHandler = CreateQueuedListener(OnMuteError);
		Global.Server.UserNetworkInfoReceived += mUserNetworkInfoReceivedHandler = CreateQueuedListener(OnUserNetworkInfoReceived);
		// The reply comes to OnChannelList, which also fills the current channel's name.
		Global.Server.Chat.RequestChannelList();
		// Joining the channel again brings its latest messages, those said while the chat was closed too.
		Global.Server.Chat.Channel = Global.Server.Chat.Channel;
	}

	void OnDestroy()
	{
		Global.Server.ChatChannelList -= mChatChannelListHandler;
		Global.Server.ChatChannelChanged -= mChatChannelChangedHandler;
		Global.Server.ChatInitialMessagesReceived -= mChatInitialMessagesReceivedHandler;
		Global.Server.ChatMessageReceived -= mChatMessageReceivedHandler;
		Global.Server.ChatMuted -= mChatMutedHandler;
		Global.Server.ChatChannelChangeError -= mChatChannelChangeErrorHandler;
		Global.Server.ChatUserMuted -= mChatUserMutedHandler;
		Global.Server.ChatMuteError -= mChatMuteErrorHandler;
		Global.Server.UserNetworkInfoReceived -= mUserNetworkInfoReceivedHandler;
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

	void OnChannelChanged(DataEventArgs e)
	{
		ShowChannel();
	}

	void OnInitialMessagesReceived(DataEventArgs e)
	{
		// The initial batch replaces the kept messages instead of adding to them.
		mMessages.Clear();
		foreach (ExpandoObject message in (ArrayList)e.Data["data"])
			mMessages.Add(DataClass.Parse<DC_ChatMessage>(message));
		ShowMessages();
	}

	void OnMessageReceived(DataEventArgs e)
	{
		mMessages.Add(DataClass.Parse<DC_ChatMessage>(e.Data));
		ShowMessages();
	}

	void OnMuted(DataEventArgs e)
	{
		labelStatus.text = LocaleManager.GetString("CHAT_MUTED");
	}

	void OnChannelChangeError(DataEventArgs e)
	{
		labelStatus.text = LocaleManager.GetString("CHAT_CHANNEL_NOT_ALLOWED");
	}

	void OnUserMuted(DataEventArgs e)
	{
		labelStatus.text = LocaleManager.GetString("CHAT_USER_MUTED");
	}

	void OnMuteError(DataEventArgs e)
	{
		labelStatus.text = LocaleManager.GetString("CHAT_MUTE_TIMEOUT");
	}

	void OnUserNetworkInfoReceived(DataEventArgs e)
	{
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, User.SetNetworkInfo(DataClass.Parse<DC_NetworkInfo>(e.Data)));
	}

	void ShowChannel()
	{
		// A ChannelChanged event can arrive before any list; the name then waits for
		// OnChannelList.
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
		// With 15 messages, first is 5 and indices 5 to 14 are returned; with 4, first is 0 and
		// all 4 are returned.
		int first = System.Math.Max(0, mMessages.Count - MESSAGES_SHOWN);
		return mMessages.GetRange(first, mMessages.Count - first);
	}

	/// <summary>
	/// The channel by its number in the list, from 1.
	/// </summary>
	public void Channel(int number)
	{
		// Clears an earlier status, such as a refused channel, before the new request.
		labelStatus.text = string.Empty;
		// The server answers with ChatChannelChanged or ChatChannelChangeError.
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
		// The input is cleared only after a send, so a blocked empty input stays as it was.
		input.value = string.Empty;
	}

	public void Reply(int number)
	{
		// The message itself is kept, so the recipient stays the same when new messages shift the
		// numbering.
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
		// The answer comes to OnUserNetworkInfoReceived, which opens the player popup.
		Global.Server.Chat.RequestNetworkInfo(sender.id, sender.networktype);
	}

	public void Mute(int number)
	{
		// Non-moderators return here silently with no status shown.
		if (!System.Convert.ToBoolean(Global.Server.Pers.Info["isModerator"])) return;
		GameEventDispatcher.GameEvent(ClientEvent.ChatMuteWindowShow, User.SetNetworkInfo(Shown()[number - 1].networkInfo));
	}
}
