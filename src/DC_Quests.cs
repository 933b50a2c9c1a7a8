using System.Collections.Generic;

/// <summary>
/// The player's quests from quest.get; questAmount is the count the bottom bar's badge shows,
/// timeLeft the seconds until the daily quests change.
/// </summary>
public class DC_Quests : DataClass
{
	public int questAmount;
	public float timeLeft;
	/// <summary>Always sent, possibly empty.</summary>
	public List<DC_Quest> userQuests = new List<DC_Quest>();
}

public class DC_Quest : DataClass
{
	public bool isVisible;
	public bool isDaily;
	/// <summary>The text, then a literal \n and the default name of its tasks.</summary>
	public string note;
	public List<string> tags;
	public List<DC_QuestResult> results = new List<DC_QuestResult>();
	public List<DC_QuestTask> vars = new List<DC_QuestTask>();
}

/// <summary>
/// A quest's prize: type "attr" with name moneyRU or moneyEU.
/// </summary>
public class DC_QuestResult : DataClass
{
	public string type;
	public string name;
	public int value;
}

/// <summary>
/// A quest's variable: its type ("timer" is seconds left, "snsGroup" a group to join, with its
/// name as value) and value out of maxValue.
/// </summary>
public class DC_QuestTask : DataClass
{
	public string type;
	public string name;
	public object value;
	public int maxValue;
	public object condValue;
}
