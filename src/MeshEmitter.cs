/*
 * Holds inspector settings for mesh particle emitters: a transform with minimum and maximum size,
 * energy, emission and velocity for each.
 */
using System;
using UnityEngine;

[Serializable]
public class MeshParticleEmitter
{
	public Transform @object;
	public float minSize;
	public float maxSize;
	public float minEnergy;
	public float maxEnergy;
	public int minEmission;
	public float maxEmission;
	public float minVelocity;
	public float maxVelocity;
}

[Serializable]
public class MeshEmitter : MonoBehaviour
{
	public MeshParticleEmitter[] emitters = new MeshParticleEmitter[1];

	public void Main()
	{
	}
}
