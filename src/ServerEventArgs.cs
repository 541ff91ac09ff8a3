/*
 * Tells UDPConnection.OnServerListChanged listeners whether a server was found or lost, with its data.
 */
using System;

public class ServerEventArgs : EventArgs
{
	public SERVER_EVENT serverEvent;
	public object data;

	public ServerEventArgs(SERVER_EVENT serverEvent, object data)
	{
		this.serverEvent = serverEvent;
		this.data = data;
	}
}
