/// <summary>
/// The player's quests from quest.get; questAmount is the count the bottom bar's badge shows.
/// </summary>
public class DC_Quests : DataClass
{
	public int questAmount;
}
