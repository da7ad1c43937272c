/*
 * Serializable weapon settings plus nextShot firing state; the class holds data only and defines
 * no behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public class Weapon {
    public string name;
    public float loadingTime;
    public int ammo;
    public Transform bullet;
    public float muzzleVelocity;
    public float recoil = 0;
    public Transform hardpoint;
    public float nextShot = 0;
    public Transform fireEffect;
    public AudioClip sound;
}
