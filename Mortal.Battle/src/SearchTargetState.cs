/*
 * Searches for a target every update by asking the character's search strategy and passing
 * whatever it returns to SetTarget. Transitions are open from entry, so the machine leaves as soon
 * as a guard such as HasTarget passes.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class SearchTargetState : State
    {
        private readonly NpcCharacter _character;
        private readonly ISearchTarget _searchTarget;
        private Transform _target;

        public SearchTargetState(NpcCharacter character)
        {
            _character = character;
            // Strategy taken once at construction, so a later change on the character is not seen
            // here.
            _searchTarget = character.SearchTarget;
        }

        public override void OnEnter()
        {
            CanTransition = true;
        }

        public override void OnUpdate()
        {
            var entity = _searchTarget.Search();
            _character.SetTarget(entity);
        }
    }
}
