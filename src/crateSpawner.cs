/*
 * Keeps up to maxCrates crates alive around this object, on the server only. Each frame it
 * recounts the occupied slots of a fixed crate array. When below the limit and past the delay, it
 * network-instantiates a crate at a random spot, gives it the next network group from the shared
 * spawnscript, and stores it in the first empty slot.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class crateSpawner : MonoBehaviour
{
    public int maxCrates;

    private int crateNum;

    public float spawnRadius;

    public Transform crate;

    public int spawnDelay;

    public spawnscript spawn;

    private float nextSpawn;

    /// <summary>
    /// One slot per live crate; Unity's == null treats a destroyed crate as empty, which frees its
    /// slot.
    /// </summary>
    private Transform[] crates;

    public crateSpawner()
    {
        this.maxCrates = 10;
        this.crateNum = 0;
        this.spawnRadius = 100f;
        this.spawnDelay = 1;
        this.nextSpawn = 0f;
        this.crates = new Transform[10];
    }

    public virtual void Awake()
    {
        this.spawn = ((spawnscript)(GameObject.Find("code").GetComponent("spawnscript")));
        // maxCrates is set by now, so every crate up to it is tracked.
        this.crates = new Transform[this.maxCrates];
    }

    public virtual void Update()
    {
        if (Network.isServer)
        {
            this.CountCrates();
            // While full, the timer keeps being pushed ahead, so a crate lost at a full count is
            // replaced only spawnDelay seconds later.
            if ((this.crateNum == this.maxCrates))
            {
                this.nextSpawn = (Time.time + this.spawnDelay);
            }
            if (((this.crateNum < this.maxCrates) && (Time.time > this.nextSpawn)))
            {
                // Picks a random point in a square, not a circle: x and z each vary by up to
                // spawnRadius, so radius 100 around x = 0 gives x between -100 and 100. y stays at
                // the spawner's height.
                Vector3 randomSpawnPos = new Vector3((this.transform.position.x + UnityEngine.Random.Range((this.spawnRadius * -1), this.spawnRadius)), this.transform.position.y, (this.transform.position.z + UnityEngine.Random.Range((this.spawnRadius * -1), this.spawnRadius)));
                int nextNetworkGroup = this.spawn.GetNextNetworkGroup();
                object go = Network.Instantiate(this.crate, randomSpawnPos, this.transform.rotation, nextNetworkGroup);
                // The crate's NetworkDestroy component is given the same group the crate was
                // instantiated in.
                RuntimeServices.SetProperty(RuntimeServices.Invoke(go, "GetComponent", new object[] { "NetworkDestroy" }), "networkGroup", nextNetworkGroup);
                {
                    int index = 0;
                    Transform[] tmp = this.crates;
                    for (int length = tmp.Length; index < length; ++index)
                    {
                        if (tmp[index] == null)
                        {
                            tmp[index] = ((Transform)(RuntimeServices.Coerce(go, typeof(Transform))));
                            break;
                        }
                    }
                }
                this.nextSpawn = (Time.time + this.spawnDelay);
            }
        }
    }

    public virtual void CountCrates()
    {
        // Recounts from scratch on every call, so crates destroyed elsewhere drop out of the count
        // without any notification.
        this.crateNum = 0;
        {
            int index = 0;
            Transform[] tmp = this.crates;
            for (int length = tmp.Length; index < length; ++index)
            {
                if (tmp[index] != null)
                {
                    this.crateNum = (this.crateNum + 1);
                }
            }
        }
    }
}
