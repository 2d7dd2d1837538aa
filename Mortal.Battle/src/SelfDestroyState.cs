/*
 * Drives an NPC in a straight run at a fixed spot, then triggers its self-destruct. OnEnter calls
 * NotFlee, makes the character untargetable, puts it on the transition layer, sets its speed and
 * run animation, and saves the target's current position. OnUpdate then steps toward that saved
 * point each frame and calls the hunter's SelfDestroy once the NPC is within one unit of it.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class SelfDestroyState : State
    {
        #region property
        #endregion

        #region field
        private readonly NpcCharacter _character;
        private readonly HunterNpc _hunter; 
        /// <summary>
        /// Set once in OnEnter, so the NPC heads for where the target stood on entry, not where it
        /// has moved since.
        /// </summary>
        private Vector3 _target;
        #endregion

        #region constructor
        public SelfDestroyState(NpcCharacter character, HunterNpc hunter)
        {
            _character = character;
            _hunter = hunter;
        }
        #endregion

        #region public method
        #endregion

        #region override method
        public override void OnEnter()
        {
            _character.NotFlee();
            _character.Character.Entity.CanTargeted = false;
            CanTransition = true;
            _character.gameObject.layer = LayersConfig.Transition;
            _character.Character.Movement.SpeedMultiplier.SetIncrement(1);
            _target = _character.CurrentTarget.position;
            _character.Character.Animation.SetRunMultiplier(_character.Character.Movement.CurrentSpeed);
            _character.Character.Animation.SetRun(true);
        }
        public override void OnUpdate()
        {
            Vector3 current = _character.transform.position;
            Vector3 direction = Vector3.Normalize(_target - current);
            
            _character.Character.Movement.Move(direction, true);
            
            if (Vector3.Distance(_target, current) <= 1)
            {
                _hunter.SelfDestroy();
            }
        }
        #endregion

        #region private method
        #endregion


    }
}
