/*
 * Drives a warrior NPC's charge. On entry it raises speed, starts the run animation, stamps the
 * assault start time on the warrior and moves the character onto the dodge layer. Each update
 * moves it along the warrior's assault direction. On exit it undoes all three changes, and the
 * stamped time feeds the warrior's timeout check that ends the charge.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class AssaultState : State
    {
        private readonly NpcCharacter _character;
        private readonly WarriorNpc _warrior;
        /// <summary>
        /// Layer held before entry, put back in OnExit so the dodge layer lasts only for the
        /// charge.
        /// </summary>
        private int _originLayer;

        public AssaultState(NpcCharacter character, WarriorNpc warrior)
        {
            _character = character;
            _warrior = warrior;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.ActionProcessing = true;
            // Set before CurrentSpeed is read on the next line, so any effect of the increment on
            // that speed reaches the run animation multiplier.
            _character.Character.Movement.SpeedMultiplier.SetIncrement(0.3f);
            _character.Character.Animation.SetRunMultiplier(_character.Character.Movement.CurrentSpeed);
            _character.Character.Animation.SetRun(true);
            _warrior.SetInitialAssaultTime(Time.time);
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _character.Character.Animation.SetRun(false);
            _character.gameObject.layer = _originLayer;
        }

        public override void OnUpdate()
        {
            var origin = _character.transform.position;
            var direction = _warrior.AssaultDirection.normalized;
            // Anything within NearestDistance ahead replaces the heading: x is zeroed and z set to
            // 1, so a heading of (1,0,0) with a hit becomes (0,0,1), stepping forward instead of
            // pushing into the obstacle.
            if (Physics.Raycast(origin, direction, out var hit, _character.NearestDistance))
            {
                direction.z = 1f;
                direction.x = 0f;
            }
            _character.Character.Movement.Move(direction);
        }
    }
}
