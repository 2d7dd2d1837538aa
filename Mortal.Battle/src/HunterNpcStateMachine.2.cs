/*
 * Wires the state graph for the hunter NPC. OnAwake gathers the NPC components and builds the
 * transition helpers, and Start waits for the animator data before creating states and
 * transitions. The NPC starts in ready, moves to target search on reaching its ready point, and
 * from then on cycles between searching, normal and attacking. Death is reachable from any state
 * when NoHealth holds.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class HunterNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private HunterStateTransition _hunterStateTransition;
        private NpcCharacter _npcCharacter;
        private HunterNpc _hunter;

        internal override void OnAwake()
        {
            // The base Awake has already created _character and _stateMachine, which the
            // transition helpers need.
            base.OnAwake();
            _npcCharacter = GetComponent<NpcCharacter>();
            _hunter = GetComponent<HunterNpc>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _hunterStateTransition = new HunterStateTransition(_npcCharacter, _hunter);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();
            #region State
            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var normalState = new NormalState(_npcCharacter);
            var attackState = new AttackState(_npcCharacter, _hunter);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            #endregion
            #region Transition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth, false);
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint, false);
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget, true);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction, false);
            // Normal turns to attack on the same HasTarget condition that led search into normal,
            // while losing the target sends it back to search.
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.HasTarget, true);
            _stateMachine.SetState(readyState);
            #endregion
        }

    }
}
