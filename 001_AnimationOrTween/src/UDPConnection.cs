/*
 * The network session as the menus see it: hosting (the host is a server that is also a player),
 * joining a host by address, loading the game level on every peer and leaving. client is the UDP
 * socket that listens on the port for hosts on the local network; found hosts go in serverList.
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
		foreach (KeyValuePair<string, ServerData> pair in new List<KeyValuePair<string, ServerData>>(serverList))
		{
			serverList.Remove(pair.Key);
			if (OnServerListChanged != null)
				OnServerListChanged(new ServerEventArgs(SERVER_EVENT.LOST, pair.Value));
		}
		StartClient();
	}

	public static NetworkConnectionError ConnectToServer(string ip)
	{
		MultiplayerController.connectedPlayers.Clear();
		return Network.Connect(ip, Convert.ToInt32(port));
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
