/*
 * Relays animation events to the serialized skill controller: the intro, attack and both action
 * events start its matching coroutines on this component, while the exit event calls its Exit
 * directly.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class BattleSkillAnimation : MonoBehaviour
    {
        [SerializeField]
        private BattleSkillController _controller;

        public void IntroEvent()
        {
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
            // Nothing plays when no sound manager instance exists.
            SoundManager.Instance?.PlaySound(data.Key);
        }
    }
}
