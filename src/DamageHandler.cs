/// <summary>
/// Tracks a networked vehicle's damage, fuel, repair kits and fire, and turns them into mobility
/// and weapon flags that are kept in step across peers. Hit handling appends entries to three
/// parallel lists. On the server, Update calls CheckStatus, which derives the flags from the damage
/// list and pushes any change to other peers through SendStatus and the SetStatus RPC. A repair
/// started by StartRepair consumes the oldest entry of each list once its timer ends. Explode and
/// Die end the vehicle: both credit a frag to the player matching previousHitter, queue a respawn
/// and detach the owner's camera, and Explode also spawns a wreck and destroys the object.
/// </summary>
[System.Serializable]
public class DamageHandler : UnityEngine.MonoBehaviour
{
  public int networkGroup;
  public bool mobile;
  public bool leftTrackMobile;
  public bool rightTrackMobile;
  public bool turretMobile;
  public bool canShoot;
  /// <summary>
  /// Damage codes such as "mobile" or "lefttrack". Entry i here, in damageNames and in
  /// meshRepairMessages describes the same damage, so the three lists must grow and shrink
  /// together.
  /// </summary>
  public UnityScript.Lang.Array damageList;
  public UnityScript.Lang.Array damageNames;
  /// <summary>
  /// Value passed to RepairMesh when the matching damage is repaired; index 0 is the next one
  /// repaired.
  /// </summary>
  public UnityScript.Lang.Array meshRepairMessages;
  /// <summary>
  /// Compared against each scoreboard player's gamePlayer to decide who gets the frag in Explode or
  /// Die.
  /// </summary>
  public UnityEngine.NetworkPlayer previousHitter;
  public float fuelAmount;
  public float fuelConsumption;
  /// <summary>
  /// Baseline consumption; CheckStatus compares against it to tell whether the fuel-leak multiplier
  /// is applied.
  /// </summary>
  public float originalConsumption;
  public int repairKits;
  public bool repairing;
  /// <summary>
  /// Time.time after which the current repair finishes.
  /// </summary>
  public float repairCompleteAt;
  public int repairTime;
  public UnityEngine.Transform wreck;
  /// <summary>
  /// Time.time after which an active fire goes out.
  /// </summary>
  public float burnOutAt;
  public bool burning;
  /// <summary>
  /// The spawnscript component found in Start, used through late-bound calls for players, respawns,
  /// the scoreboard and network groups.
  /// </summary>
  public System.Object spawn;
  public UnityEngine.NetworkPlayer owner;
  public string ownerStr;
  private UnityEngine.Transform myTransform;
  public string scoreboard;

  public DamageHandler()
  {
    this.mobile = true;
    this.leftTrackMobile = true;
    this.rightTrackMobile = true;
    this.turretMobile = true;
    this.canShoot = true;
    this.damageList = new UnityScript.Lang.Array();
    this.damageNames = new UnityScript.Lang.Array();
    this.meshRepairMessages = new UnityScript.Lang.Array();
    this.fuelAmount = 100f;
    this.fuelConsumption = 0.1f;
    // Must follow the fuelConsumption assignment so the baseline is 0.1 rather than zero.
    this.originalConsumption = this.fuelConsumption;
    this.repairKits = 3;
    this.repairing = false;
    this.repairTime = 10;
    this.burning = false;
  }

  public void Start()
  {
    this.myTransform = this.transform;
    // Expects a scene object named "code" carrying spawnscript.
    this.spawn = UnityEngine.GameObject.Find("code").GetComponent(typeof (spawnscript));
  }

  public void Update()
  {
    // Only the server derives the status flags; other peers receive them through SetStatus.
    if (UnityEngine.Network.isServer)
      this.CheckStatus();
    // Repair is attempted every frame while repairing but only completes once repairCompleteAt has
    // passed; an empty damage list clears the repairing state.
    if (this.repairing && this.damageList.length > 0)
      this.Repair((string) Boo.Lang.Runtime.RuntimeServices.Coerce(this.damageList[0], typeof (string)));
    else
      this.repairing = false;
    if (!this.burning)
      return;
    // Per-frame roll of 1 in 200 while burning: at 60 frames per second, a 10 s fire gives 600
    // rolls and about a 95% chance of exploding (1 - 0.995^600).
    if (UnityEngine.Random.value < 0.005f)
    {
      UnityEngine.MonoBehaviour.print("Engine exploded!");
      this.Explode(true);
    }
    // Burning stays true until the deadline set by Burn has passed.
    if (UnityEngine.Time.time <= this.burnOutAt)
      return;
    UnityEngine.MonoBehaviour.print("Fire went out!");
    this.burning = false;
  }

