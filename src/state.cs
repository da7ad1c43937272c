/*
 * Plain data snapshot pairing a timestamp with position, velocities and three rotations.
 */
using System;
using UnityEngine;

[Serializable]
public class State {
    public float timestamp;
    public Vector3 pos;
    public Vector3 velocity;
    public Quaternion turRot;
    public Quaternion barRot;
    public Quaternion rot;
    public Vector3 angularVelocity;
}
