/// <summary>
/// A slot machine prize as the win window shows it; an empty price is no win.
/// </summary>
public class DC_LotteryWin
{
	public string price;
	public string iconName;
	public int addReputation;
	public int addMoneyRU;
	public int addMoneyEU;
}
