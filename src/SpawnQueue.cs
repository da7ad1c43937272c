/*
 * Pending respawn request: which player, when it is due, and why.
 */
using System;

[Serializable]
public class SpawnQueue
{
    public object gamePlayer;

    public float spawnTime;

    public string reason;
}
