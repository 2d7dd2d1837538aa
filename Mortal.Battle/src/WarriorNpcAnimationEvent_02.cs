/*
 * Relays animation events for the second warrior type: CharacterAttack1 and CharacterAttack2 raise
 * OnAttack1 and OnAttack2 for any subscriber.
 */
using System;

namespace Mortal.Battle
{
    public class WarriorNpcAnimationEvent_02 : CharacterAnimationEvent
    {
        #region property
        #endregion

        #region field
        /// <summary>
        /// The empty default delegate means raising an event with no subscribers does nothing
        /// instead of throwing.
        /// </summary>
        public event Action OnAttack1 = delegate { };
        public event Action OnAttack2 = delegate { };
        #endregion

        #region constructor
        #endregion

        #region public method
        public void CharacterAttack1()
        {
            OnAttack1();
        } 

        public void CharacterAttack2()
        {
            OnAttack2();
        } 
        #endregion

        #region override method
        #endregion

        #region private method
        #endregion
    }
}
