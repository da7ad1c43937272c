/// <summary>
/// Sits on a hittable part of a vehicle and turns hits into entries on the root's DamageHandler.
/// Awake maps the part's flags to one damage code. The server handles penetrating or glancing hits,
/// applies each effect locally and mirrors it to other peers by RPC, and may set the part on fire.
/// </summary>
[System.Serializable]
public class DamageListener : UnityEngine.MonoBehaviour
{
  private DamageHandler handler;
  public bool mobile;
  public bool turret;
  public bool fuelLeak;
  public bool canShoot;
  public bool shaken;
  public bool leftTrack;
  public bool rightTrack;
  public bool explodeFromPenetration;
  public bool dieFromPenetration;
  public bool damageFromPenetration;
  public bool flammable;
  public float burnTime;
  public UnityEngine.Transform smoke;
  public string damageName;
  private string damage;
  public string message;
  public UnityEngine.Transform damageEffect;
  public UnityEngine.Transform destroyedMessage;
  public UnityEngine.Transform damageMessage;
  public UnityEngine.Transform explodeMessage;

  public void Awake()
  {
    // The handler is looked up on the root, so the part must sit under the object carrying
    // DamageHandler.
    this.handler = (DamageHandler) this.transform.root.GetComponent("DamageHandler");
    // The first true flag wins, in this order; with none set, damage stays null.
    if (this.mobile)
      this.damage = "mobile";
    else if (this.turret)
      this.damage = "turret";
    else if (this.fuelLeak)
      this.damage = "fuelleak";
    else if (this.canShoot)
      this.damage = "canshoot";
    else if (this.shaken)
      this.damage = "shaken";
    else if (this.rightTrack)
      this.damage = "righttrack";
    else if (this.leftTrack)
      this.damage = "lefttrack";
  }

  public void PenetratingHit()
  {
    // The outcomes are exclusive, in priority order: explode, then die, then ordinary damage. All
    // are server-only.
    if (UnityEngine.Network.isServer && this.explodeFromPenetration)
      this.handler.Explode(true);
    else if (UnityEngine.Network.isServer && this.dieFromPenetration)
    {
      this.handler.Die();
      this.BroadcastDamage(this.message);
      // Buffered, so peers joining later also get the mesh change; the popup message below is
      // unbuffered.
      this.networkView.RPC("BroadcastDamage", UnityEngine.RPCMode.OthersBuffered, new System.Object[1]
      {
        this.message
      });
      this.DisplayDamageMessage("destroyed");
      this.networkView.RPC("DisplayDamageMessage", UnityEngine.RPCMode.Others, new System.Object[1]
      {
        "destroyed"
      });
    }
    else if (UnityEngine.Network.isServer && this.damageFromPenetration)
    {
      this.updateDamageList();
      this.networkView.RPC("updateDamageList", UnityEngine.RPCMode.Others, new System.Object[0]);
      this.BroadcastDamage(this.message);
      this.networkView.RPC("BroadcastDamage", UnityEngine.RPCMode.OthersBuffered, new System.Object[1]
      {
        this.message
      });
      this.DisplayDamageMessage("damage");
      this.networkView.RPC("DisplayDamageMessage", UnityEngine.RPCMode.Others, new System.Object[1]
      {
        "damage"
      });
    }
    // Flammable parts catch fire on the server when Random.value is below 0.3, a 30% chance per
    // hit.
    if (!UnityEngine.Network.isServer || !this.flammable || UnityEngine.Random.value >= 0.3f)
      return;
    this.Burn();
    this.networkView.RPC("Burn", UnityEngine.RPCMode.Others, new System.Object[0]);
  }

  /// <summary>
  /// Unlike a penetrating hit, this adds the damage entry and popup but sends no BroadcastDamage,
  /// so no mesh is swapped.
  /// </summary>
  public void GlancingHit()
  {
    if (UnityEngine.Network.isServer)
    {
      this.updateDamageList();
      this.networkView.RPC("updateDamageList", UnityEngine.RPCMode.Others, new System.Object[0]);
      this.DisplayDamageMessage("damage");
      this.networkView.RPC("DisplayDamageMessage", UnityEngine.RPCMode.Others, new System.Object[1]
      {
        "damage"
      });
    }
    if (!UnityEngine.Network.isServer || !this.flammable || UnityEngine.Random.value >= 0.3f)
      return;
    this.Burn();
    this.networkView.RPC("Burn", UnityEngine.RPCMode.Others, new System.Object[0]);
  }

  [UnityEngine.RPC]
  public void Burn()
  {
    if (UnityEngine.Network.isServer)
    {
      // E.g. burnTime 20 at Time.time 100 keeps the fire going until after 120; only the server's
      // handler tracks it.
      this.handler.burnOutAt = UnityEngine.Time.time + this.burnTime;
      this.handler.burning = true;
    }
    // Every peer spawns smoke parented to the part, so it moves with the part.
    UnityEngine.Transform smokeInstance = (UnityEngine.Transform) UnityEngine.Object.Instantiate(this.smoke, this.transform.position, this.transform.rotation);
    smokeInstance.parent = this.transform;
  }

  [UnityEngine.RPC]
  public void BroadcastDamage(string message)
  {
    if (this.damageEffect != null)
      UnityEngine.Object.Instantiate(this.damageEffect, this.transform.position, this.transform.rotation);
    // DisplayDamage components compare this message with their damageTarget.
    this.transform.root.BroadcastMessage("DamageMesh", message, UnityEngine.SendMessageOptions.DontRequireReceiver);
  }

  [UnityEngine.RPC]
  public void DisplayDamageMessage(string message)
  {
    UnityEngine.Transform effect = null;
    if (message == "damage")
      effect = this.damageMessage;
    else if (message == "destroyed")
      effect = this.destroyedMessage;
    if (effect == null)
      return;
    UnityEngine.Object.Instantiate(effect, this.transform.position, this.transform.rotation);
  }

  [UnityEngine.RPC]
  public void updateDamageList()
  {
    // Skips the update when damageName is already listed, so repeated hits on a part don't stack.
    if (Boo.Lang.Runtime.RuntimeServices.op_Member(this.damageName, this.handler.damageNames))
      return;
    // All three appends happen together to keep the handler's parallel lists aligned.
    this.handler.meshRepairMessages.Add(this.message);
    this.handler.damageNames.Add(this.damageName);
    this.handler.damageList.Add(this.damage);
  }
}