  [UnityEngine.RPC]
  public void StartRepair()
  {
    // A repair already running, or zero kits, makes the call do nothing, so repeated requests
    // don't restart the timer.
    if (this.repairing || this.repairKits <= 0)
      return;
    this.repairing = true;
    // E.g. called at Time.time 5 with repairTime 10, the repair completes after time 15.
    this.repairCompleteAt = UnityEngine.Time.time + (float) this.repairTime;
  }

  public void Repair(string damage)
  {
    // The kit is spent only once the timer has run out, so nothing changes before then.
    if (UnityEngine.Time.time <= this.repairCompleteAt)
      return;
    this.repairKits = checked (this.repairKits - 1);
    // Tells DisplayDamage parts to restore the mesh for this damage before its message is dropped
    // from the list.
    this.myTransform.root.BroadcastMessage("RepairMesh", this.meshRepairMessages[0], UnityEngine.SendMessageOptions.DontRequireReceiver);
    ((System.Collections.CollectionBase) this.meshRepairMessages).RemoveAt(0);
    ((System.Collections.CollectionBase) this.damageList).RemoveAt(0);
    ((System.Collections.CollectionBase) this.damageNames).RemoveAt(0);
    // Chains the next repair with a fresh timer: two entries and two kits take 20 s in total and
    // leave zero kits.
    if (this.damageList.length > 0 && this.repairKits > 0)
      this.repairCompleteAt = UnityEngine.Time.time + (float) this.repairTime;
    else
      this.repairing = false;
  }

