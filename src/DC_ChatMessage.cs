public class DC_ChatMessage : DataClass
{
	public DC_NetworkInfo networkInfo;
}
