/// <summary>
/// A chat message (chat.add, user.list's msgs): the sender's profile and the text.
/// </summary>
public class DC_ChatMessage : DataClass
{
	public DC_NetworkInfo networkInfo;
	public string text;
	/// <summary>The message's "private".</summary>
	public bool isPrivate;
}
