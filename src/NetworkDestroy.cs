/*
 * On the server, DestroyMe removes the server's buffered RPCs in networkGroup, then
 * network-destroys this object.
 */
using System;
using UnityEngine;

[Serializable]
public class NetworkDestroy : MonoBehaviour
{
	public int networkGroup;

	public void DestroyMe()
	{
		if (Network.isServer)
		{
			Network.RemoveRPCs(Network.player, networkGroup);
			Network.Destroy(gameObject);
		}
	}

	public void Main()
	{
	}
}
