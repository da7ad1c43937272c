/*
 * Each physics step, checks whether the body moved farther than its smallest half-size since the
 * last step. If it did, it casts a ray along that motion and sorts the hits nearest first. The
 * body is then pulled back just short of the first hit whose collider is not in ignoreArray, so a
 * fast body cannot skip through thin colliders. Any exception during that scan is swallowed, and
 * the position is then left as the physics step placed it.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class DontGoThroughThings : MonoBehaviour
{
	public bool activated = true;
	public LayerMask layerMask;
	public float skinWidth = 0.1f;
	public Array ignoreArray = new Array();
	private float minimumExtent;
	private float partialExtent;
	private float sqrMinimumExtent;
	private Vector3 previousPosition;
	private Rigidbody myRigidbody;

	public void Awake()
	{
		myRigidbody = rigidbody;
		previousPosition = myRigidbody.position;
		// Smallest half-size of the collider's world bounds; for extents (0.5, 1, 2) this is 0.5.
		minimumExtent = Mathf.Min(Mathf.Min(collider.bounds.extents.x, collider.bounds.extents.y), collider.bounds.extents.z);
		// With minimumExtent 0.5 and skinWidth 0.1, partialExtent is 0.45, so the body stops 0.45
		// back from the hit point.
		partialExtent = minimumExtent * (1f - skinWidth);
		sqrMinimumExtent = minimumExtent * minimumExtent;
	}

	public void FixedUpdate()
	{
		bool value = true;
		DontGoThroughThings dontGoThroughThings = this;
		// Squared lengths avoid a square root: a 0.6 move gives 0.36, which is larger than 0.25,
		// so the check runs.
		if (((previousPosition - myRigidbody.position).sqrMagnitude > sqrMinimumExtent) && (activated == value))
		{
			Vector3 vector = myRigidbody.position - previousPosition;
			float magnitude = vector.magnitude;
			RaycastHit[] rawHits = Physics.RaycastAll(previousPosition, vector, magnitude, layerMask.value);
			Array array = dontGoThroughThings.ArrangeHitsByDistance(rawHits);
			try
			{
				int index = 0;
				RaycastHit raycastHit;
				while (true)
				{
					raycastHit = (RaycastHit)array[index];
					if (!RuntimeServices.op_Member(raycastHit.collider, ignoreArray))
					{
						break;
					}
					index = index + 1;
				}
				// Steps back from the hit point by partialExtent along the unit direction of
				// motion.
				myRigidbody.position = raycastHit.point - (vector / magnitude) * partialExtent;
			}
			catch (Exception)
			{
			}
		}
		// Updated after any correction so the next step measures from where the body now is.
		previousPosition = myRigidbody.position;
	}

	/// <summary>
	/// Selection sort that repeatedly removes the smallest distance from a working copy. The strict
	/// less-than keeps the earlier hit when distances tie.
	/// </summary>
	public Array ArrangeHitsByDistance(RaycastHit[] rawHits)
	{
		Array array = new Array();
		RaycastHit[] array2 = rawHits;
		for (int i = 0; i < array2.Length; i++)
		{
			RaycastHit item = array2[i];
			array.Push(item);
		}
		Array result = new Array();
		int length = array.length;
		while (result.length < length)
		{
			RaycastHit raycastHit = (RaycastHit)array[0];
			int value = 0;
			for (int j = 0; j < array.length; j++)
			{
				RaycastHit raycastHit2 = (RaycastHit)array[j];
				if (raycastHit2.distance < raycastHit.distance)
				{
					raycastHit = (RaycastHit)array[j];
					value = j;
				}
			}
			array.RemoveAt(value);
			result.Add(raycastHit);
		}
		return result;
	}

	public void Main()
	{
	}
}
