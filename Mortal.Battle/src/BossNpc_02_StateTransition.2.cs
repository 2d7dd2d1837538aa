/*
 * Boss-specific predicates for the state machine: reach and blocked-path checks against the
 * current target, an action-finished check on ActionProcessing, and the two complementary branches
 * of the random action roll.
 */
using UnityEngine;
namespace Mortal.Battle
{
	public class BossNpc_02_StateTransition
	{
		private NpcCharacter _character;
		private readonly BossNpc_02 _npc;

		public BossNpc_02_StateTransition(NpcCharacter character, BossNpc_02 npc)
		{
			_character = character;
			_npc = npc;
		}

		/// <summary>
		/// True when the target is within AttackRadius on the ground plane and its direction lies
		/// within AttackRangeAngle of the horizontal axis on its side, the same test the attack
		/// handler uses for hits.
		/// </summary>
		public bool ReachTarget()
		{
			if (_character.CurrentTarget == null)
				return false;

			var position = _character.CurrentTarget.position;
			var point = _character.transform.position;

			var direction = Vector3.Normalize(position - point);
			var dir = direction.x < 0 ? Vector3.left : Vector3.right;

			var angle = Vector3Extensions.GetAngle(direction, dir);
			var result = position.DistanceIgnoreUpAxis(point) <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;

			return result;
		}

		public bool NotReachTarget()
		{
			return !ReachTarget();
		}

		/// <summary>
		/// Assumes a current target. Checks 0.5 ahead toward it across a 35 cone, ignoring hits on
		/// the target itself; a blocked path also resets the dodge timer.
		/// </summary>
		public bool IsForwardBlock()
		{
			var point = _character.transform.position;

			var dir = _character.CurrentTarget.position.DirectionIgnoreUpAxis(point);
			var range = 0.5f;
			var filter = new System.Func<RaycastHit, bool>(castHit =>
			{
				return castHit.transform != _character.CurrentTarget;
			});
			if (PhysicsUtils.AngleRaycastDetection(point, dir, range, 35f, out var hit, filter))
			{
				_character.ResetCurrentDodgeTime();
				return true;

			}
			return false;
		}

		public bool FinishAction()
		{
			return !_character.ActionProcessing;
		}

		public bool CheckAction1()
		{
			return _npc.ActionRandomValue <= _npc.UseActionRate1;
		}

		public bool CheckAction2()
		{
			return _npc.ActionRandomValue > _npc.UseActionRate1;
		}
	}
}
