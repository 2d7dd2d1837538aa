/*
 * Makes an NPC run off and disappear. Entry stops it being targeted, moves it to layer 8, fetches
 * a flee position, starts the flee animation and shows a dialog line for 2 seconds. Each update
 * heads straight for that position and removes the character once within 0.3 units on the ground
 * plane. Exit is empty, so the layer and targeting changes stay.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class FleeState : State
    {
        private static readonly int TransitionLayer = 8;
        private readonly NpcCharacter _npcCharacter;
        private Vector3 _fleePosition;
        private Character _character;

        public FleeState(NpcCharacter npcCharacter)
        {
            _npcCharacter = npcCharacter;
            _character = _npcCharacter.Character;
        }

        public override void OnEnter()
        {
            _npcCharacter.Character.Entity.CanTargeted = false;
            _npcCharacter.gameObject.layer = TransitionLayer;
            FindFleePosition();
            _character.Animation.SetRunMultiplier(_character.Movement.CurrentSpeed);
            _character.Animation.TriggerFlee();
            _npcCharacter.ShowDialog("快逃命阿！", 2f);
        }

        public override void OnExit()
        {
        }

        public override void OnUpdate()
        {
            var currentPosition = _npcCharacter.transform.position;
            if (currentPosition.DistanceIgnoreUpAxis(_fleePosition) <= 0.3f)
            {
                // Removal does not return, so the move below still runs in this same update.
                _npcCharacter.Character.Remove();
            }

            // Re-aimed every update from the current position, so drift off course is corrected.
            var direction = (_fleePosition - currentPosition).normalized;
            _character.Movement.Move(direction);
        }

        private void FindFleePosition()
        {
            _fleePosition = _npcCharacter.GetFleePosition();
        }
    }
}
