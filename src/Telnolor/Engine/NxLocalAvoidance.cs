using System.Collections.Generic;
using Telnolor.Core;
using UnityEngine;

namespace Telnolor.Engine
{
	/// <summary>
	/// Local avoidance of an actor (a pawn's body): a circle of radius on the ground (x, z) that the
	/// other enabled agents keep out of. SimpleMove takes the step an actor wants and takes out the
	/// part that would push it into another agent (it slides along them instead), at most
	/// maxSpeedScale times the wanted length. bDeleteMe switches the agent off: it neither avoids
	/// nor is avoided. With bIgnoreSameTeam the agents of the owner's team are walked through.
	/// </summary>
	[ExecuteInEditMode]
	public class NxLocalAvoidance : MonoBehaviour
	{
		static readonly List<NxLocalAvoidance> s_Agents = new List<NxLocalAvoidance>();

		public float radius = 0.25f;
		public float maxSpeedScale = 1f;
		public bool bIgnoreSameTeam;
		/// <summary>The agent is switched off.</summary>
		public bool bDeleteMe;
		/// <summary>The actor the agent moves for (its location is the agent's).</summary>
		public NxActor Owner;
		/// <summary>The agent's last step a second.</summary>
		public Vector3 velocity;

		public Vector3 AgentLocation
		{
			get { return Owner != null ? Owner.Location : transform.position; }
		}

		protected virtual void OnEnable()
		{
			if (!s_Agents.Contains(this))
				s_Agents.Add(this);
		}

		protected virtual void OnDisable()
		{
			s_Agents.Remove(this);
			velocity = Vector3.zero;
		}

		bool Avoids(NxLocalAvoidance other)
		{
			if (other == null || other == this || other.bDeleteMe || !other.isActiveAndEnabled || other.radius <= 0f)
				return false;
			if (Owner != null && other.Owner == Owner)
				return false;
			if (bIgnoreSameTeam && Owner != null && other.Owner != null && Owner.IsSameTeam(other.Owner))
				return false;
			return true;
		}

		/// <summary>The step to take instead of desiredMovement, keeping out of the other agents.</summary>
		public virtual Vector3 SimpleMove(Vector3 desiredMovement)
		{
			if (bDeleteMe || radius <= 0f || desiredMovement.sqrMagnitude <= 0f)
				return desiredMovement;
			Vector3 location = AgentLocation;
			Vector3 step = desiredMovement;
			for (int i = 0; i < s_Agents.Count; ++i)
			{
				NxLocalAvoidance other = s_Agents[i];
				if (!Avoids(other))
					continue;
				Vector3 toOther = other.AgentLocation - location;
				toOther.y = 0f;
				float minDistance = radius + other.radius;
				Vector3 afterStep = toOther - new Vector3(step.x, 0f, step.z);
				if (afterStep.sqrMagnitude >= minDistance * minDistance || toOther.sqrMagnitude <= 1e-8f)
					continue;
				Vector3 normal = toOther.normalized;
				float approach = Vector3.Dot(step, normal);
				if (approach > 0f)
					step -= normal * approach;
			}
			float maxLength = desiredMovement.magnitude * Mathf.Max(0f, maxSpeedScale);
			if (step.sqrMagnitude > maxLength * maxLength)
				step = step.normalized * maxLength;
			velocity = Time.deltaTime > 0f ? step / Time.deltaTime : Vector3.zero;
			return step;
		}
	}
}
