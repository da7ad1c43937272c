/*
 * Tracks the owning network player through RPCs and broadcasts OnSetOwner to the whole root
 * hierarchy after each change.
 */
using System;
using UnityEngine;

[Serializable]
public class NetworkOwner : MonoBehaviour {
    public NetworkPlayer owner;
    public string ownerStr;

    [RPC]
    public void SetPlayer(NetworkPlayer player) {
        owner = player;
        ownerStr = owner.ToString();
		transform.root.BroadcastMessage("OnSetOwner", SendMessageOptions.DontRequireReceiver);
    }

	[RPC]
    public void RemoveOwner() {
        // Only the string is cleared; owner keeps its previous value.
        ownerStr = string.Empty;
		transform.root.BroadcastMessage("OnSetOwner", SendMessageOptions.DontRequireReceiver);
    }

    public void Main() {
    }
}
