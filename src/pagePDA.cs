/// <summary>
/// The tabs of the phone (PDA); None opens the one shown last.
/// </summary>
public enum pagePDA
{
	None,
	News,
	Quests,
	Inactive,
	NewFriends,
	Energy,
	Log,
}
