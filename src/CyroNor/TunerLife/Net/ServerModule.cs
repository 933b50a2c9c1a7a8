/*
 * Base for server modules: the constructor subscribes to the server's DataReceived, and each
 * non-null payload goes to OnResponse, which subclasses override to filter by message type.
 */
using System.Timers;

namespace CyroNor.TunerLife.Net
{
	public class ServerModule
	{
		protected Server mServer;

		public ServerModule(Server server)
		{
			mServer = server;
			mServer.DataReceived += new Server.ServerEventHandler(OnDataReceived);
		}

		private void OnDataReceived(DataEventArgs e)
		{
			if(e != null && e.Data != null)
			{
				OnResponse(e.Data);
			}
		}

		protected virtual void OnResponse(ExpandoObject data) { }
	}
}
