/*
 * Runs the network lobby and the in-game overlay. While disconnected, OnGUI edits name, address,
 * port and server settings, lists master server hosts and connects or starts a server. While
 * connected, it offers respawn, disconnect and close, and shows the round result, respawn
 * countdown and chat. Chat from a client goes to the server through RelayChatMessage, and the
 * server shows it and forwards it to the others with SendChatMessage. EndRound and SetRespawning
 * set flags with end times that Update and OnGUI check each frame.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class Menu : MonoBehaviour
{
	/// <summary>
	/// Kept between frames so the host list keeps its scroll offset.
	/// </summary>
	public Vector2 serversScrollPosition;
	public string connectToIP = "127.0.0.1";
	public int connectPort = 25001;
	public string playerName = string.Empty;
	public int selectedLevel = 1;
	public string[] levelNames = new string[1] { "Hills" };
	public string[] tankNames = new string[3] { "tank1", "tank2", "tank3" };
	public string serverName = "Tank Shock Server";
	public Transform[] tanks;
	public int selectedTank = 0;
	public string[] gameModes = new string[4] { "Deathmatch", "Team Deathmatch", "CTF", "Conquest" };
	public int selectedMode = 0;
	/// <summary>
	/// Raw text of the objective field; objective holds its parsed value.
	/// </summary>
	public string objectiveStr = "10";
	public int objective = 10;
	private spawnscript spawn;
	public bool showMenu = true;
	public bool roundEnded = false;
	/// <summary>
	/// Time at which roundEnded is cleared, ten seconds after EndRound.
	/// </summary>
	private float nextRound = 0f;
	public bool respawning = false;
	public float respawnAt = 0f;
	private bool showChatField = false;
	private string message = " ";
	/// <summary>
	/// Chat history, newest at index 0; OnGUI draws index 2 first so the newest line sits at the
	/// bottom.
	/// </summary>
	private string[] messages = new string[3] { " ", " ", " " };
	private bool showChat;
	private float hideChatAt;
	public float chatHideDelay = 10f;
	public Array servers = new Array();
	public string networkMessage = string.Empty;
	public string indicator = "...";

	public void Awake()
	{
		// Saved values from an earlier connect are restored, with these defaults when none were
		// saved.
		playerName = PlayerPrefs.GetString("playerName", "Player");
		connectToIP = PlayerPrefs.GetString("connectToIP", "127.0.0.1");
		connectPort = PlayerPrefs.GetInt("port", 25001);
		spawn = (spawnscript)GameObject.Find("code").GetComponent(typeof(spawnscript));
		Transform menuCamera = GameObject.Find("menuCamera").transform;
		// Keeps the menu alive when the game level is loaded over the menu scene.
		DontDestroyOnLoad(this);
		// Asks for the same master server game type as the refresh button and RegisterHost.
		MasterServer.RequestHostList("TankShockDev");
	}

	public void Update()
	{
		bool value = true;
		Menu menu = this;
		// The Menu button toggles the overlay and locks the cursor whenever the overlay is hidden.
		if (Input.GetButtonDown("Menu"))
		{
			if (!showMenu)
			{
				Screen.lockCursor = false;
				showMenu = true;
			}
			else if (showMenu == value)
			{
				Screen.lockCursor = true;
				showMenu = false;
			}
		}
		// The first Chat press opens the text field, and the next press sends its text prefixed
		// with the player name.
		if (Input.GetButtonDown("Chat") && !showChatField)
		{
			showChatField = true;
		}
		else if (Input.GetButtonDown("Chat"))
		{
			showChatField = false;
			message = playerName + ":" + message;
			// The server shows the line itself and sends it to the clients, while a client hands
			// it to the server to relay.
			if (Network.isServer)
			{
				menu.SendChatMessage(message);
				networkView.RPC("SendChatMessage", RPCMode.Others, new object[] { message });
				message = string.Empty;
			}
			else if (Network.isClient)
			{
				networkView.RPC("RelayChatMessage", RPCMode.Server, new object[] { message });
				message = string.Empty;
			}
		}
		// Chat lines vanish once chatHideDelay seconds pass with no new message.
		if ((showChat == value) && (Time.time > hideChatAt))
		{
			showChat = false;
		}
		if (!showMenu)
		{
			Screen.lockCursor = true;
		}
		// Clears the round-end state once the ten-second pause is over.
		if ((roundEnded == value) && (Time.time > nextRound))
		{
			print("next round");
			roundEnded = false;
		}
	}

	[RPC]
	public void RelayChatMessage(string relayedMessage)
	{
		Menu menu = this;
		menu.SendChatMessage(relayedMessage);
		networkView.RPC("SendChatMessage", RPCMode.Others, new object[] { relayedMessage });
	}

	[RPC]
	public void SendChatMessage(string receivedMessage)
	{
		// Shifts the history down one slot and drops the oldest, so ["c","b","a"] plus "d" becomes
		// ["d","c","b"].
		string a = messages[0];
		string b = messages[1];
		messages[0] = receivedMessage;
		messages[1] = a;
		messages[2] = b;
		showChat = true;
		hideChatAt = Time.time + chatHideDelay;
	}

	public void OnGUI()
	{
		bool value = true;
		// Lobby layout, drawn only while there is no connection.
		if (Network.peerType == NetworkPeerType.Disconnected)
		{
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical(GUILayout.Width(400f));
			GUILayout.Label("Name:");
			playerName = GUILayout.TextField(playerName, 25, GUILayout.Width(150f));
			GUILayout.Label("IP:");
			connectToIP = GUILayout.TextField(connectToIP, GUILayout.Width(150f));
			GUILayout.Label("Port:");
			// The port is parsed from the text field every frame the menu is drawn.
			// Text that is no number keeps the last port.
			try
			{
				connectPort = UnityBuiltins.parseInt(GUILayout.TextField(connectPort.ToString(), GUILayout.Width(150f)));
			}
			catch (Exception)
			{
			}
			// Saves the entered values before connecting, with NAT punch-through off for a direct
			// address.
			if (GUILayout.Button("Direct Connect", GUILayout.Width(150f), GUILayout.Height(25f)))
			{
				networkMessage = "Connecting to " + connectToIP + ":" + connectPort;
				PlayerPrefs.SetString("playerName", playerName);
				PlayerPrefs.SetString("connectToIP", connectToIP);
				PlayerPrefs.SetInt("port", connectPort);
				Network.useNat = false;
				Network.Connect(connectToIP, connectPort);
			}
			// Returns whatever hosts have arrived from the last RequestHostList call.
			HostData[] hostList = MasterServer.PollHostList();
			serversScrollPosition = GUILayout.BeginScrollView(serversScrollPosition, GUILayout.Width(380f), GUILayout.Height(200f));
			if (hostList.Length > 0)
			{
				HostData[] array = hostList;
				for (int i = 0; i < array.Length; i++)
				{
					HostData hostData = array[i];
					GUILayout.BeginHorizontal();
					GUILayout.Label(hostData.gameName + " / " + hostData.connectedPlayers + " players");
					if (GUILayout.Button("Connect"))
					{
						PlayerPrefs.SetString("playerName", playerName);
						PlayerPrefs.SetString("connectToIP", connectToIP);
						PlayerPrefs.SetInt("port", connectPort);
						// NAT punch-through follows the setting each host registered with.
						if (hostData.useNat == value)
						{
							Network.useNat = true;
						}
						else
						{
							Network.useNat = false;
						}
						networkMessage = "Connecting to " + hostData.gameName;
						// Connects to the first address the host registered.
						Network.Connect(hostData.ip[0], hostData.port);
					}
					GUILayout.EndHorizontal();
				}
			}
			else
			{
				GUILayout.Label("No servers found. Try again");
			}
			GUILayout.EndScrollView();
			if (GUILayout.Button("Find servers", GUILayout.Width(150f), GUILayout.Height(25f)))
			{
				networkMessage = string.Empty;
				MasterServer.ClearHostList();
				MasterServer.RequestHostList("TankShockDev");
			}
			GUILayout.Label(networkMessage);
			GUILayout.Label("Notice: Server browser currently only works over the internet and with public ip addresses, use direct connect for lan games.\n\nFeel free to join #tankshock @ IRCNet if you're looking for someone to play with or have comments about the game.");
			GUILayout.EndVertical();
			GUILayout.BeginVertical();
			GUILayout.Label("Server name");
			serverName = GUILayout.TextField(serverName, 25, GUILayout.Width(200f));
			GUILayout.Label(string.Empty);
			GUILayout.BeginVertical();
			// Only the label changes with the mode; the field below is parsed the same way for
			// every mode.
			if (selectedMode == 0)
			{
				GUILayout.Label("Kills to win");
			}
			if (selectedMode == 1)
			{
				GUILayout.Label("Kills to win");
			}
			if (selectedMode == 2)
			{
				GUILayout.Label("Score to win");
			}
			if (selectedMode == 3)
			{
				GUILayout.Label("Tickets");
			}
			objectiveStr = GUILayout.TextField(objectiveStr, 25, GUILayout.Width(50f));
			// An entry of "0" is reset to "10", and text that cannot be parsed clears the field
			// and falls back to 10.
			if (objectiveStr == "0")
			{
				objectiveStr = "10";
			}
			try
			{
				objective = UnityBuiltins.parseInt(objectiveStr);
			}
			catch (Exception)
			{
				objectiveStr = string.Empty;
				objective = 10;
			}
			GUILayout.EndVertical();
			// Allows 16 connections on the chosen port and turns NAT on only when the machine
			// lacks a public address. It then registers under serverName.
			if (GUILayout.Button("Start Server", GUILayout.Width(200f), GUILayout.Height(25f)))
			{
				PlayerPrefs.SetString("playerName", playerName);
				Network.useNat = false;
				// Level 0 is the menu scene, so selectedLevel starts at 1, the first game level.
				Application.LoadLevel(selectedLevel);
				Network.useNat = !Network.HavePublicAddress();
				Network.InitializeServer(16, connectPort);
				MasterServer.RegisterHost("TankShockDev", serverName, string.Empty);
			}
			GUILayout.Label("Tip:\nPenetrating armor depends on the momentum of the bullet, the angle of impact and the thickness of the armor at the point of impact. In general the tanks have stronger armor in the front and weaker in the rear. A tank can only be destroyed by a penetrating hit to a critical component, such as the engine in the rear or the cockpit in the front. Hitting the fuel tank or ammo magazine may even cause it to explode. Otherwise hits may just cause damage or glance off completely.\n\nYou can get more ammo, fuel and repair kits by collecting boxes and barrels found around the map.\n\nDefault controls:\nWASD - Movement\nMouse - Aim\nLeft mouse button - Fire\nZ - Zoom\nR - Repair\nEnter - Chat\nTab - Show scores\nEsc - Show Menu\n\nFeedback is appreciated\nfeedback@mail.example\nVersion: Beta2", GUILayout.Width(350f));
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(GUILayout.Width(150f), GUILayout.Height(25f));
			// The exit button is offered only in standalone Windows and Mac players.
			if ((Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.OSXPlayer))
			{
				if (GUILayout.Button("Exit game", GUILayout.Height(25f)))
				{
					Application.Quit();
				}
			}
			GUILayout.EndHorizontal();
		}
		else
		{
			if (Network.peerType == NetworkPeerType.Connecting)
			{
				GUILayout.Label("Connection status: Connecting");
			}
			else if ((Network.peerType == NetworkPeerType.Client) && (showMenu == value))
			{
				// The button is drawn every frame, and clicks are ignored while respawning or
				// after the round ended. Here the client asks the server by RPC to queue a respawn
				// for this player.
				if (GUILayout.Button("Respawn") && (!respawning) && (!roundEnded))
				{
					networkView.RPC("QueueSpawn", RPCMode.Server, new object[] { Network.player, "respawn" });
				}
				if (GUILayout.Button("Disconnect") && (!respawning) && (!roundEnded))
				{
					// Waits up to 200 ms to notify peers, destroys this persistent menu and
					// returns to the menu scene.
					Network.Disconnect(200);
					Destroy(gameObject);
					Application.LoadLevel(0);
				}
				if (GUILayout.Button("Close"))
				{
					Screen.lockCursor = true;
					showMenu = false;
				}
			}
			else if ((Network.peerType == NetworkPeerType.Server) && (showMenu == value))
			{
				GUILayout.Label("Connection status: Server!");
				GUILayout.Label("Connections: " + Network.connections.Length);
				if (GUILayout.Button("Respawn") && (!respawning) && (!roundEnded))
				{
					// On the server, the respawn is queued directly on the local spawn component.
					spawn.QueueSpawn(Network.player, "respawn");
				}
				if (GUILayout.Button("Disconnect"))
				{
					Network.Disconnect(200);
					Destroy(gameObject);
					Application.LoadLevel(0);
				}
				if (GUILayout.Button("Close"))
				{
					Screen.lockCursor = true;
					showMenu = false;
				}
				if (Network.connections.Length >= 1)
				{
					GUILayout.Label("Ping to first player: " + Network.GetAveragePing(Network.connections[0]));
				}
			}
			// While the round is over, the overlay is forced open with the cursor free and the
			// result shown each frame.
			if (roundEnded == value)
			{
				showMenu = true;
				Screen.lockCursor = false;
				this.Aftermath(spawn.winner, spawn.scoreboard);
			}
			if (respawning == value)
			{
				// Countdown rounded to whole seconds; once respawnAt passes, the overlay closes.
				GUILayout.Label("Respawning... " + Math.Round(respawnAt - Time.time, 0));
				if (Time.time > respawnAt)
				{
					respawning = false;
					showMenu = false;
				}
			}
			if (showChatField == value)
			{
				// The chat field is refocused every frame so typing goes straight into it.
				GUILayout.BeginArea(new Rect(10f, Screen.height - 150, Screen.width / 2, 50f));
				GUI.SetNextControlName("chat");
				message = GUILayout.TextField(message, GUILayout.MinWidth(Screen.width / 2));
				GUI.FocusControl("chat");
				GUILayout.EndArea();
			}
			if (showChat == value)
			{
				GUILayout.BeginArea(new Rect(10f, Screen.height - 100, Screen.width / 2, 100f));
				GUILayout.Label(messages[2]);
				GUILayout.Label(messages[1]);
				GUILayout.Label(messages[0]);
				GUILayout.EndArea();
			}
		}
	}

	public void OnFailedToConnect(NetworkConnectionError err)
	{
		networkMessage = "Failed to connect to server.";
	}

	public void OnFailedToConnectToMasterServer(NetworkConnectionError err)
	{
		networkMessage = "Failed to connect to master server.";
	}

	[RPC]
	public void EndRound(string winner)
	{
		spawn.winner = winner;
		print("end round");
		roundEnded = true;
		nextRound = Time.time + 10f;
	}

	[RPC]
	public void SetRespawning(float respawntime)
	{
		showMenu = true;
		respawning = true;
		respawnAt = Time.time + respawntime;
	}

	/// <summary>
	/// Drawn from OnGUI each frame while roundEnded; the remaining time is shown to two decimals.
	/// </summary>
	public void Aftermath(string winner, string scoreBoard)
	{
		GUILayout.Label(winner + " wins the round!");
		GUILayout.Label(scoreBoard);
		GUILayout.Label("Next round in " + Math.Round(nextRound - Time.time, 2));
	}

	public void Main()
	{
	}
}
