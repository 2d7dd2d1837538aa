/*
 * Player talk action: entry marks an action in progress, plays the talk animation and effect and
 * opens transitions, and exit resets the controller's talk press.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerTalkState : State
    {
        private Character _character;
        private readonly PlayerCharacter _player;

        public PlayerTalkState(Character character, PlayerCharacter player)
        {
            _character = character;
            _player = player;
        }

        public override void OnEnter()
        {
            // Keeps FinishAction false, which blocks further attack and talk checks while the flag
            // stays set.
            _player.ActionProcessing = true;
            _character.Animation.TriggerTalk();
            _player.PlayTalkVFX();
            CanTransition = true;
        }

        public override void OnExit()
        {
            _player.Controller.SetPressTalk(false);
        }
    }
}
