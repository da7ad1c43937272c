using System;
using UnityEngine;

/// <summary>
/// The tank's power-ups, set by ActivatePowerUp when a power-up crate is picked up.
/// </summary>
[Serializable]
public class powerUps : MonoBehaviour {
    public bool armorPiercing = false;
    public bool highImpact = false;
    public bool extraArmor = false;
    public bool improvedEngine = false;
}
