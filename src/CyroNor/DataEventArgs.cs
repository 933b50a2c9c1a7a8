using System;

namespace CyroNor
{
	public class DataEventArgs : EventArgs
	{
		public ExpandoObject Data { get; private set; }

		public DataEventArgs(ExpandoObject data)
		{
			Data = data;
		}
	}
}
