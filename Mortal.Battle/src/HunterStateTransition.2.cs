/*
 * Guard predicate that decides whether a hunter NPC casts self-destruct, from its health share and
 * a random roll.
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
            // Above the health threshold it never fires. At or below it, each call rolls once, so
            // a rate of 0.25 passes about a quarter of the checks.
            if (_character.Character.Health.CurrentHealthPct > _hunter.SelfDestroyHealthPct)
            {
                return false;
            }
            return Random.Range(0f, 1f) < _hunter.CastSelfDestroyRate;
        }
    }
}
