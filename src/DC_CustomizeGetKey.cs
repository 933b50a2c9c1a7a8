/// <summary>
/// A customize.getKey reply: the one-time key an upload or a delete of a drawing carries.
/// </summary>
public class DC_CustomizeGetKey : DataClass
{
	public string key;
}
