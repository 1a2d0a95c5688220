/*
 * Moves a group of actors toward random points near one of several anchor positions. FixedUpdate
 * gives each actor a new target at its own interval, and Update lerps the actors toward their
 * targets. When the trigger reports something inside, the group moves to a different anchor, the
 * trigger moves with it, and the actors fly at TransferSpeed for FlyAwayTime seconds.
 */
using System;
using UnityEngine;

public class Butterflies : MonoBehaviour
{
	public float IdleSpeed = 0.5f;
	public float TransferSpeed = 2f;
	public Butterflies.Butterfly[] Actors;
	public Transform[] Positions;
	public float Radius = 40f;
	public int ActualPosIndex;
	private float FlyAwayActualTime;
	public float FlyAwayTime;
	public TriggerOutput ColliderToFlyAway;

	private void Start()
	{
		this.FlyAwayActualTime = 0f;
		this.PickNewPos(-1);
	}

	private void FixedUpdate()
	{
		// Counts down the fast-flight window started by PickNewPos, stopping at zero.
		this.FlyAwayActualTime -= Time.fixedDeltaTime;
		if (this.FlyAwayActualTime < 0f)
		{
			this.FlyAwayActualTime = 0f;
		}
		for (int i = 0; i < this.Actors.Length; i++)
		{
			this.Actors[i].ActualTime += Time.fixedDeltaTime;
			if (this.Actors[i].ActualTime > this.Actors[i].UpdateTime)
			{
				this.Actors[i].NextPosition = this.Positions[this.ActualPosIndex].position;
				// Adds a random offset of up to Radius on each axis.
				this.Actors[i].NextPosition += new Vector2(UnityEngine.Random.Range(-this.Radius, this.Radius), UnityEngine.Random.Range(-this.Radius, this.Radius));
				this.Actors[i].ActualTime = 0f;
			}
		}
	}

	private void Update()
	{
		if (this.ColliderToFlyAway.TriggerState >= 1)
		{
			this.PickNewPos(this.ActualPosIndex);
		}
		float actualSpeed = this.IdleSpeed;
		if (this.FlyAwayActualTime > 0f)
		{
			actualSpeed = this.TransferSpeed;
		}
		for (int i = 0; i < this.Actors.Length; i++)
		{
			// Lerping by a share of the distance each frame makes the actors slow down as they get
			// close.
			this.Actors[i].Actor.transform.position = Vector2.Lerp(this.Actors[i].Actor.transform.position, this.Actors[i].NextPosition, Time.deltaTime * actualSpeed);
		}
	}

	/// <summary>
	/// Picks an anchor other than pos, or any anchor for -1. With one anchor the loop could never
	/// end, so the method returns early.
	/// </summary>
	private void PickNewPos(int pos)
	{
		if (this.Positions.Length <= 1)
		{
			return;
		}
		int randomPos = pos;
		while (randomPos == pos)
		{
			randomPos = UnityEngine.Random.Range(0, this.Positions.Length);
		}
		this.ActualPosIndex = randomPos;
		this.ColliderToFlyAway.transform.position = this.Positions[this.ActualPosIndex].transform.position;
		this.FlyAwayActualTime = this.FlyAwayTime;
	}

	[Serializable]
	public class Butterfly
	{
		public float UpdateTime;
		[HideInInspector]
		public float ActualTime;
		public GameObject Actor;
		[HideInInspector]
		public Vector2 NextPosition;
	}
}
