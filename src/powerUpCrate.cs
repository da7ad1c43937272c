/// <summary>
/// Picks a random powerup type in Awake. On the server, it hands that type to a colliding vehicle
/// through OnGotPowerup and then removes itself through NetworkDestroy.
/// </summary>
[System.Serializable]
public class powerUpCrate : UnityEngine.MonoBehaviour
{
  public string powerUpType;

  public void Awake()
  {
    // Rounding 0.5 to 4.5 gives four bands, e.g. 2.7 rounds to 3 and selects "engine"; Mathf.Round
    // turns exactly 0.5 into 0, which matches no case and leaves powerUpType as it was.
    int roll = checked ((int) UnityEngine.Mathf.Round(UnityEngine.Random.Range(0.5f, 4.5f)));
    UnityEngine.MonoBehaviour.print(roll);
    switch (roll)
    {
      case 1:
        this.powerUpType = "armorpiercing";
        break;
      case 2:
        this.powerUpType = "highimpact";
        break;
      case 3:
        this.powerUpType = "engine";
        break;
      case 4:
        this.powerUpType = "extraarmor";
        break;
    }
  }

  public void OnCollisionEnter(UnityEngine.Collision col)
  {
    // Checks for DamageHandler on the collided transform itself, not its root, while the message
    // goes to the root.
    if (Boo.Lang.Runtime.RuntimeServices.ToBool(col.transform.GetComponent(typeof (DamageHandler))) && UnityEngine.Network.isServer)
    {
      col.transform.root.BroadcastMessage("OnGotPowerup", this.powerUpType, UnityEngine.SendMessageOptions.DontRequireReceiver);
      UnityScript.Lang.UnityRuntimeServices.Invoke(this.transform.GetComponent("NetworkDestroy"), "DestroyMe", new object[0], typeof (UnityEngine.MonoBehaviour));
    }
  }
}
