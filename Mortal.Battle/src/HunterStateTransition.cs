/*
 * Decides whether a hunter NPC should self-destruct, based on its health percentage and a random
 * roll.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class HunterStateTransition
    {
        private readonly NpcCharacter _character;
        private readonly HunterNpc _hunter;

        public HunterStateTransition(NpcCharacter character, HunterNpc hunter)
        {
            _character = character;
            _hunter = hunter;
        }

        public bool CaseSelfDestroy()
        {
            // Above the threshold no roll happens. At or below it each call rolls again; for
            // example, health 0.2 against threshold 0.25 with CastSelfDestroyRate 0.1 gives about
            // a 10% chance per call.
            if (_character.Character.Health.CurrentHealthPct > _hunter.SelfDestroyHealthPct)
            {
                return false;
            }

            bool isSelfDestroy = Random.Range(0f, 1f) < _hunter.CastSelfDestroyRate;
            return isSelfDestroy;
        }
    }
}
