/*
 * Roster record: a network player's name, tank, frag count and team.
 */
using System;

[Serializable]
public class Player
{
    public object gamePlayer;

    public string playerName;

    public object tank;

    public int frags;

    public int team;
}
