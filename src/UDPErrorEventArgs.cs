/*
 * The message of a networking failure (a server that could not start, a listener that could not open),
 * raised through UDPConnection.OnUDPError.
 */
using System;

public class UDPErrorEventArgs : EventArgs
{
	public string error;

	public UDPErrorEventArgs(string error)
	{
		this.error = error;
	}
}
