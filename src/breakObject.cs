/*
 * Keeps the body asleep until something hits it. It then wakes the body, gives each child a
 * Rigidbody and detaches the children so they fall as separate pieces.
 */
using System;
using UnityEngine;

[Serializable]
public class breakObject : MonoBehaviour
{
	public void Awake()
	{
		rigidbody.Sleep();
	}

	public void OnCollisionEnter(Collision col)
	{
		Transform child;
		rigidbody.WakeUp();
		System.Collections.IEnumerator enumerator = transform.GetEnumerator();
		while (enumerator.MoveNext())
		{
			child = (Transform)enumerator.Current;
			child.gameObject.AddComponent(typeof(Rigidbody));
		}
		transform.DetachChildren();
	}

	public void Main()
	{
	}
}
