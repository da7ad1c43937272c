/*
 * Drives the menus and network of several copies through Play. Copy 1 serves as Alice, and the
 * other copies connect by a typed address, by the server list, or through Join and Pair. The tests
 * read each copy's screen lines, where a button shows as [label] and a text field as {text}.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    [Fact]
    public void MenuRemembersNameIpAndPortOnceDirectConnectUsedThem()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        play.Run("2 type Name=Bob", "2 type IP=localhost", "2 type Port=25001", "2 click Direct Connect", "step 7");
        play.Run("2 click Disconnect", "step 2");
        // The first six lines of the menu after Disconnect still hold what was typed.
        Assert.Equal(new[] { "Name:", "{Bob}", "IP:", "{localhost}", "Port:", "{25001}" }, play.Screen("2").Take(6));
    }

    [Fact]
    public void DirectConnectJoinsTheServer()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        play.Run("2 click Direct Connect", "step 2");
        // Two steps after the click the copy is still connecting. Four more steps show the in-game
        // menu and one connection on the server.
        Assert.Contains("Connection status: Connecting", play.Screen("2"));
        play.Run("step 4");
        Assert.Equal(new[] { "[Respawn]", "[Disconnect]", "[Close]" }, play.Screen("2"));
        Assert.Contains("Connections: 1", play.Screen("1"));
    }

    [Fact]
    public void AWrongPortOrAddressFailsToConnect()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        // Copy 2 tries another port and copy 3 another address; both fail and the server counts no
        // connection.
        play.Run("2 type Port=25009", "2 click Direct Connect", "3 type IP=10.0.0.1", "3 click Direct Connect", "step 3");
        Assert.Contains("Failed to connect to server.", play.Screen("2"));
        Assert.Contains("Failed to connect to server.", play.Screen("3"));
        Assert.Contains("Connections: 0", play.Screen("1"));
    }

    [Fact]
    public void FindServersListsTheRunningServersAndConnectJoinsOne()
    {
        Play play = new Play();
        play.Run("1 type Server name=Hilltop");
        play.Serve("1", "Alice");
        play.Join("2", "Bob");
        play.Run("3 type Name=Carol", "3 click Find servers", "step 2");
        // The listed count of 2 covers Alice and Bob, the players already in the game.
        Assert.Contains("Hilltop / 2 players", play.Screen("3"));
        play.Run("3 click Connect", "step 7");
        Assert.Contains("Connections: 2", play.Screen("1"));
        // Carol enters the server's scoreboard at zero kills once connected.
        Assert.Contains("Carol: 0", play.Script<spawnscript>("1", "code").scoreboard);
    }

    [Fact]
    public void StartServerLoadsHillsServesRegistersAndScoresItsOwnPlayer()
    {
        Play play = new Play();
        play.Run("1 type Kills to win=3", "1 type Server name=Hilltop");
        play.Serve("1", "Alice");
        Assert.Equal("Connection status: Server!", play.Screen("1")[0]);
        Assert.Contains("Terrain", play.Run("1 look"));
        spawnscript spawn = play.Script<spawnscript>("1", "code");
        // The scoreboard holds the server's own player at zero, and the objective is the 3 typed
        // before serving.
        Assert.Equal("Kills:\nAlice: 0\n", spawn.scoreboard);
        Assert.Equal(3, spawn.objective);
        Assert.NotNull(play.Script<Deathmatch>("1", "code"));
        play.Host.Copy("2");
        // A menu that opens after the server registered lists it without Find servers.
        play.Run("step 1");
        Assert.Contains("Hilltop / 1 players", play.Screen("2"));
    }

    [Fact]
    public void AJoiningPlayerGetsTheLevelAndNamesItselfALeavingOneFreesItsSlot()
    {
        Play play = Play.Pair();
        Assert.Contains("Terrain", play.Run("2 look"));
        Assert.Equal("Kills:\nAlice: 0\nBob: 0\n", play.Script<spawnscript>("1", "code").scoreboard);
        Assert.Equal("Kills:\nAlice: 0\nBob: 0\n", play.Script<spawnscript>("2", "code").scoreboard);
        play.Run("2 click Disconnect", "step 2");
        Assert.Contains("Connections: 0", play.Screen("1"));
        // Bob's leaving drops him from the scoreboard; joining again under the same name adds one
        // entry, not a duplicate.
        Assert.Equal("Kills:\nAlice: 0\n", play.Script<spawnscript>("1", "code").scoreboard);
        play.Join("2", "Bob");
        Assert.Equal("Kills:\nAlice: 0\nBob: 0\n", play.Script<spawnscript>("1", "code").scoreboard);
    }

    [Fact]
    public void MenuButtonTogglesTheInGameMenuCloseHidesItDisconnectLeaves()
    {
        Play play = Play.Pair();
        Assert.Contains("Ping to first player: 0", play.Screen("1"));
        // Menu on copy 1 and Close on copy 2 both leave an empty screen. Copy 2 also locks the
        // cursor, which In reads as Screen.lockCursor inside copy 2.
        play.Run("1 press Menu", "2 click Close", "step 2");
        Assert.Empty(play.Screen("1"));
        Assert.Empty(play.Screen("2"));
        Assert.True(play.In("2", () => Screen.lockCursor));
        play.Run("2 press Menu", "step 1");
        Assert.Equal(new[] { "[Respawn]", "[Disconnect]", "[Close]" }, play.Screen("2"));
        play.Run("2 click Disconnect", "step 2");
        Assert.Contains("[Start Server]", play.Screen("2"));
    }

    [Fact]
    public void ChatGoesThroughTheServerToEveryoneAndShowsTheLastThreeFor10Seconds()
    {
        Play play = Play.Pair();
        play.Join("3", "Carol");
        play.Run("2 press Chat", "step 1", "2 type chat=hello", "step 1", "2 press Chat", "step 3");
        foreach (string copy in new[] { "1", "2", "3" })
            Assert.Equal("Bob:hello", play.Screen(copy).Last());
        play.Run("1 press Chat", "step 1", "1 type chat=hi", "step 1", "1 press Chat", "step 3");
        // Copy 3's lines after the first three show the three chat slots; the oldest is a blank "
        // " since only two messages were sent.
        Assert.Equal(new[] { " ", "Bob:hello", "Alice:hi" }, play.Screen("3").Skip(3));
        // After 500 steps the chat has faded and only the buttons remain.
        play.Run("step 500");
        Assert.Equal(new[] { "[Respawn]", "[Disconnect]", "[Close]" }, play.Screen("3"));
    }

    [Fact]
    public void AServerThatDisconnectsDropsItsClientsToTheMenu()
    {
        Play play = Play.Pair();
        play.Run("1 click Disconnect", "step 3");
        Assert.Contains("[Start Server]", play.Screen("1"));
        Assert.Contains("[Start Server]", play.Screen("2"));
        // Copy 3 finds no server, so the one that disconnected is no longer listed.
        Assert.Contains("No servers found. Try again", play.Run("3 click Find servers", "step 2"));
    }
}
