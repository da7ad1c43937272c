/// <summary>
/// Swaps a part's mesh to a damaged one and back in response to DamageMesh and RepairMesh
/// broadcasts, acting only when the broadcast value equals damageTarget. The mesh present at Start
/// is the one restored on repair.
/// </summary>
[System.Serializable]
public class DisplayDamage : UnityEngine.MonoBehaviour
{
  public UnityEngine.Mesh damageMesh;
  public string damageTarget;
  private UnityEngine.Mesh originalMesh;

  public void Start()
  {
    this.originalMesh = (UnityEngine.Mesh) Boo.Lang.Runtime.RuntimeServices.Coerce(Boo.Lang.Runtime.RuntimeServices.GetProperty(this.transform.GetComponent(typeof (UnityEngine.MeshFilter)), "mesh"), typeof (UnityEngine.Mesh));
  }

  public void DamageMesh(System.Object damage)
  {
    // Messages meant for other parts are ignored.
    if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(damage, this.damageTarget))
      return;
    Boo.Lang.Runtime.RuntimeServices.SetProperty(this.transform.GetComponent(typeof (UnityEngine.MeshFilter)), "mesh", this.damageMesh);
  }

  public void RepairMesh(System.Object damage)
  {
    if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(damage, this.damageTarget))
      return;
    Boo.Lang.Runtime.RuntimeServices.SetProperty(this.transform.GetComponent(typeof (UnityEngine.MeshFilter)), "mesh", this.originalMesh);
  }
}
