/*
 * Pickup crate: when an object whose root has a DamageHandler hits it, the server broadcasts
 * OnGotRepairKit through that object's hierarchy, then removes the crate over the network via
 * NetworkDestroy.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class RepairKitCrate : MonoBehaviour
{
    public virtual void OnCollisionEnter(Collision col)
    {
        if (RuntimeServices.ToBool(col.transform.root.GetComponent(typeof(DamageHandler))))
        {
            if (Network.isServer)
            {
                col.transform.root.BroadcastMessage("OnGotRepairKit", SendMessageOptions.DontRequireReceiver);
                UnityRuntimeServices.Invoke(GetComponent("NetworkDestroy"), "DestroyMe", new object[] {  }, typeof(MonoBehaviour));
            }
        }
    }
}
