/*
 * Forwards animation events to the battle skill controller. Intro, attack and the two action
 * events each start the matching controller coroutine on this component. Exit is called directly.
 * Sound events play their key through the sound manager only when an instance exists.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class BattleSkillAnimation : MonoBehaviour
    {
        [SerializeField]
        private BattleSkillController _controller;

        public void IntroEvent()
        {
            // The coroutine runs on this MonoBehaviour rather than on the controller, so disabling
            // this GameObject also halts the skill step.
            StartCoroutine(_controller.Intro());
        }

        public void AttackEvent()
        {
            StartCoroutine(_controller.Attack());
        }

        public void ActionEvent1()
        {
            StartCoroutine(_controller.Action1());
        }

        public void ActionEvent2()
        {
            StartCoroutine(_controller.Action2());
        }

        public void ExitEvent()
        {
            _controller.Exit();
        }

        public void PlaySound(SoundData data)
        {
            SoundManager.Instance?.PlaySound(data.Key);
        }
    }
}
