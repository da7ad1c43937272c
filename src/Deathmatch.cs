/*
 * Ends a deathmatch round when any player's frags equal the objective on the spawn component. It
 * records the winner, refreshes the scoreboard, empties occupied queue slots, zeroes frags and
 * explodes tanks. It then ends the round in the local Menu and on the other peers.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Deathmatch : MonoBehaviour
{
	public spawnscript spawn;
	public Menu menu;
	public string winner;

	public void Awake()
	{
		// Both components come from the object named "code", so it must carry spawnscript and Menu
		// before Update runs.
		spawn = (spawnscript)GameObject.Find("code").GetComponent(typeof(spawnscript));
		menu = (Menu)GameObject.Find("code").GetComponent(typeof(Menu));
	}

	public void Update()
	{
		Player[] players = spawn.players;
		for (int i = 0; i < players.Length; i++)
		{
			Player player = players[i];
			// This is an equality test, so a player whose frags pass the objective without
			// matching it exactly does not trigger the round end.
			if (player.frags == spawn.objective)
			{
				print(player.playerName + " wins");
				winner = player.playerName;
				spawn.UpdateScoreboard();
				for (int j = 0; j < spawn.queue.Length; j++)
				{
					if (spawn.queue[j].gamePlayer != null)
					{
						spawn.queue[j] = new SpawnQueue();
					}
				}
				for (int k = 0; k < spawn.players.Length; k++)
				{
					if (spawn.players[k].gamePlayer != null)
					{
						spawn.players[k].frags = 0;
						if (spawn.players[k].tank != null)
						{
							// Explode(false) is called by name through runtime dispatch on the
							// tank's DamageHandler component.
							UnityRuntimeServices.Invoke(RuntimeServices.Invoke(spawn.players[k].tank, "GetComponent", new object[] { "DamageHandler" }), "Explode", new object[] { false }, typeof(MonoBehaviour));
						}
					}
				}
				menu.EndRound(winner);
				networkView.RPC("EndRound", RPCMode.Others, new object[] { winner });
			}
		}
	}

	public void Main()
	{
	}
}
