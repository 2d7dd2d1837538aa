/*
 * Builds the player's state graph around a normal hub state. After the animator loads and action
 * speed is set, Start creates every player state and registers death from any state, ready →
 * normal at the ready point, and transitions from normal into dash, each attack type, talk, the
 * special attack, shield and block. Melee, ranged, hunter attack and talk can break into dash or
 * return to normal on FinishAction; dash, special attack, shield and block only return on
 * FinishAction.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition;
        private PlayerStateTransition _playerStateTransition;

        private PlayerCharacter _player;

        internal override void OnAwake()
        {
            base.OnAwake();
            _player = GetComponent<PlayerCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            // The player transition helper receives this component as well as the PlayerCharacter.
            _playerStateTransition = new PlayerStateTransition(_player, this);
        }

        private IEnumerator Start()
        {
            yield return LoadAnimator();
            // Action speed is set after the animator has loaded and before any state exists.
            _player.SetActionSpeed();

            PlayerDeathState deathState = new PlayerDeathState(_character);
            ReadyState readyState = new ReadyState(_character);
            PlayerNormalState normalState = new PlayerNormalState(_character, _player);
            PlayerDashState dashState = new PlayerDashState(_character, _player);
            PlayerMeleeAttackState meleeAttackState = new PlayerMeleeAttackState(_character, _player);
            PlayerRangerAttackState rangerAttackState = new PlayerRangerAttackState(_character, _player);
            PlayerHunterAttackState hunterAttackState = new PlayerHunterAttackState(_character, _player);
            PlayerTalkState talkState = new PlayerTalkState(_character, _player);

            // 特殊攻擊
            PlayerSpecialAttack1_State specialAttack1State = new PlayerSpecialAttack1_State(_character, _player);

            // 護盾 / 格檔
            PlayerShield_State shieldState = new PlayerShield_State(_character, _player);
            PlayerBlock_State blockState = new PlayerBlock_State(_character, _player);


            // State Condition
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth);
            _stateMachine.AddTransition(readyState, normalState, _characterStateTransition.ReachReadyPoint, true);
            _stateMachine.AddTransition(meleeAttackState, normalState, _playerStateTransition.FinishAction);
            // Dash can be reached mid-action from melee, ranged, hunter attack and talk, but not
            // from special attack, shield or block.
            _stateMachine.AddTransition(meleeAttackState, dashState, _playerStateTransition.CanDash);
            _stateMachine.AddTransition(dashState, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(rangerAttackState, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(rangerAttackState, dashState, _playerStateTransition.CanDash);
            _stateMachine.AddTransition(hunterAttackState, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(hunterAttackState, dashState, _playerStateTransition.CanDash); 
            _stateMachine.AddTransition(talkState, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(talkState, dashState, _playerStateTransition.CanDash);
            _stateMachine.AddTransition(specialAttack1State, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(shieldState, normalState, _playerStateTransition.FinishAction);
            _stateMachine.AddTransition(blockState, normalState, _playerStateTransition.FinishAction);
            // Normal is the only source for starting any action, so an action state must return to
            // normal before another can begin, apart from the dash break-out.
            _stateMachine.AddTransition(normalState, dashState, _playerStateTransition.CanDash);
            _stateMachine.AddTransition(normalState, meleeAttackState, _playerStateTransition.CanAttack1);
            _stateMachine.AddTransition(normalState, rangerAttackState, _playerStateTransition.CanAttack2);
            _stateMachine.AddTransition(normalState, hunterAttackState, _playerStateTransition.CanAttack3);
            _stateMachine.AddTransition(normalState, talkState, _playerStateTransition.CanTalk);
            _stateMachine.AddTransition(normalState, specialAttack1State, _playerStateTransition.TriggerSpecialAttack1);
            _stateMachine.AddTransition(normalState, shieldState, _playerStateTransition.TriggerShield);
            _stateMachine.AddTransition(normalState, blockState, _playerStateTransition.TriggerBlock);

            // Until this line CurrentState is null, so CanTransition calls made while the animator
            // loads are ignored.
            _stateMachine.SetState(readyState);
        }
    }
}
