/*
 * A host found on the local network: the address to connect to and the name shown on the join button.
 */
public class ServerData
{
	public string ip;
	public string hostName;

	public ServerData(string ip, string hostName)
	{
		this.ip = ip;
		this.hostName = hostName;
	}
}
