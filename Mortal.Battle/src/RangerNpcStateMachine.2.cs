/*
 * Sets up the ranged NPC's state graph, building states only after the animator data loads. After
 * ready and target search, normal is the decision point. It attacks once an attackable position is
 * reached, goes back to search without a target, or with a target moves toward an attack position,
 * which returns to normal on arrival. Attacks return to normal on FinishAction, and death is
 * reachable from any state.
 */
using System.Collections;

namespace Mortal.Battle
{
    public class RangerNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private RangerStateTransition _rangerStateTransition;
        private NpcCharacter _npcCharacter;
        private RangerNpc _ranger;

        internal override void OnAwake()
        {
            base.OnAwake();
            _npcCharacter = GetComponent<NpcCharacter>();
            _ranger = GetComponent<RangerNpc>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _rangerStateTransition = new RangerStateTransition(_npcCharacter, _ranger);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();
            #region State
            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var normalState = new NormalState(_npcCharacter);
            var attackState = new AttackState(_npcCharacter, _ranger);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToAttackablePositionState = new MoveToAttackablePositionState(_npcCharacter);
            #endregion
            #region Transition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth, false);
            _stateMachine.AddTransition(readyState, searchTargetState, _characterStateTransition.ReachReadyPoint, false);
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget, true);
            _stateMachine.AddTransition(moveToAttackablePositionState, normalState, _rangerStateTransition.ReachAttackablePostion, false);
            // More than one of normal's exits may hold in the same frame; StateMachine receives
            // them in the order attack, search, move, and its own rules decide which is taken.
            _stateMachine.AddTransition(normalState, attackState, _rangerStateTransition.ReachAttackablePostion, true);
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget, false);
            _stateMachine.AddTransition(normalState, moveToAttackablePositionState, _npcStateTransition.HasTarget, false);
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction, false);
            _stateMachine.SetState(readyState);
            #endregion
        }

    }
}
