namespace CyroNor
{
	public delegate void DataCallback(ExpandoObject data);
}
