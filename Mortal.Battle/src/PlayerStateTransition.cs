/*
 * Guard predicates for the player state machine that read input and spend mana. Each attack or
 * talk check fails while paused or while an action is running, and the dash check instead looks at
 * health and the dash flag. On success each Can* method deducts that action's cost before
 * returning true, so a true result has already charged mana. The Trigger* checks only read flags
 * that the shield, block and special states clear on exit.
 */
using UnityEngine;
namespace Mortal.Battle
{
    public class PlayerStateTransition
    {
        private readonly PlayerCharacter _character;
        private readonly PlayerStateMachine _stateMachine;

        public PlayerStateTransition(PlayerCharacter character, PlayerStateMachine stateMachine)
        {
            _character = character;
            _stateMachine = stateMachine;
        }

        public bool CanDash()
        {
            if (GameLevelManager.Instance.IsPause)
            { return false; }
            if (_character.Health.CurrentHealthPct <= 0)
            { return false; }
            // A dash in progress blocks another, because PlayerDashState keeps IsDash set until it
            // exits.
            if (_character.IsDash)
            { return false; }
            
            // The cost is read first but charged only after a press is seen.
            int cost = _character.CostDodge;
            var isDodgePressed = _character.Controller.DodgePressed();
            if (!isDodgePressed) { return false; }

            var dashDirection = _character.Controller.GetMoveInput();
            // With no move input the dash goes toward +x, so standing still gives (1,0,0).
            if (dashDirection == Vector3.zero) { dashDirection = new Vector3(1f, 0f, 0f); }
            _character.DashDirection = dashDirection;
            // Multiplying by -1 turns the cost into a negative change, so a cost of 20 gives
            // Modify(-20).
            _character.Mana.Modify(cost * (-1));
            _stateMachine.CanTransition(true);
            return true;
        }

        public bool CanAttack1()
        {
            int cost = _character.CostAttack1;
            // Both gates come before the button check, so mana is charged only when no action is
            // running, the game is unpaused and the button reads pressed.
            if (FinishAction() && !GameLevelManager.Instance.IsPause)
            {
                if (!_character.Controller.Attack1Pressed())
                { return false; }

                _character.Mana.Modify(cost * (-1));
                return true;
            }
            return false;
        }

        public bool CanAttack2()
        {
            int cost = _character.CostAttack2;
            // Same gating and charging as CanAttack1, for the second attack.
            if (FinishAction() && !GameLevelManager.Instance.IsPause)
            {
                if (!_character.Controller.Attack2Pressed())
                { return false; }

                _character.Mana.Modify(cost * (-1));
                return true;
            }
            return false;
        }

        public bool CanAttack3()
        {
            int cost = _character.CostAttack3;
            // Same gating and charging as CanAttack1, for the third attack.
            if (FinishAction() && !GameLevelManager.Instance.IsPause)
            {
                if (!_character.Controller.Attack3Pressed())
                { return false; }

                _character.Mana.Modify(cost * (-1));
                return true;
            }
            return false;
        }

        public bool CanTalk()
        {
            int cost = _character.CostTalk;
            // Talking also costs mana, charged on the same conditions as the attacks.
            if (FinishAction() && !GameLevelManager.Instance.IsPause)
            {
                if (!_character.Controller.TalkPressed())
                { return false; }

                _character.Mana.Modify(cost * (-1));
                return true;
            }
            return false;
        }

        public bool TriggerSpecialAttack1()
        {
            return _character.TriggerSpecialAttack1;
        }

        public bool TriggerShield()
        {
            return _character.TriggerShield;
        }

        /// <summary>
        /// Reads the flag that action states set on entry, so it is false while any action runs.
        /// </summary>
        public bool FinishAction()
        {
            return !_character.ActionProcessing;
        }

        public bool TriggerBlock()
        {
            return _character.TriggerBlock;
        }
    }
}
