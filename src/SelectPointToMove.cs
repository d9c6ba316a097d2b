/*
 * Behavior Designer conditional that places a shared "~pointToMove" transform according to
 * selectType. OnAwake builds three tables that map each target type to its position, parent and
 * reach-distance functions. OnStart runs the entries for selectType and publishes the type, and
 * OnUpdate reports Success, or Failure when a patrol point is asked for without a path. The parent
 * is assigned before the position, so the world position written afterwards holds even when the
 * point is parented to a moving target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

///<summary>
/// Target variable to define point type
///</summary>
public class SelectPointToMove : Conditional
{
	public UnitControllerVar unitController;

	public SelectMoveTargetType selectType;

	///<summary>
	/// Which path to take the point from
	///</summary>
	public PathHolderVar pathHolder;

	///<summary>
	/// Hiding spots to move between
	///</summary>
	public CoverNodesVar coverNodes;

	public MoveTargetTypeSharedVariable moveTargetType;

	public SharedTransform point;

	public SharedVector3 position;

	/// <summary>
	/// Target for enemy
	/// </summary>
	public SharedTransform attackTarget;

	public SharedTransform attackTargetRoot;

	public SharedTransform PointToMove;

	public SharedFloat targetReachedDistance;

	public SharedBool advancedMovement;

	/// <summary>
	/// None has no entry in any table, so it must not be used as selectType.
	/// </summary>
	private Dictionary<SelectMoveTargetType, Func<Vector3>> GetPositionOfMovePoint;

	private Dictionary<SelectMoveTargetType, Func<Transform>> GetParentOfMovePoint;

	private Dictionary<SelectMoveTargetType, Func<float>> GetTargetReachedDistance;

	/// <summary>
	/// Failure until OnStart finishes, so the task fails whenever OnStart returns early.
	/// </summary>
	private TaskStatus pointPositionChanged = TaskStatus.Failure;

	/// <summary>
	/// Zero means not yet calculated; OnStart calls CalculateFearPoint only while it is zero.
	/// </summary>
	private Vector3 fearPoint = Vector3.zero;

	#region Default
	public override void OnAwake()
	{
		// Create point only when it is not set.
		if (PointToMove.Value == null)
		{
			// Created once and stored in the shared variable, so later awakes and other tasks
			// sharing the variable reuse the same transform.
			PointToMove.Value = new GameObject("~pointToMove").transform;
		}

		if (GetPositionOfMovePoint == null)
		{
			GetPositionOfMovePoint = new Dictionary<SelectMoveTargetType, Func<Vector3>>
			{
				{ SelectMoveTargetType.Point, GetPointFromPoint },
				{ SelectMoveTargetType.Position, GetPointFromPosition },
				{ SelectMoveTargetType.PatrolPoint, GetPointFromPatrolPoint },
				{ SelectMoveTargetType.StepBackPoint, StepBackPoint },
				{ SelectMoveTargetType.RetreatPoint, RetreatCoverPoint },
				{ SelectMoveTargetType.MeleeAttackPoint, MeleeChasePoint },
				{ SelectMoveTargetType.RangeAttackPoint, RangeChasePoint },
				{ SelectMoveTargetType.ObstacleAvoid, GetObstacleAvoidPoint },
				{ SelectMoveTargetType.FearPoint, () => fearPoint },
			};
		}

		if (GetParentOfMovePoint == null)
		{
			// RangeAttackPoint has no entry here; OnStart adds it on first run from
			// advancedMovement.
			GetParentOfMovePoint = new Dictionary<SelectMoveTargetType, Func<Transform>>
			{
				{ SelectMoveTargetType.Point, GetNullParent },
				{ SelectMoveTargetType.Position, GetNullParent },
				{ SelectMoveTargetType.PatrolPoint, GetNullParent },
				{ SelectMoveTargetType.StepBackPoint, GetNullParent },
				{ SelectMoveTargetType.RetreatPoint, GetNullParent },
				{ SelectMoveTargetType.MeleeAttackPoint, GetAttackTargetParent },
				{ SelectMoveTargetType.ObstacleAvoid, GetNullParent },
				{ SelectMoveTargetType.FearPoint, GetNullParent },
			};
		}

		if (GetTargetReachedDistance == null)
		{
			GetTargetReachedDistance = new Dictionary<SelectMoveTargetType, Func<float>>
			{
				{ SelectMoveTargetType.Point, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.Position, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.PatrolPoint, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.StepBackPoint, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.RetreatPoint, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.MeleeAttackPoint, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.RangeAttackPoint, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.ObstacleAvoid, GetDefaultTargetReachedDistance },
				{ SelectMoveTargetType.FearPoint, GetDefaultTargetReachedDistance },
			};
		}
	}

	public override void OnStart()
	{
		if (selectType == SelectMoveTargetType.PatrolPoint && pathHolder.Value == null)
		{
			pointPositionChanged = TaskStatus.Failure;
			return;
		}

		// The entry is added only once, so a later change to advancedMovement does not affect this
		// task instance.
		if (!GetParentOfMovePoint.ContainsKey(SelectMoveTargetType.RangeAttackPoint))
		{
			if (advancedMovement.Value)
			{
				GetParentOfMovePoint.Add(SelectMoveTargetType.RangeAttackPoint, GetAttackTargetParent);
			}
			else
			{
				GetParentOfMovePoint.Add(SelectMoveTargetType.RangeAttackPoint, GetNullParent);
			}
		}
		if (fearPoint == Vector3.zero)
		{
			CalculateFearPoint();
		}
		PointToMove.Value.parent = GetParentOfMovePoint[selectType]();
		PointToMove.Value.position = GetPositionOfMovePoint[selectType]();
		targetReachedDistance.Value = GetTargetReachedDistance[selectType]();
		moveTargetType.Value = selectType;
		pointPositionChanged = TaskStatus.Success;
	}

	public override TaskStatus OnUpdate()
	{
		return pointPositionChanged;
	}
	#endregion

	#region Private Methods
	private Vector3 GetPointFromPosition()
	{
		return position.Value;
	}

	private Vector3 GetPointFromPoint()
	{
		return point.Value.position;
	}

	private Vector3 StepBackPoint()
	{
		float stepBackDistance = 2f;
		if (attackTarget.Value == null)
		{
			return GetPointFromPatrolPoint();
		}

		// The point is two units behind the unit's facing: a unit at the origin facing +Z gets (0,
		// 0, −2).
		Vector3 point = unitController.Value.transform.position - unitController.Value.transform.rotation * Vector3.forward * stepBackDistance;

		return point;
	}

	/// <summary>
	/// Tries random directions 10 units away and falls back to the patrol path. A candidate is
	/// accepted when a downward ray within 10 hits the "Terrain" layer and an upward ray within 10
	/// hits nothing, or hits something outside the Terrain, PropLayer and Default layers.
	/// </summary>
	private Vector3 RetreatPoint()
	{
		float retreatDistance = 10f;
		int attempts = 0;
		Vector3 dir;
		Vector3 point;
		RaycastHit hit;
		bool IsPointAcceptable, IsDirAcceptable;
		do
		{
			// Integer Random.Range(-1, 1) yields only −1 or 0, so each component of dir is −1 or
			// 0.
			dir = new Vector3(UnityEngine.Random.Range(-1, 1), 0, UnityEngine.Random.Range(-1, 1));
			if (attackTarget.Value == null)
			{
				return GetPointFromPatrolPoint();
			}
			point = unitController.Value.transform.position - unitController.Value.transform.rotation * dir * retreatDistance;
			attempts++;
			// The counter is raised before this check, so 20 candidates are tested before the
			// patrol fallback on the 21st pass.
			if (attempts > 20)
			{
				return GetPointFromPatrolPoint();
			}
			IsPointAcceptable = Physics.Raycast(point, Vector3.down, out hit, 10f) && LayerMask.LayerToName(hit.collider.gameObject.layer) == "Terrain";
			if (Physics.Raycast(point, Vector3.up, out hit, 10f))
			{
				IsDirAcceptable = LayerMask.LayerToName(hit.collider.gameObject.layer) != "Terrain" && LayerMask.LayerToName(hit.collider.gameObject.layer) != "PropLayer" && LayerMask.LayerToName(hit.collider.gameObject.layer) != "Default";
			}
			else
			{
				IsDirAcceptable = true;
			}
		} while (!IsPointAcceptable || !IsDirAcceptable);

		return point;
	}

	private Vector3 RetreatCoverPoint()
	{
		Transform tMy = unitController.Value.transform;
		Transform tTarget = attackTarget.Value;

		return GetPointFromPatrolPoint();
	}

	private Vector3 GetPointFromPatrolPoint()
	{
		return pathHolder.Value.GetNextPathPoint().position;
	}

	private Vector3 MeleeChasePoint()
	{
		// Uses the target root's current position; the table parents the point to that root, so it
		// follows the target.
		return attackTargetRoot.Value.transform.position;
	}

	/// <summary>
	/// Picks a spot one unit from the target, on the unit's side of it but swung 30° either way.
	/// For a unit directly at +X of the target, the angle is 90, becoming 60 or 120, so the point
	/// is about the target plus (0.87, 0, ±0.5).
	/// </summary>
	private Vector3 RangeChasePoint()
	{
		int distanceToTarget = 1;

		if (attackTargetRoot.Value == null || unitController.Value == null || unitController.Value.transform == null)
		{
			return GetPointFromPatrolPoint();
		}

		float atAngle = Vector3.Angle(Vector3.forward, (unitController.Value.transform.position - attackTargetRoot.Value.transform.position).normalized);

		// Vector3.Angle only returns 0–180, so the side is resolved by the sign of the x
		// difference, using attackTarget rather than its root.
		atAngle = ((unitController.Value.transform.position - attackTarget.Value.position).x > 0.0f) ? atAngle : 360.0f - atAngle;

		// Mathf.Sign returns 1 for the 0 that Random.Range(-1, 1) can yield, so the swing is
		// always exactly ±30°.
		atAngle += Mathf.Sign(UnityEngine.Random.Range(-1, 1)) * 30.0f;

		Vector3 chase = attackTargetRoot.Value.transform.position + Quaternion.AngleAxis(atAngle, Vector3.up) * Vector3.forward * distanceToTarget;

		Vector3 startTrace = chase + Vector3.up;
		RaycastHit hit;
		// Casts down from 20 units above the point, over 40 units, with mask 4096.
		Physics.Raycast(new Ray(chase + new Vector3(0, 20, 0), Vector3.down), out hit, 40, 4096);

		RaycastHit hit2;
		Physics.Raycast(new Ray(startTrace, (attackTarget.Value.position - startTrace).normalized), out hit2, (attackTarget.Value.position - startTrace).magnitude, 4096);
		Debug.DrawRay(chase + new Vector3(0, 20, 0), Vector3.down * 50, Color.white, 5f);

		// When the first ray found nothing, a second ray with mask 2048 snaps the point to its
		// hit; if that also misses, the unit's own position is returned.
		if (hit.collider == null)
		{
			RaycastHit hit3;
			Physics.Raycast(new Ray(chase + new Vector3(0, 20, 0), Vector3.down), out hit3, 40, 2048);
			if (hit3.collider != null)
			{
				chase = hit3.point;
				return chase;
			}
			else
			{
				return unitController.Value.transform.position;
			}
		}
		Debug.Log("war system failed, point is null");
		return chase;
	}
	#endregion
	
	#region Point positions
	private Vector3 GetObstacleAvoidPoint()
	{
		return new Vector3();
	}

	private void CalculateFearPoint()
	{
	}

	private Transform GetNullParent()
	{
		return null;
	}

	private Transform GetAttackTargetParent()
	{
		// Null when there is no target root, so the point stays unparented.
		return attackTargetRoot.Value == null || attackTargetRoot.Value.transform == null ? null : attackTargetRoot.Value.transform;
	}

	private float GetDefaultTargetReachedDistance()
	{
		// Every target type uses this same 0.26 reach distance.
		return 0.26f;
	}
	#endregion
	
	public enum SelectMoveTargetType
	{
		None,
		Point,
		Position,
		PatrolPoint,
		MeleeAttackPoint,
		RangeAttackPoint,
		StepBackPoint,
		RetreatPoint,
		ObstacleAvoid,
		FearPoint,
	}
}
