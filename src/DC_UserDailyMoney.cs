/// <summary>
/// Today's login bonus: the amounts given and the balances after it.
/// </summary>
public class DC_UserDailyMoney : DataClass
{
	public int amountRU;
	public int amountEU;
	public int moneyRU;
	public int moneyEU;
}
