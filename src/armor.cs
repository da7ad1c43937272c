using System;
using UnityEngine;

/// <summary>
/// Holds the plate's armor value, which a shell's impact force is compared with and divided by. The field sits
/// in this base class because C# does not let a member share its class's name.
/// </summary>
[Serializable]
public class ArmorPlate : MonoBehaviour {
    public float armor;
}

/// <summary>
/// The script on each armor plate of a tank.
/// </summary>
[Serializable]
public class armor : ArmorPlate {
}
