/*
 * Guard predicates for a ranged NPC, which counts as in attack position when lined up with its
 * target on z.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class RangerStateTransition
    {
        private readonly NpcCharacter _character;
        private readonly RangerNpc _ranger;

        public RangerStateTransition(NpcCharacter character, RangerNpc ranger)
        {
            _character = character;
            _ranger = ranger;
        }

        public bool ReachAttackablePostion()
        {
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            // Only z is compared, within 0.1: 3.05 against 3.0 passes and 3.2 does not. With no
            // target the result is false, so NotReachAttackablePosition is true.
            return Mathf.Abs(_character.transform.position.z - _character.CurrentTarget.position.z) <= 0.1f;
        }

        public bool NotReachAttackablePosition()
        {
            return !ReachAttackablePostion();
        }
    }
}
