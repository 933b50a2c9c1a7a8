using System.Collections.Generic;

/// <summary>
/// The player's quests from quest.get; questAmount is the count the bottom bar's badge shows.
/// </summary>
public class DC_Quests : DataClass
{
	public int questAmount;
	/// <summary>Always sent, possibly empty.</summary>
	public List<DC_Quest> userQuests = new List<DC_Quest>();
}

public class DC_Quest : DataClass
{
	public List<string> tags;
	public List<DC_QuestTask> vars = new List<DC_QuestTask>();
}

/// <summary>
/// A quest's variable: its type ("timer" is seconds left) and value.
/// </summary>
public class DC_QuestTask : DataClass
{
	public string type;
	public object value;
}
