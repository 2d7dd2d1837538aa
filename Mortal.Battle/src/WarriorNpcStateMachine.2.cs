/*
 * Builds the warrior NPC's behaviour graph. OnAwake gathers the warrior and NPC components and
 * creates the three guard helpers. Start waits for the animator, then creates the states, wires
 * the transitions and enters the ready state. The warrior walks in, charges until it spots an
 * enemy or runs out of assault time, then cycles between searching, approaching, attacking and
 * dodging, and death can be reached from any state.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private NpcStateTransition _npcStateTransition;
        private WarriorStateTransition _warriorStateTransition;
        private NpcCharacter _npcCharacter;
        private WarriorNpc _warrior;

        internal override void OnAwake()
        {
            base.OnAwake();
            _warrior = GetComponent<WarriorNpc>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _npcStateTransition = new NpcStateTransition(_npcCharacter);
            _warriorStateTransition = new WarriorStateTransition(_npcCharacter, _warrior);
            // ReachTarget reads attack radius and angle from this melee character, so it must be
            // set before any guard runs.
            _npcStateTransition.SetMeleeCharacter(_warrior);
        }

        private IEnumerator Start()
        {
            // States are created only after the animator loads, because their entry actions
            // trigger animations.
            yield return LoadAnimator();

            var deathState = new NpcDeathState(_npcCharacter);
            var readyState = new ReadyState(_character);
            var normalState = new NormalState(_npcCharacter);
            var assaultState = new AssaultState(_npcCharacter, _warrior);
            var searchTargetState = new SearchTargetState(_npcCharacter);
            var moveToTargetState = new MoveToTargetState(_npcCharacter);
            var attackState = new AttackState(_npcCharacter, _warrior);
            var dodgeState = new DodgeState(_npcCharacter);

            // any transition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);

            // transitions
            _stateMachine.AddTransition(readyState, assaultState, _characterStateTransition.ReachReadyPoint);
            // The charge ends in approach when an enemy is seen, and DetectEnemy also makes that
            // enemy the current target. Otherwise it ends in search once the assault time has
            // passed.
            _stateMachine.AddTransition(assaultState, moveToTargetState, _warriorStateTransition.DetectEnemy);
            _stateMachine.AddTransition(assaultState, searchTargetState, _warriorStateTransition.ReachAssaultPoint);
            
            // Once search has a target, control moves to normal, which chooses between approaching
            // and attacking.
            _stateMachine.AddTransition(searchTargetState, normalState, _npcStateTransition.HasTarget);
            _stateMachine.AddTransition(moveToTargetState, attackState, _npcStateTransition.ReachTarget);
            _stateMachine.AddTransition(moveToTargetState, searchTargetState, _npcStateTransition.HasNoTarget);
            // With no current target, HasNoTarget and NotReachTarget are both true, since
            // ReachTarget returns false for a null target.
            _stateMachine.AddTransition(normalState, searchTargetState, _npcStateTransition.HasNoTarget);
            _stateMachine.AddTransition(normalState, moveToTargetState, _npcStateTransition.NotReachTarget);
            // Normal checks both reach outcomes, so once it has a target it always leaves: to
            // attack when in reach, otherwise to approach.
            _stateMachine.AddTransition(normalState, attackState, _npcStateTransition.ReachTarget, forceInstantly: true);
            // AttackState sets ActionProcessing on entry and does not clear it, so this edge waits
            // for that flag to be cleared.
            _stateMachine.AddTransition(attackState, normalState, _npcStateTransition.FinishAction);
            // A blocked path while approaching starts a dodge, and IsForwardBlock resets the dodge
            // timer that FinishDodge measures for the return to normal.
            _stateMachine.AddTransition(moveToTargetState, dodgeState, _npcStateTransition.IsForwardBlock, forceInstantly: true);
            _stateMachine.AddTransition(dodgeState, normalState, _npcStateTransition.FinishDodge);
            // Starting in ready means the warrior first walks from outside to its ready point.
            _stateMachine.SetState(readyState);
        }
    }
}
