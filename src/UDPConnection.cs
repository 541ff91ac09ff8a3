/*
 * The network session as the menus see it: hosting (the host is a server that is also a player),
 * joining a host by address, loading the game level on every peer and leaving. client is the UDP
 * socket that listens on the port for hosts on the local network (every game on a machine shares it);
 * a host announces its name there each second by broadcast, and Poll, on the main thread, puts the hosts
 * heard in serverList (FOUND) and drops those gone quiet (LOST). The game server itself is the network's
 * own (TCP) port of that number, which one game alone can hold.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

public static class UDPConnection
{
	public delegate void ServerListChangedHandler(ServerEventArgs args);
	public delegate void UDPErrorHandler(UDPErrorEventArgs args);

	public static event ServerListChangedHandler OnServerListChanged;
	public static event UDPErrorHandler OnUDPError;

	/// <summary>
	/// The port the game server and the host listener use, as the settings screen edits it.
	/// </summary>
	public static string port = "25000";

	/// <summary>
	/// Hosts found on the local network, by address.
	/// </summary>
	public static Dictionary<string, ServerData> serverList = new Dictionary<string, ServerData>();

	public static UdpClient client;

	const float announceEvery = 1f, forgetAfter = 3.5f;
	static float lastAnnounce = float.NegativeInfinity;
	static Dictionary<string, float> lastHeard = new Dictionary<string, float>();

	/// <summary>
	/// Starts a server on the port with this peer as its first player (the host). False, with
	/// OnUDPError raised, when the server could not start, e.g. the port is taken.
	/// </summary>
	public static bool StartServer()
	{
		NetworkConnectionError error = Network.InitializeServer(MultiplayerController.maxConnections, Convert.ToInt32(port), false);
		if (error != NetworkConnectionError.NoError)
		{
			Error("Could not start a server on port " + port + ": " + error);
			return false;
		}
		MultiplayerController.connectedPlayers.Clear();
		MultiplayerController.RPC_AddPlayer(Network.player);
		lastAnnounce = float.NegativeInfinity;
		return true;
	}

	/// <summary>
	/// Opens the listener for hosts on the port.
	/// </summary>
	public static void StartClient()
	{
		try
		{
			client = new UdpClient();
			client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			client.EnableBroadcast = true;
			client.Client.Bind(new IPEndPoint(IPAddress.Any, Convert.ToInt32(port)));
		}
		catch (Exception e)
		{
			if (client != null)
				client.Close();
			client = null;
			Error("Could not listen for games on port " + port + ": " + e.Message);
		}
	}

	/// <summary>
	/// Listens again on a changed port: the hosts found on the old one are forgotten.
	/// </summary>
	public static void ChangeListenPort()
	{
		if (client != null)
			client.Close();
		client = null;
		lastHeard.Clear();
		foreach (KeyValuePair<string, ServerData> pair in new List<KeyValuePair<string, ServerData>>(serverList))
		{
			serverList.Remove(pair.Key);
			if (OnServerListChanged != null)
				OnServerListChanged(new ServerEventArgs(SERVER_EVENT.LOST, pair.Value));
		}
		StartClient();
	}

	/// <summary>
	/// Each frame: a host announces itself, and the hosts heard or gone quiet change serverList.
	/// </summary>
	public static void Poll()
	{
		if (client == null)
			return;
		try
		{
			if (Network.isServer && MultiplayerController.MyPlayer != null && Time.realtimeSinceStartup - lastAnnounce >= announceEvery)
			{
				lastAnnounce = Time.realtimeSinceStartup;
				byte[] announce = System.Text.Encoding.UTF8.GetBytes(MultiplayerController.MyPlayer.name + "\n" + port);
				client.Send(announce, announce.Length, new IPEndPoint(IPAddress.Broadcast, Convert.ToInt32(port)));
			}
			while (client.Available > 0)
			{
				IPEndPoint from = null;
				string[] parts = System.Text.Encoding.UTF8.GetString(client.Receive(ref from)).Split('\n');
				if (parts.Length != 2 || parts[1] != port || Network.isServer) // a host lists no hosts, nor itself
					continue;
				string ip = from.Address.ToString();
				lastHeard[ip] = Time.realtimeSinceStartup;
				if (!serverList.ContainsKey(ip))
				{
					serverList[ip] = new ServerData(ip, parts[0]);
					if (OnServerListChanged != null)
						OnServerListChanged(new ServerEventArgs(SERVER_EVENT.FOUND, serverList[ip]));
				}
			}
		}
		catch (SocketException e)
		{
			Debug.LogWarning("Host discovery: " + e.Message);
		}
		if (lastHeard.Count == 0)
			return;
		foreach (KeyValuePair<string, ServerData> pair in new List<KeyValuePair<string, ServerData>>(serverList))
		{
			float heard;
			if (!lastHeard.TryGetValue(pair.Key, out heard) || Time.realtimeSinceStartup - heard < forgetAfter)
				continue;
			serverList.Remove(pair.Key);
			lastHeard.Remove(pair.Key);
			if (OnServerListChanged != null)
				OnServerListChanged(new ServerEventArgs(SERVER_EVENT.LOST, pair.Value));
		}
	}

	public static NetworkConnectionError ConnectToServer(string ip)
	{
		MultiplayerController.connectedPlayers.Clear();
		NetworkConnectionError error = Network.Connect(ip, Convert.ToInt32(port));
		if (error != NetworkConnectionError.NoError)
			Error("Could not join " + ip + " on port " + port + ": " + error);
		return error;
	}

	/// <summary>
	/// Loads the game level, on every peer when allPeers, else only here. The roles were chosen
	/// in the lobby or menu, so the level sets itself up without asking.
	/// </summary>
	public static IEnumerator StartGame(bool allPeers)
	{
		// A frame for the loading message to show
		yield return null;

		GameController.hasSetup = true;
		if (MultiplayerController.me == null)
			Application.LoadLevel(LevelNames.gameLevel);
		else if (allPeers)
			MultiplayerController.me.networkView.RPC("LoadGameLevel", RPCMode.All);
		else
			MultiplayerController.me.networkView.RPC("LoadGameLevel", Network.player);
	}

	/// <summary>
	/// Leaves the session: the players are forgotten and the server or connection closed.
	/// </summary>
	public static void Disconnect(DISCONNECTION_EVENT disconnectionEvent)
	{
		Debug.Log("Disconnecting: " + disconnectionEvent);
		MultiplayerController.connectedPlayers.Clear();
		Network.Disconnect();
	}

	static void Error(string message)
	{
		Debug.LogWarning(message);
		if (OnUDPError != null)
			OnUDPError(new UDPErrorEventArgs(message));
	}
}
