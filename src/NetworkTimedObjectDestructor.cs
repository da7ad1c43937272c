/*
 * On the server, SetTimeOut schedules DestroyNow after timeOut seconds. DestroyNow clears the
 * buffered RPCs in networkGroup and network-destroys the object.
 */
using System;
using UnityEngine;

[Serializable]
public class NetworkTimedObjectDestructor : MonoBehaviour
{
	public int networkGroup;

	public void SetTimeOut(float timeOut)
	{
		if (Network.isServer)
		{
			Invoke("DestroyNow", timeOut);
		}
	}

	public void DestroyNow()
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
