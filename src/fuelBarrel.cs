/// <summary>
/// On the server, a collision with anything whose root carries a DamageHandler refuels that vehicle
/// through OnGotFuel and removes the barrel through its NetworkDestroy component.
/// </summary>
[System.Serializable]
public class fuelBarrel : UnityEngine.MonoBehaviour
{
  public void OnCollisionEnter(UnityEngine.Collision col)
  {
    if (Boo.Lang.Runtime.RuntimeServices.ToBool(col.transform.root.GetComponent(typeof (DamageHandler))) && UnityEngine.Network.isServer)
    {
      col.transform.root.BroadcastMessage("OnGotFuel", UnityEngine.SendMessageOptions.DontRequireReceiver);
      UnityScript.Lang.UnityRuntimeServices.Invoke(this.transform.GetComponent("NetworkDestroy"), "DestroyMe", new object[0], typeof (UnityEngine.MonoBehaviour));
    }
  }
}
