using System.Collections.Generic;

/// <summary>
/// A gamble.get reply: the seconds to the free turn (0 when it is due) and the slot machine's
/// winners.
/// </summary>
public class DC_GambleGet : DataClass
{
	public float timeLeft;
	public DC_GambleWinner superWinner;
	public List<DC_GambleWinner> winnersList = new List<DC_GambleWinner>();
}

public class DC_GambleWinner : DataClass
{
	public DC_NetworkInfo networkinfo;
	public int reputation;
	/// <summary>"HH:MM".</summary>
	public string time;
	public DC_GambleRollPrize prize;
}

/// <summary>
/// A gamble.roll reply: the prizes of the roll, shown one after another.
/// </summary>
public class DC_GambleRoll : DataClass
{
	public List<DC_GambleRollPrize> prizes = new List<DC_GambleRollPrize>();
}

public class DC_GambleRollPrize : DataClass
{
	/// <summary>"nothing", "item", "reputation", "garageSlot", "moneyRU", "moneyEU" or "car".</summary>
	public string type;
	public int id;
	public int amount;
	public bool addToWinners;
}
