/*
 * Holds the multiplayer session state and is kept across level loads. The server tracks a fixed
 * roster of players, two team tables and a respawn queue, while clients receive the level, name
 * requests and scoreboard text through RPCs. A join runs OnPlayerConnected, which adds a roster
 * entry and sends the SetLevel and AskName RPCs; the client's SendName reply then fills in the
 * name. Respawns go through QueueSpawn, whose entries Update hands to Spawnplayer once due. Slots
 * in every table count as free while their gamePlayer is null.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class spawnscript : MonoBehaviour
{
    /// <summary>
    /// Fixed pool of respawn requests; an entry is free while its gamePlayer is null.
    /// </summary>
    public SpawnQueue[] queue;

    public float spawnDelay;

    public Menu menu;

    /// <summary>
    /// Refilled on each spawn from objects tagged Respawn.
    /// </summary>
    public GameObject[] spawnPoints;

    /// <summary>
    /// Level index received on a client through SetLevel.
    /// </summary>
    public int level;

    /// <summary>
    /// Level index recorded on the server after loading and sent to each joining client.
    /// </summary>
    public int serverLevel;

    /// <summary>
    /// Scoreboard text, rebuilt on the server and copied to clients.
    /// </summary>
    public string scoreboard;

    /// <summary>
    /// 16-slot roster; the host and each connected client take one slot.
    /// </summary>
    public Player[] players;

    public Player[] team1;

    public Player[] team2;

    public int objective;

    public string winner;

    public float spawnTime;

    public Transform playerPrefab;

    /// <summary>
    /// Last network group handed out; crateSpawner draws from it too, through GetNextNetworkGroup.
    /// </summary>
    public int nextNetworkGroup;

    public spawnscript()
    {
        this.queue = new SpawnQueue[16];
        this.spawnDelay = 1f;
        this.players = new Player[16];
        this.team1 = new Player[8];
        this.team2 = new Player[8];
        this.nextNetworkGroup = 0;
    }

    public virtual void Awake()
    {
        // Keeping this object alive across level loads preserves the roster and queue.
        UnityEngine.Object.DontDestroyOnLoad(this);
        this.menu = ((Menu)(GameObject.Find("code").GetComponent(typeof(Menu))));
    }

    public virtual void Update()
    {
        {
            SpawnQueue[] tmp = this.queue;
            // Due entries are consumed here. Only the server actually spawns, but every peer frees
            // the entry by replacing it with a fresh, empty SpawnQueue.
            for (int index = 0; index < tmp.Length; index++)
            {
                SpawnQueue q = tmp[index];
                if (!RuntimeServices.EqualityOperator((object)(q.gamePlayer), (object)(null)) && (Time.time > q.spawnTime))
                {
                    if (Network.isServer)
                    {
                        this.Spawnplayer(((NetworkPlayer)(q.gamePlayer)), q.reason);
                    }
                    tmp[index] = (new SpawnQueue());
                }
            }
        }
    }

    public virtual void OnLevelWasLoaded(int lev)
    {
        // On the server the host registers itself like a joining player, with its name taken
        // straight from the menu instead of through AskName.
        if (Network.isServer)
        {
            this.serverLevel = Application.loadedLevel;
            Player player;
            player = (new Player());
            player.gamePlayer = Network.player;
            player.tank = (null);
            player.frags = 0;
            player.team = 0;
            player.playerName = this.menu.playerName;
            {
                // The host takes the first free roster slot; with all 16 taken it gets no entry.
                int index = 0;
                Player[] tmp = this.players;
                for (int length = tmp.Length; index < length; ++index)
                {
                    if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, null))
                    {
                        tmp[index] = player;
                        break;
                    }
                }
            }
            this.objective = this.menu.objective;
            // Mode 0 adds the Deathmatch component and auto-assigns the host to a team.
            if (this.menu.selectedMode == 0)
            {
                gameObject.AddComponent("Deathmatch");
                this.SetTeam(0, Network.player);
            }
            this.UpdateScoreboard();
        }
        else
        {
            Transform cam;
            cam = GameObject.Find("menuCamera").transform;
            UnityEngine.Object.Destroy(cam);
        }
    }

    public virtual void OnPlayerConnected(NetworkPlayer newPlayer)
    {
        // The host's buffered RPCs in group 0 are cleared before anything is sent to the newcomer.
        Network.RemoveRPCs(Network.player, 0);
        // The newcomer loads the server's level through SetLevel.
        this.networkView.RPC("SetLevel", newPlayer, (new object[]
        {
            this.serverLevel
        }));
        Player player;
        player = (new Player());
        player.gamePlayer = newPlayer;
        player.tank = (null);
        player.frags = 0;
        player.team = 0;
        {
            int index = 0;
            Player[] tmp = this.players;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, null))
                {
                    tmp[index] = player;
                    break;
                }
            }
        }
        // The roster entry already exists when the name request goes out, so SendName can find it
        // when the reply arrives.
        this.networkView.RPC("AskName", newPlayer, new object[] {  });
        this.UpdateScoreboard();
    }

    public virtual void OnPlayerDisconnected(NetworkPlayer disconnectedPlayer)
    {
        // Buffered RPCs from the leaving player are dropped so they are not replayed to later
        // joiners.
        Network.RemoveRPCs(disconnectedPlayer);
        {
            int index = 0;
            Player[] tmp = this.players;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, disconnectedPlayer))
                {
                    // A leaver's live tank is released from its NetworkOwner and blown up, with
                    // the leaver set as its own previousHitter.
                    if (!RuntimeServices.EqualityOperator(tmp[index].tank, (object)null))
                    {
                        DamageHandler damageHandler;
                        damageHandler = ((DamageHandler)(RuntimeServices.Coerce(UnityRuntimeServices.Invoke(RuntimeServices.GetProperty(tmp[index].tank, "root"), "GetComponent", new object[] { "DamageHandler" }, typeof(MonoBehaviour)), typeof(DamageHandler))));
                        UnityRuntimeServices.Invoke(RuntimeServices.Invoke(RuntimeServices.GetProperty(tmp[index].tank, "root"), "GetComponent", new object[] { "NetworkOwner" }), "RemoveOwner", new object[] {  }, typeof(MonoBehaviour));
                        damageHandler.previousHitter = disconnectedPlayer;
                        damageHandler.Explode(false);
                    }
                    // Resetting the slot to an empty Player frees it for the next join.
                    tmp[index] = new Player();
                }
            }
        }
        // The player's team slot frees too.
        foreach (Player[] team in new Player[][] { this.team1, this.team2 })
        {
            for (int slot = 0; slot < team.Length; ++slot)
            {
                if (RuntimeServices.EqualityOperator(team[slot].gamePlayer, disconnectedPlayer))
                {
                    team[slot] = new Player();
                }
            }
        }
        this.UpdateScoreboard();
    }

    public virtual void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // On a client that lost the server, the session object is destroyed, the cursor unlocked
        // and level 0 loaded.
        UnityEngine.Object.Destroy(this.gameObject);
        Screen.lockCursor = false;
        Application.LoadLevel(0);
    }

    /// <summary>
    /// Takes the first free queue slot and makes it due spawnDelay seconds from now. With all 16
    /// slots busy the request is dropped, and repeated requests take separate slots.
    /// </summary>
    [RPC]
    public virtual void QueueSpawn(NetworkPlayer gamePlayer, string reason)
    {
        {
            int index = 0;
            SpawnQueue[] tmp = this.queue;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)null))
                {
                    tmp[index].gamePlayer = gamePlayer;
                    tmp[index].reason = reason;
                    tmp[index].spawnTime = (Time.time + this.spawnDelay);
                    // The respawn countdown goes to the requesting player: directly through the
                    // menu if that player is this machine, otherwise by RPC.
                    if ((gamePlayer == Network.player))
                    {
                        menu.SetRespawning(this.spawnDelay);
                    }
                    else
                    {
                        this.networkView.RPC("SetRespawning", gamePlayer, new object[] { this.spawnDelay });
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Any reason other than "killed" counts as a forced respawn: a tank the player still has is
    /// released, exploded with the player as its own previousHitter, one frag is deducted and the
    /// tank reference cleared. After a kill this step is skipped.
    /// </summary>
    [RPC]
    public virtual void Spawnplayer(NetworkPlayer newPlayer, string reason)
    {
        {
            int index = 0;
            Player[] tmp = this.players;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)newPlayer))
                {
                    if (((!(reason == "killed")) && (!RuntimeServices.EqualityOperator(tmp[index].tank, (object)null))))
                    {
                        DamageHandler damageHandler;
                        damageHandler = ((DamageHandler)(RuntimeServices.Coerce(UnityRuntimeServices.Invoke(RuntimeServices.GetProperty(tmp[index].tank, "root"), "GetComponent", new object[] { "DamageHandler" }, typeof(MonoBehaviour)), typeof(DamageHandler))));
                        UnityRuntimeServices.Invoke(RuntimeServices.Invoke(RuntimeServices.GetProperty(tmp[index].tank, "root"), "GetComponent", new object[] { "NetworkOwner" }), "RemoveOwner", new object[] {  }, typeof(MonoBehaviour));
                        damageHandler.previousHitter = newPlayer;
                        damageHandler.Explode(false);
                        tmp[index].frags = (tmp[index].frags - 1);
                        tmp[index].tank = null;
                    }
                    break;
                }
            }
        }
        this.spawnPoints = GameObject.FindGameObjectsWithTag("Respawn");
        // Random.value can be exactly 1, so the index can equal Length; with 4 points, 1.0 times 4
        // gives 4, which is pulled back to 3.
        int spawnId = ((int)(UnityEngine.Random.value * this.spawnPoints.Length));
        if ((spawnId == this.spawnPoints.Length))
        {
            spawnId = (spawnId - 1);
        }
        Transform place = this.spawnPoints[spawnId].transform;
        // The search moves a copy of the spawn point's position; the spawn point itself stays put.
        Vector3 spawnPos = place.position;
        bool wallTest = false;
        // Loops until a downward ray from spawnPos hits a collider named Terrain.
        while (!(wallTest))
        {
            RaycastHit hit = default(RaycastHit);

            Physics.Raycast(spawnPos, -Vector3.up, out hit);
            if (!RuntimeServices.ToBool(hit.collider) || !RuntimeServices.EqualityOperator(RuntimeServices.GetProperty(hit.collider, "name"), "Terrain"))
            {
                // Otherwise x and z each grow by 0 to 99 units, since integer Range excludes its
                // maximum, so the search only drifts toward positive x and z.
                spawnPos = (spawnPos + 
                    new Vector3(
                        (50 + UnityEngine.Random.Range((-50), 50)),
                        0,
                        (50 + UnityEngine.Random.Range((-50), 50))
                    )
                );
                // An upward ray checks whether the shifted point now lies under the terrain.
                Physics.Raycast(spawnPos, Vector3.up, out hit);
                if (RuntimeServices.ToBool(hit.collider))
                {
                    if ((RuntimeServices.EqualityOperator(RuntimeServices.GetProperty(hit.collider, "name"), "Terrain")))
                    {
                        // The upward hit distance is the terrain's height above the point, so
                        // adding it plus 10 puts the point 10 units over the terrain; terrain 3
                        // units above raises y by 13.
                        float newHeight = spawnPos.y + (hit.distance + 10);
                        Vector3 newPosition = spawnPos;
                        newPosition.y = newHeight;
                        spawnPos = newPosition;
                    }
                }
            }
            else
            {
                wallTest = true;
            }
        }
        int networkPlayerNumber = UnityBuiltins.parseInt(RuntimeServices.op_Addition(newPlayer, string.Empty));
        // The tank gets a fresh network group, and its DamageHandler is told which group that is.
        int nextNetworkGroup = this.GetNextNetworkGroup();
        Transform playerTank = (Transform)(Network.Instantiate(this.playerPrefab, spawnPos, place.rotation, nextNetworkGroup));
        RuntimeServices.SetProperty(playerTank.GetComponent("DamageHandler"), "networkGroup", nextNetworkGroup);
        {
            int index = 0;
            Player[] tmp = this.players;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)newPlayer))
                {
                    tmp[index].tank = playerTank;
                    break;
                }
            }
        }
        NetworkView tankNetworkView = playerTank.networkView;
        // AllBuffered makes later joiners also receive the tank's player assignment.
        tankNetworkView.RPC("SetPlayer", RPCMode.AllBuffered, new object[]
        {
            newPlayer
        });
    }

    /// <summary>
    /// Pre-increment: the first call returns 1, then 2, 3 and so on; crates and tanks share this
    /// one counter.
    /// </summary>
    public virtual int GetNextNetworkGroup()
    {
        this.nextNetworkGroup = (this.nextNetworkGroup + 1);
        return this.nextNetworkGroup;
    }

    /// <summary>
    /// Team 0 means auto-assign: the player joins the smaller team, and ties go to team one, so
    /// sizes 3 and 2 put them in team two. A request for team 1 or 2 is refused with false when
    /// that team is already larger. Any other number changes nothing and still returns true.
    /// </summary>
    [RPC]
    public virtual bool SetTeam(int team, NetworkPlayer gamePlayer)
    {
        int[] teamSizes = this.GetTeamSizes();
        int team1Size = teamSizes[0];
        int team2Size = teamSizes[1];
        switch (team)
        {
            case 0:
                if (team1Size > team2Size)
                {
                    this.SetTeamTwo(gamePlayer);
                }
                else
                {
                    if (team2Size > team1Size)
                    {
                        this.SetTeamOne(gamePlayer);
                    }
                    else
                    {
                        this.SetTeamOne(gamePlayer);
                    }
                }
                break;
            case 1:
                if (team1Size > team2Size)
                {
                    return false;
                }
                this.SetTeamOne(gamePlayer);
                break;
            case 2:
                if (team2Size > team1Size)
                {
                    return false;
                }
                this.SetTeamTwo(gamePlayer);
                break;
        }
        return true;
    }

    /// <summary>
    /// Writes the player into the first empty team-one slot and sets team = 1 on every matching
    /// roster entry; if all 8 slots are taken nothing changes.
    /// </summary>
    public virtual void SetTeamOne(NetworkPlayer gamePlayer)
    {
        {
            int index = 0;
            Player[] tmp = this.team1;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)null))
                {
                    tmp[index].gamePlayer = gamePlayer;
                    {
                        int index2 = 0;
                        Player[] allPlayers = this.players;
                        for (int playerCount = allPlayers.Length; index2 < playerCount; ++index2)
                        {
                            if (RuntimeServices.EqualityOperator(allPlayers[index2].gamePlayer, gamePlayer))
                            {
                                allPlayers[index2].team = 1;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same as SetTeamOne for team two, marking matching roster entries with team = 2.
    /// </summary>
    public virtual void SetTeamTwo(NetworkPlayer gamePlayer)
    {
        {
            int index = 0;
            Player[] tmp = this.team2;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)null))
                {
                    tmp[index].gamePlayer = gamePlayer;
                    {
                        int index2 = 0;
                        Player[] allPlayers = this.players;
                        for (int playerCount = allPlayers.Length; index2 < playerCount; ++index2)
                        {
                            if (RuntimeServices.EqualityOperator(allPlayers[index2].gamePlayer, gamePlayer))
                            {
                                allPlayers[index2].team = 2;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Counts occupied slots in each team table; the result is {team one size, team two size}.
    /// </summary>
    public virtual int[] GetTeamSizes()
    {
        int[] array = new int[2];
        int team1Size = 0;
        int team2Size = 0;
        {
            int index = 0;
            Player[] tmp = this.team1;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (!RuntimeServices.EqualityOperator(tmp[index].gamePlayer, null))
                {
                    team1Size = (team1Size + 1);
                }
            }
        }
        {
            int index = 0;
            Player[] tmp = this.team2;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (!RuntimeServices.EqualityOperator(tmp[index].gamePlayer, null))
                {
                    team2Size = (team2Size + 1);
                }
            }
        }
        array[0] = team1Size;
        array[1] = team2Size;
        return array;
    }

    /// <summary>
    /// Only the server builds the text: a "Kills:" line, then one "name: frags" line per occupied
    /// roster slot, so a player named p with 3 frags adds "p: 3". The host keeps it locally and the
    /// others get it through a non-buffered RPC, so every roster change has to call this again.
    /// </summary>
    public virtual void UpdateScoreboard()
    {
        if (Network.isServer)
        {
            string serverScoreboard = "Kills:\n";
            {
                int index = 0;
                Player[] tmp = this.players;
                for (int length = tmp.Length; index < length; ++index)
                {
                    if (!RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)null))
                    {
                        serverScoreboard = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(serverScoreboard, tmp[index].playerName), ": "), tmp[index].frags), "\n");
                    }
                }
            }
            this.scoreboard = serverScoreboard;
            this.networkView.RPC("SendScoreboard", RPCMode.Others, new object[]
            {
                serverScoreboard
            });
        }
    }

    /// <summary>
    /// Client side of the RPC sent by UpdateScoreboard.
    /// </summary>
    [RPC]
    public virtual void SendScoreboard(string serverScoreboard)
    {
        this.scoreboard = serverScoreboard;
    }

    /// <summary>
    /// Runs on a joining client: loads the server's level on top of the current scene and
    /// deactivates the menu camera.
    /// </summary>
    [RPC]
    public virtual void SetLevel(int serverLevel)
    {
        this.level = serverLevel;
        Application.LoadLevelAdditive(this.level);
        Transform menuCamera = GameObject.Find("menuCamera").transform;
        menuCamera.gameObject.active = false;
    }

    /// <summary>
    /// Client reply to the server's name request, which also sends its own NetworkPlayer so the
    /// server can find the roster entry.
    /// </summary>
    [RPC]
    public virtual void AskName()
    {
        string name = this.menu.playerName;
        this.networkView.RPC("SendName", RPCMode.Server, new object[]
        {
            name,
            Network.player
        });
    }

    /// <summary>
    /// Server side: stores the name on the matching roster entry and refreshes the scoreboard; a
    /// player with no entry is ignored.
    /// </summary>
    [RPC]
    public virtual void SendName(string playerName, NetworkPlayer newPlayer)
    {
        {
            int index = 0;
            Player[] tmp = this.players;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (RuntimeServices.EqualityOperator(tmp[index].gamePlayer, (object)newPlayer))
                {
                    tmp[index].playerName = playerName;
                    this.UpdateScoreboard();
                    break;
                }
            }
        }
    }
}
