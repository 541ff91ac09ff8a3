// A second player: the host here, in the test's game, and a joining game as a second start program on this
// machine, driven through its standard input. The port is a free one, so no other game on the machine is met.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class MultiplayerTests : GameTest
{
    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }

    // Frames paced as the start program's until the condition holds, for some seconds at most.
    static void Until(Func<bool> condition, int seconds) { Until(condition, "the condition", seconds, () => Program.Run("wait 5")); }

    // The settings screen counts ports up from the default, so the port is the first free one above it.
    static int FreePortAbove(int port)
    {
        while (true)
            try
            {
                var probe = new TcpListener(IPAddress.Any, ++port);
                probe.Start();
                probe.Stop();
                return port;
            }
            catch (SocketException) { }
    }

    // The menu, listening on the port; the static events lose earlier tests' handlers of gone screens.
    static void Listen(int port)
    {
        Network.Disconnect(); // an earlier test's server
        foreach (string e in new[] { "MP_OnPlayerConnected", "MP_OnPlayerDisconnected", "MP_OnPlayerUpdate", "MP_OnLevelLoad", "MP_OnDisconnectedFromServer" })
            typeof(MultiplayerController).GetField(e, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        foreach (string e in new[] { "OnServerListChanged", "OnUDPError" })
            typeof(UDPConnection).GetField(e, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        EngineHost.LoadScene("Main Menu");
        UDPConnection.port = port.ToString();
        UDPConnection.ChangeListenPort();
        UDPConnection.serverList.Clear();
    }

    // The menu's host, in the lobby of a tunnel game.
    static void HostTunnel()
    {
        Run("wait 2", "show MM_CreatePlayScreen", "click createTrack", "click tunnel");
        Assert.True(Network.isServer);
    }

    // A second game on this machine, a start program moved to the port, its output gathered.
    Process StartPeer(int port, ConcurrentQueue<string> output)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\" --data \"" + Path.Combine(DataPath, "peer") + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        Process peer = Process.Start(info);
        peer.OutputDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
        peer.BeginOutputReadLine();
        peer.StandardInput.WriteLine("wait 5"); // "Loading" loads the menu
        peer.StandardInput.WriteLine("click settings");
        peer.StandardInput.WriteLine("wait 5");
        for (int i = 25000; i < port; i++) peer.StandardInput.WriteLine("click nextPort");
        peer.StandardInput.WriteLine("click settingsOk");
        return peer;
    }

    static void Quit(Process peer)
    {
        peer.StandardInput.WriteLine("quit");
        if (!peer.WaitForExit(10000)) peer.Kill();
        peer.Dispose();
    }

    [Fact]
    public void AHostListsNoHostsNorItselfAndAHostHeardIsListedOnTheMainThreadThenLostWhenItGoesQuiet()
    {
        var events = new List<ServerEventArgs>();
        int thread = Thread.CurrentThread.ManagedThreadId;
        UDPConnection.ServerListChangedHandler heard = e => { Assert.Equal(thread, Thread.CurrentThread.ManagedThreadId); events.Add(e); };
        int port = FreePortAbove(25100);
        Listen(port);
        UDPConnection.OnServerListChanged += heard;
        try
        {
            HostTunnel();
            Run("wait 100"); // two of its own announcements
            Assert.Empty(events);
            Run("click exitLobby");

            using (var other = new UdpClient { EnableBroadcast = true }) // a host on another game
            {
                byte[] announce = System.Text.Encoding.UTF8.GetBytes("Tester\n" + port);
                Until(() => { other.Send(announce, announce.Length, new IPEndPoint(IPAddress.Broadcast, port)); return events.Count > 0; }, 5);
            }
            Assert.Equal(SERVER_EVENT.FOUND, events[0].serverEvent);
            Assert.Equal("Tester", ((ServerData)events[0].data).hostName);
            Assert.Single(UDPConnection.serverList);
            Until(() => events.Count > 1, 8);
            Assert.Equal(SERVER_EVENT.LOST, events[1].serverEvent);
            Assert.Empty(UDPConnection.serverList);
        }
        finally { UDPConnection.OnServerListChanged -= heard; }
    }

    // A snake round, left by the pause menu: back in the main menu.
    static void PlaySnakeRoundAndLeave()
    {
        Run("wait 3", "click startGame", "wait 5", "click begin", "wait 60", "click ok", "wait 20");
        Run("click pause", "click exitGame", "click ok2", "wait 10");
        Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
    }

    [Fact]
    public void AFailedHostShowsOneErrorDialogThenThePortLockedOneThoughTheMenuWasLoadedBefore()
    {
        int port = FreePortAbove(25100);
        Listen(port);
        EngineHost.LoadScene("Main Menu"); // once more, as back from a round
        var held = new TcpListener(IPAddress.Any, port);
        held.Start();
        try
        {
            Run("wait 3", "click startGame", "wait 3");
            Assert.Equal("Some sort of Multiplayer error!", DialogOverlayScreen.me.titleText.text);
            Run("click ok", "wait 3");
            Assert.Equal("Port locked?!", DialogOverlayScreen.me.titleText.text);
        }
        finally { held.Stop(); }
    }

    [Fact]
    public void AfterASnakeRoundALaterHostOnAnotherGameIsListedAndJoined()
    {
        int port = FreePortAbove(25000);
        Listen(port);
        PlaySnakeRoundAndLeave();
        Assert.Empty(MultiplayerController.connectedPlayers);
        var output = new ConcurrentQueue<string>();
        Process peer = StartPeer(port, output);
        try
        {
            peer.StandardInput.WriteLine("show MM_CreatePlayScreen");
            peer.StandardInput.WriteLine("click createTrack");
            peer.StandardInput.WriteLine("click tunnel");
            string printed = "";
            Until(() =>
            {
                printed += Printed("click joinServer");
                return MultiplayerController.connectedPlayers.Count == 2;
            }, 60);
            Assert.Same(MM_Lobby.me, GUIController.me.currentScreen);
            Assert.DoesNotContain("Exception", printed);
        }
        finally
        {
            Quit(peer);
            UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        }
    }

    [Fact]
    public void APlayerLeavingTheLobbyLeavesNoGapInItsRows()
    {
        Listen(FreePortAbove(25100));
        HostTunnel();
        Player[] players = { new Player { name = "A" }, new Player { name = "B" }, new Player { name = "C" } };
        Action<string, Player> raise = (e, p) => ((Delegate)typeof(MultiplayerController).GetField(e, System.Reflection.BindingFlags.Static
            | System.Reflection.BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(null, new PlayerEventArgs(p)); // as the peers' RPCs do
        foreach (Player p in players) raise("MP_OnPlayerConnected", p);
        Func<string, Vector3> row = name => GameObject.Find("PlayerRow {" + name + "}").GetComponentInChildren<TextMesh>().transform.position;
        Vector3 a = row("A"), b = row("B");
        raise("MP_OnPlayerDisconnected", players[0]);
        Near(a, row("B"));
        Near(b, row("C"));
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
    }

    [Fact]
    public void TheWaitingScreenAsksForARoleAloneAndAgainAfterAResetWithoutRoles()
    {
        Network.Disconnect();
        UDPConnection.port = FreePortAbove(25100).ToString(); // the level hosts its game: off the port other games share
        GameController.hasSetup = false; // the level as "-- TedBrush" opens it, whatever an earlier test set up
        GameController.gameMode = GAME_MODE.UNSET;
        EngineHost.LoadScene(LevelNames.gameLevel);
        Run("wait 3");
        Assert.Same(RoleSelectScreen.me, GUIController.me.currentScreen);
        Assert.False(WaitingScreen.me.gameObject.activeSelf);
        Run("click architect", "click begin", "wait 2");
        Assert.Same(HUDScreen.me, GUIController.me.currentScreen);
        GameController.RPC_Reset(); // the HUD's "again"
        Run("wait 3");
        Assert.Same(RoleSelectScreen.me, GUIController.me.currentScreen);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ArchitectParts>());
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        Mode.RemoveAllModes();
    }

    [Fact]
    public void ASecondGameJoinsTheLobbyLoadsTheLevelAndHearsTheRoundsStartPauseAndWin()
    {
        int port = FreePortAbove(25000);
        Listen(port);
        HostTunnel();
        var output = new ConcurrentQueue<string>();
        Process peer = StartPeer(port, output);
        Func<string, Func<bool>> peerSays = text => () => output.Any(line => line.Contains(text));
        try
        {
            // Join shows once the host is heard
            Until(() =>
            {
                peer.StandardInput.WriteLine("click joinServer");
                return MultiplayerController.connectedPlayers.Count == 2;
            }, 60);
            Player joiner = MultiplayerController.connectedPlayers.Values.Single(p => !p.isHost);
            Until(() => GameObject.Find("PlayerRow {" + joiner.name + "}") != null, 5);
            peer.StandardInput.WriteLine("key JoystickButton0"); // the joiner's gamepad A starts nothing: the go button is the host's
            peer.StandardInput.WriteLine("screen");
            Until(peerSays("row: " + MultiplayerController.MyPlayer.name + " (Host)"), 10);
            Run("wait 25");
            Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);

            Run("click lobbyGo");
            Until(() => joiner.dummy != null, 30); // the joiner's runner, made here by its Network.Instantiate
            Assert.Equal(LevelNames.gameLevel, Application.loadedLevelName);
            Assert.Equal(joiner.networkPlayer, joiner.dummy.networkView.owner);
            Assert.NotEqual(GameController.MyPlayer.dummy.networkView.viewID, joiner.dummy.networkView.viewID);
            Assert.Same(joiner.runnerDummy.gameObject, joiner.dummy);

            Run("click begin");
            Until(() =>
            {
                peer.StandardInput.WriteLine("screen");
                return peerSays("current screen: HUDScreen")();
            }, 10);
            Action<string> peerShows = text => // a line of the screens it shows
                Until(() => { peer.StandardInput.WriteLine("screen"); Thread.Sleep(200); return output.Contains(text); }, 30);
            output.Clear();
            Run("click pause", "click multiPause");
            peerShows("scene: TedBrush (paused)");
            output.Clear();
            Run("click multiPause", "click resume");
            peerShows("scene: TedBrush");
            Until(() => GUIController.me.currentScreen == WinScreen.me, 60); // the architect reaches its getaway
            peerShows("current screen: WinScreen");
            Run("mouse 640 360", "wait 2", "mouse 1100 360", "wait 30"); // the host's architect, flying on, steers by the mouse
            Assert.NotEqual(0f, GameController.MyPlayer.archiBall.transform.parent.eulerAngles.z, 1);
            Until(() => // the joiner's copy of it turns as well
            {
                peer.StandardInput.WriteLine("where architectParent");
                Thread.Sleep(200);
                return output.Any(line => line.StartsWith("architectParent at") && !line.Contains("turned (0.000, 0.000, 0.000)"));
            }, 30);
            Assert.NotNull(joiner.controls); // its copy of the joiner's controls steers the joiner's runner here
            Assert.Equal(ControlScheme.NETWORK, ((PlayerController)joiner.controls).scheme);
            Assert.Same(joiner.controls, joiner.runnerBall.control);
            peer.StandardInput.WriteLine("click exit"); // the joiner leaves, then the host
            peerShows("scene: Main Menu");
            Assert.DoesNotContain("Exception", Printed("click exit", "wait 2"));
            Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
            Assert.DoesNotContain(output, line => line.Contains("Exception"));
        }
        finally
        {
            Quit(peer);
            UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
            Mode.RemoveAllModes();
        }
    }
}