  /// <summary>
  /// With fromHit false, no frag is credited and no respawn is queued; the vehicle is still
  /// removed.
  /// </summary>
  public void Explode(bool fromHit)
  {
    if (UnityEngine.Network.isServer)
    {
      // The wreck is network-instantiated in group 0 at the vehicle's position and rotation.
      System.Object wreckObject = UnityEngine.Network.Instantiate(this.wreck, this.rigidbody.position, this.rigidbody.rotation, 0);
      // The wreck starts with the vehicle's current velocity.
      UnityEngine.Vector3 velocity = this.rigidbody.velocity;
      System.Object wreckBody = Boo.Lang.Runtime.RuntimeServices.GetProperty(wreckObject, "rigidbody");
      Boo.Lang.Runtime.RuntimeServices.SetProperty(wreckBody, "velocity", velocity);
      UnityScript.Lang.UnityRuntimeServices.PropagateValueTypeChanges(new UnityScript.Lang.UnityRuntimeServices.ValueTypeChange[1]
      {
        new UnityScript.Lang.UnityRuntimeServices.MemberValueTypeChange(wreckObject, "rigidbody", wreckBody)
      });
      // Deactivates the collider of each direct child that has one; children without a collider
      // are skipped.
      System.Collections.IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(this.myTransform);
      while (enumerator.MoveNext())
      {
        UnityEngine.Transform child = (UnityEngine.Transform) Boo.Lang.Runtime.RuntimeServices.Coerce(enumerator.Current, typeof (UnityEngine.Transform));
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(child.collider))
        {
          Boo.Lang.Runtime.RuntimeServices.SetProperty(child.collider, "active", false);
          UnityScript.Lang.UnityRuntimeServices.Update(enumerator, child);
        }
      }
    }
    // Owner data is read from NetworkOwner at this point rather than kept from earlier.
    this.owner = (UnityEngine.NetworkPlayer) Boo.Lang.Runtime.RuntimeServices.GetProperty(this.myTransform.GetComponent(typeof (NetworkOwner)), "owner");
    this.ownerStr = (string) Boo.Lang.Runtime.RuntimeServices.Coerce(Boo.Lang.Runtime.RuntimeServices.GetProperty(this.myTransform.GetComponent(typeof (NetworkOwner)), "ownerStr"), typeof (string));
    System.Collections.IEnumerator players = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(Boo.Lang.Runtime.RuntimeServices.GetProperty(this.spawn, "players"));
    while (players.MoveNext())
    {
      System.Object player = players.Current;
      // Credit also requires a non-empty ownerStr; an unowned vehicle gives no frag.
      if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(Boo.Lang.Runtime.RuntimeServices.GetProperty(player, "gamePlayer"), this.previousHitter) && this.ownerStr != string.Empty)
      {
        if (fromHit)
        {
          Boo.Lang.Runtime.RuntimeServices.SetProperty(player, "frags", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", Boo.Lang.Runtime.RuntimeServices.GetProperty(player, "frags"), 1));
          UnityScript.Lang.UnityRuntimeServices.Update(players, player);
        }
      }
    }
    // Only the server queues the respawn, for the owner, with reason "killed".
    if (UnityEngine.Network.isServer && this.ownerStr != string.Empty && fromHit)
      UnityScript.Lang.UnityRuntimeServices.Invoke(this.spawn, "QueueSpawn", new System.Object[2]
      {
        this.owner,
        "killed"
      }, typeof (UnityEngine.MonoBehaviour));
    this.audio.Stop();
    UnityScript.Lang.UnityRuntimeServices.Invoke(this.spawn, "UpdateScoreboard", new System.Object[0], typeof (UnityEngine.MonoBehaviour));
    // The owner's own peer detaches its camera directly; otherwise the RPC targets just the
    // owner's peer.
    if (this.owner == UnityEngine.Network.player)
      this.BroadcastDetachCamera();
    else
      this.networkView.RPC("BroadcastDetachCamera", this.owner, new System.Object[0]);
    if (!UnityEngine.Network.isServer)
      return;
    // Clears buffered RPCs in this object's group before destroying it, so peers that connect
    // later don't replay them.
    UnityEngine.Network.RemoveRPCs(UnityEngine.Network.player, this.networkGroup);
    UnityEngine.Network.Destroy(this.gameObject);
  }

  /// <summary>
  /// Kills the vehicle without destroying it: the same frag and respawn handling as Explode with
  /// fromHit true, then ownership is removed and timed removal is scheduled.
  /// </summary>
  public void Die()
  {
    this.owner = (UnityEngine.NetworkPlayer) Boo.Lang.Runtime.RuntimeServices.GetProperty(this.myTransform.GetComponent(typeof (NetworkOwner)), "owner");
    this.ownerStr = (string) Boo.Lang.Runtime.RuntimeServices.Coerce(Boo.Lang.Runtime.RuntimeServices.GetProperty(this.myTransform.GetComponent(typeof (NetworkOwner)), "ownerStr"), typeof (string));
    System.Collections.IEnumerator players = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(Boo.Lang.Runtime.RuntimeServices.GetProperty(this.spawn, "players"));
    while (players.MoveNext())
    {
      System.Object player = players.Current;
      if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(Boo.Lang.Runtime.RuntimeServices.GetProperty(player, "gamePlayer"), this.previousHitter) && this.ownerStr != string.Empty)
      {
        Boo.Lang.Runtime.RuntimeServices.SetProperty(player, "frags", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", Boo.Lang.Runtime.RuntimeServices.GetProperty(player, "frags"), 1));
        UnityScript.Lang.UnityRuntimeServices.Update(players, player);
      }
    }
    if (UnityEngine.Network.isServer && this.ownerStr != string.Empty)
      UnityScript.Lang.UnityRuntimeServices.Invoke(this.spawn, "QueueSpawn", new System.Object[2]
      {
        this.owner,
        "killed"
      }, typeof (UnityEngine.MonoBehaviour));
    this.audio.Stop();
    // Buffered, so peers that join later also see the vehicle as unowned.
    this.networkView.RPC("RemoveOwner", UnityEngine.RPCMode.OthersBuffered, new System.Object[0]);
    if (this.owner == UnityEngine.Network.player)
      this.BroadcastDetachCamera();
    else
      this.networkView.RPC("BroadcastDetachCamera", this.owner, new System.Object[0]);
    // Called directly, so the destructor is added only on this peer.
    this.AddDestructor();
    UnityScript.Lang.UnityRuntimeServices.Invoke(this.GetComponent(typeof (NetworkOwner)), "RemoveOwner", new System.Object[0], typeof (UnityEngine.MonoBehaviour));
    UnityScript.Lang.UnityRuntimeServices.Invoke(this.spawn, "UpdateScoreboard", new System.Object[0], typeof (UnityEngine.MonoBehaviour));
  }

  [UnityEngine.RPC]
  public void AddDestructor()
  {
    // Adds a timer component, configured with a timeout of 60, that later removes the object.
    System.Object destructor = this.gameObject.AddComponent(typeof (NetworkTimedObjectDestructor));
    UnityScript.Lang.UnityRuntimeServices.Invoke(destructor, "SetTimeOut", new System.Object[1]
    {
      60
    }, typeof (UnityEngine.MonoBehaviour));
    // The destructor's network group comes from spawnscript.
    Boo.Lang.Runtime.RuntimeServices.SetProperty(destructor, "networkGroup", UnityScript.Lang.UnityRuntimeServices.Invoke(this.spawn, "GetNextNetworkGroup", new System.Object[0], typeof (UnityEngine.MonoBehaviour)));
  }

  [UnityEngine.RPC]
  public void BroadcastDetachCamera()
  {
    // Sends RemoveCamera to every component under the root; parts without a receiver are ignored.
    this.transform.root.BroadcastMessage("RemoveCamera", UnityEngine.SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Derives each flag from whether its code is in damageList. A flag changes, and SendStatus
  /// fires, only on a transition, so a steady state sends no RPC. Codes with no check here, such as
  /// "shaken", change no flag.
  /// </summary>
  public void CheckStatus()
  {
    bool mobilityDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("mobile", this.damageList);
    bool turretDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("turret", this.damageList);
    bool gunDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("canshoot", this.damageList);
    bool fuelDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("fuelleak", this.damageList);
    bool rightTrackDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("righttrack", this.damageList);
    bool leftTrackDamaged = Boo.Lang.Runtime.RuntimeServices.op_Member("lefttrack", this.damageList);
    if (mobilityDamaged && this.mobile)
    {
      this.mobile = false;
      this.SendStatus();
    }
    else if (!mobilityDamaged && !this.mobile && this.fuelAmount > 0f)
    {
      this.mobile = true;
      this.SendStatus();
    }
    if (turretDamaged && this.turretMobile)
    {
      this.turretMobile = false;
      this.SendStatus();
    }
    else if (!turretDamaged && !this.turretMobile)
    {
      this.turretMobile = true;
      this.SendStatus();
    }
    // A leak triples consumption, e.g. 0.1 becomes 0.3; comparison with the baseline tells whether
    // the multiplier is already applied.
    if (fuelDamaged && this.fuelConsumption == this.originalConsumption)
    {
      this.fuelConsumption = this.originalConsumption * 3f;
      this.SendStatus();
    }
    else if (!fuelDamaged && this.fuelConsumption != this.originalConsumption)
    {
      this.fuelConsumption = this.originalConsumption;
      this.SendStatus();
    }
    if (gunDamaged && this.canShoot)
    {
      this.canShoot = false;
      this.SendStatus();
    }
    else if (!gunDamaged && !this.canShoot)
    {
      this.canShoot = true;
      this.SendStatus();
    }
    if (rightTrackDamaged && this.rightTrackMobile)
    {
      this.rightTrackMobile = false;
      this.SendStatus();
    }
    else if (!rightTrackDamaged && !this.rightTrackMobile)
    {
      this.rightTrackMobile = true;
      this.SendStatus();
    }
    if (leftTrackDamaged && this.leftTrackMobile)
    {
      this.leftTrackMobile = false;
      this.SendStatus();
    }
    else if (!leftTrackDamaged && !this.leftTrackMobile)
    {
      this.leftTrackMobile = true;
      this.SendStatus();
    }
    // With fuel at or below zero, mobile is forced off and status is sent on every call.
    if (this.fuelAmount > 0f)
      return;
    this.mobile = false;
    this.SendStatus();
  }

  private void SendStatus()
  {
    // Argument order must match SetStatus's parameters: mobile, turret, canShoot, consumption,
    // right track, left track. Sent unbuffered to other peers.
    this.networkView.RPC("SetStatus", UnityEngine.RPCMode.Others, new System.Object[6]
    {
      this.mobile,
      this.turretMobile,
      this.canShoot,
      this.fuelConsumption,
      this.rightTrackMobile,
      this.leftTrackMobile
    });
  }

  /// <summary>
  /// Receiving side on other peers; overwrites all six values at once.
  /// </summary>
  [UnityEngine.RPC]
  public void SetStatus(
    bool mob,
    bool turMob,
    bool canSh,
    float fc,
    bool rt,
    bool lt)
  {
    this.mobile = mob;
    this.rightTrackMobile = rt;
    this.leftTrackMobile = lt;
    this.turretMobile = turMob;
    this.canShoot = canSh;
    this.fuelConsumption = fc;
  }

  /// <summary>
  /// Applied locally, then on other peers, so every peer's count stays equal.
  /// </summary>
  public void OnGotRepairKit()
  {
    this.AddRepairKit();
    this.networkView.RPC("AddRepairKit", UnityEngine.RPCMode.Others, new System.Object[0]);
  }

  [UnityEngine.RPC]
  public void AddRepairKit()
  {
    // No upper limit on kits.
    this.repairKits = checked (this.repairKits + 1);
  }

  public void OnGotFuel()
  {
    this.AddFuel();
    this.networkView.RPC("AddFuel", UnityEngine.RPCMode.Others, new System.Object[0]);
  }

  [UnityEngine.RPC]
  public void AddFuel()
  {
    int refill = 50;
    // Adds 50 with no cap, e.g. 80 becomes 130.
    this.fuelAmount += (float) refill;
  }

  [UnityEngine.RPC]
  public void DestroyThis()
  {
    // Local destroy only, on each peer that receives the RPC.
    UnityEngine.Object.Destroy(this.gameObject);
  }
}
