/// <summary>
/// Draws the local player's HUD: the scoreboard while Tab is held, active powerups, weapon, fuel,
/// repair kits, damage list, repair countdown and a centred crosshair. Every OnGUI call reads fresh
/// state from DamageHandler, powerUps, spawnscript and currentWeapon, and the class keeps none of
/// its own.
/// </summary>
[System.Serializable]
public class GUIHandler : UnityEngine.MonoBehaviour
{
  public spawnscript spawn;
  public DamageHandler handler;
  public powerUps powerUps;
  public Weapon currentWeapon;
  public UnityEngine.Texture crosshair;

  public void Awake()
  {
    // Uses the same lookup of the "code" object as DamageHandler.Start.
    this.spawn = (spawnscript) UnityEngine.GameObject.Find("code").GetComponent(typeof (spawnscript));
    this.handler = (DamageHandler) this.transform.GetComponent(typeof (DamageHandler));
    this.powerUps = (powerUps) this.transform.GetComponent("powerUps");
  }

  public void OnGUI()
  {
    System.Object owner = Boo.Lang.Runtime.RuntimeServices.GetProperty(this.transform.GetComponent(typeof (NetworkOwner)), "owner");
    System.Object ownerStr = Boo.Lang.Runtime.RuntimeServices.GetProperty(this.transform.GetComponent(typeof (NetworkOwner)), "ownerStr");
    // Draws nothing unless this vehicle belongs to the local player and has a non-empty owner
    // string.
    if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(owner, UnityEngine.Network.player) || Boo.Lang.Runtime.RuntimeServices.EqualityOperator(ownerStr, string.Empty))
      return;
    if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.Tab))
    {
      UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect((float) 10, (float) 200, (float) 200, (float) 600));
      UnityEngine.GUILayout.Label(this.spawn.scoreboard, new UnityEngine.GUILayoutOption[0]);
      UnityEngine.GUILayout.EndArea();
    }
    // A 200x200 area whose top is 200 pixels above the bottom edge; e.g. at 1080 pixels high it
    // starts at y 880.
    UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect((float) 10, (float) checked (UnityEngine.Screen.height - 200), (float) 200, (float) 200));
    UnityEngine.GUILayout.BeginVertical(new UnityEngine.GUILayoutOption[0]);
    UnityEngine.GUILayout.Label("Powerups:", new UnityEngine.GUILayoutOption[0]);
    if (this.powerUps.armorPiercing)
      UnityEngine.GUILayout.Label("Armor piercing ammo", new UnityEngine.GUILayoutOption[0]);
    if (this.powerUps.highImpact)
      UnityEngine.GUILayout.Label("High impact ammo", new UnityEngine.GUILayoutOption[0]);
    if (this.powerUps.extraArmor)
      UnityEngine.GUILayout.Label("Extra armor", new UnityEngine.GUILayoutOption[0]);
    if (this.powerUps.improvedEngine)
      UnityEngine.GUILayout.Label("Improved engine", new UnityEngine.GUILayoutOption[0]);
    UnityEngine.GUILayout.EndVertical();
    UnityEngine.GUILayout.EndArea();
    string damageText = string.Empty;
    // One line per damage name, in list order; an empty list shows "None".
    if (this.handler.damageNames.length > 0)
    {
      foreach (System.Object damageName in this.handler.damageNames)
        damageText = damageText + damageName + "\n";
    }
    else
      damageText = "None";
    int ammo = this.currentWeapon.ammo;
    string weaponName = this.currentWeapon.name;
    string loadingText = string.Empty;
    string fuelText = "\nFuel: " + System.Math.Round((double) this.handler.fuelAmount, 1);
    string repairText = "\nRepair kits: " + this.handler.repairKits;
    if (UnityEngine.Time.time < this.currentWeapon.nextShot)
    {
      // Rounded to tenths: 1.234 s left gives 12.34, then 12, then 1.2.
      float reloadLeft = UnityEngine.Mathf.Round((this.currentWeapon.nextShot - UnityEngine.Time.time) * 10f) / 10f;
      loadingText = "Loading..." + reloadLeft;
    }
    UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect((float) checked (UnityEngine.Screen.width - 200), (float) checked (UnityEngine.Screen.height - 200), (float) UnityEngine.Screen.width, (float) UnityEngine.Screen.height));
    UnityEngine.GUILayout.Label(weaponName + ": " + ammo + " " + loadingText + fuelText + repairText + "\nDamage:\n" + damageText, new UnityEngine.GUILayoutOption[0]);
    if (this.handler.repairing)
      UnityEngine.GUILayout.Label("Repairing... " + System.Math.Round((double) (this.handler.repairCompleteAt - UnityEngine.Time.time)), new UnityEngine.GUILayoutOption[0]);
    UnityEngine.GUILayout.EndArea();
    // The top-left corner sits half the texture size from the screen centre; e.g. 1920x1080 with a
    // 32x32 crosshair starts at (944, 524).
    UnityEngine.GUILayout.BeginArea(new UnityEngine.Rect((float) checked (UnityEngine.Screen.width / 2 - this.crosshair.width / 2), (float) checked (UnityEngine.Screen.height / 2 - this.crosshair.height / 2), (float) checked (UnityEngine.Screen.width / 2 + this.crosshair.width / 2), (float) checked (UnityEngine.Screen.height / 2 + this.crosshair.height / 2)), this.crosshair);
    UnityEngine.GUILayout.EndArea();
  }
}
