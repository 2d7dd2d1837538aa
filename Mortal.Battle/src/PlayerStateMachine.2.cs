/*
 * Sets up the player's state graph. OnAwake, called from the base Awake after the state machine
 * and Character exist, fetches the PlayerCharacter and builds the two transition helpers. Start
 * waits for the animator data, sets the action speed, then creates the states and transitions and
 * enters ready. Normal is the hub: every action state is entered from it and returns to it on
 * FinishAction, while the melee, ranged, hunter and talk states can also break into a dash.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerStateMachine : CharacterStateMachine
    {
        private CharacterStateTransition _characterStateTransition; //角色狀態轉換條件
        private PlayerStateTransition _playerStateTransition; //玩家特有的轉換條件
        private PlayerCharacter _player;

        internal override void OnAwake()
        {
            base.OnAwake();
            _player = GetComponent<PlayerCharacter>();
            _characterStateTransition = new CharacterStateTransition(_character, _stateMachine);
            _playerStateTransition = new PlayerStateTransition(_player, this);
        }

        /// <summary> 載入Animator後，註冊轉換條件並開始執行狀態機 </summary>
        private IEnumerator Start()
        {
            yield return LoadAnimator();
            // Runs only after the animator data has loaded and before any state is created.
            _player.SetActionSpeed();
            #region State 註冊狀態
            // All states are created here, not in OnAwake, so none exists until the animator has
            // loaded.
            var deathState = new PlayerDeathState(_character);
            var readyState = new ReadyState(_character);
            var normalState = new PlayerNormalState(_character, _player);
            // Dash is entered from normal and from the melee, ranged, hunter and talk states, and
            // always leaves back to normal on FinishAction; there is no transition from dash to
            // dash.
            var dashState = new PlayerDashState(_character, _player);
            var meleeAttackState = new PlayerMeleeAttackState(_character, _player);
            var rangerAttackState = new PlayerRangerAttackState(_character, _player);
            var hunterAttackState = new PlayerHunterAttackState(_character, _player);
            var talkState = new PlayerTalkState(_character, _player);
            var specialAttack1_State = new PlayerSpecialAttack1_State(_character, _player);
            var shieldState = new PlayerShield_State(_character, _player);
            var blockState = new PlayerBlock_State(_character, _player);
            #endregion
            #region Transition 註冊轉換條件
            //AnyState 任何狀態都會轉換
            _stateMachine.AddAnyTransition(deathState, _characterStateTransition.NoHealth, false);

            //如果到達準備位置，進入正常狀態
            _stateMachine.AddTransition(readyState, normalState, _characterStateTransition.ReachReadyPoint, true);

            //如果近戰攻擊結束動作，離開時會再次把角色還原
            _stateMachine.AddTransition(meleeAttackState, normalState, _playerStateTransition.FinishAction, false);

            //當達到衝刺條件，可轉換到Dash State
            _stateMachine.AddTransition(meleeAttackState, dashState, _playerStateTransition.CanDash, false);

            //衝刺結束動作，離開時會再次把角色還原
            _stateMachine.AddTransition(dashState, normalState, _playerStateTransition.FinishAction, false);

            //如果遠程攻擊結束動作，離開時會再次把角色還原
            _stateMachine.AddTransition(rangerAttackState, normalState, _playerStateTransition.FinishAction, false);

            //當達到衝刺條件，可轉換到Dash State
            _stateMachine.AddTransition(rangerAttackState, dashState, _playerStateTransition.CanDash, false);

            //如果捕獵者攻擊結束動作，離開時會再次把角色還原
            _stateMachine.AddTransition(hunterAttackState, normalState, _playerStateTransition.FinishAction, false);

            //當達到衝刺條件，可轉換到Dash State
            _stateMachine.AddTransition(hunterAttackState, dashState, _playerStateTransition.CanDash, false);

            //如果Talking結束動作，離開時會再次把角色還原
            _stateMachine.AddTransition(talkState, normalState, _playerStateTransition.FinishAction, false);

            //當達到衝刺條件，可轉換到Dash State
            _stateMachine.AddTransition(talkState, dashState, _playerStateTransition.CanDash, false);

            //如果必殺技需求滿足
            //技能結束要有Animation Event來轉換至Normal
            //技能不能衝刺
            _stateMachine.AddTransition(specialAttack1_State, normalState, _playerStateTransition.FinishAction, false);

            // Shield, like block below and the special attack above, has no dash transition, so it
            // can only end through FinishAction back to normal.
            _stateMachine.AddTransition(shieldState, normalState, _playerStateTransition.FinishAction, false);

            _stateMachine.AddTransition(blockState, normalState, _playerStateTransition.FinishAction, false);

            //當達到衝刺條件，可轉換到Dash State
            _stateMachine.AddTransition(normalState, dashState, _playerStateTransition.CanDash, false);

            //當達到攻擊條件，可轉換到近戰攻擊
            _stateMachine.AddTransition(normalState, meleeAttackState, _playerStateTransition.CanAttack1, false);

            //當達到攻擊條件，可轉換到遠程攻擊
            _stateMachine.AddTransition(normalState, rangerAttackState, _playerStateTransition.CanAttack2, false);

            //當達到攻擊條件，可轉換到捕獵者攻擊
            _stateMachine.AddTransition(normalState, hunterAttackState, _playerStateTransition.CanAttack3, false);

            //當達到對話條件，可轉換到玩家對話
            _stateMachine.AddTransition(normalState, talkState, _playerStateTransition.CanTalk, false);

            //當達到必殺技條件，可轉換到必殺技
            _stateMachine.AddTransition(normalState, specialAttack1_State, _playerStateTransition.TriggerSpecialAttack1, false);

            //當達到護盾條件，可轉換到護盾
            _stateMachine.AddTransition(normalState, shieldState, _playerStateTransition.TriggerShield, false);

            //當達到格擋條件，可轉換到格擋
            _stateMachine.AddTransition(normalState, blockState, _playerStateTransition.TriggerBlock, false);
            #endregion
            // The only way out of ready is ReachReadyPoint into normal, so no player action is
            // available until the character reaches that point; death, registered as an any-state
            // transition, is the exception.
            _stateMachine.SetState(readyState);
        }
    }
}
