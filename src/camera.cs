/*
 * Third-person camera that, once detached from its tank, backs away and keeps facing the tank it
 * left.
 */
using System;
using UnityEngine;

[Serializable]
public class camera : MonoBehaviour
{
    public Transform exTank;

    public virtual void RemoveCamera()
    {
        this.exTank = this.transform.parent;
        this.transform.parent = null;
        // Moves 5 units along its own up and 10 back against its own forward before aiming at the
        // tank.
        this.transform.position = this.transform.position + (this.transform.up * 5 - this.transform.forward * 10);
        this.transform.LookAt(this.exTank);
    }

    public virtual void Update()
    {
        if (this.transform.parent == null)
        {
            this.transform.LookAt(this.exTank);
        }
    }
}
