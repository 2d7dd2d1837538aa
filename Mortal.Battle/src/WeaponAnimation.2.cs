/*
 * Drives a weapon's Animator by hashing state and parameter names once, fetching the Animator in
 * Awake, and exposing setters for speed and level plus a direct jump to the destroy state.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponAnimation : MonoBehaviour 
    {
        //States
        private readonly int _normalState = Animator.StringToHash("Normal");
        private readonly int _destroyState = Animator.StringToHash("Destroy");
        //Parameters
        private readonly int _normalSpeedMutipier = Animator.StringToHash("NormalSpeed");
        private readonly int _level = Animator.StringToHash("Level");
        private readonly int _speed = Animator.StringToHash("Speed");

        private Animator _animator;
        
        /// <summary>
        /// Any setter called before Awake runs finds _animator null.
        /// </summary>
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void SetNormalSpeed(float value)
        {
            _animator.SetFloat(_normalSpeedMutipier, value);
        }

        public void SetLevel(int level)
        {
            _animator.SetInteger(_level, level);
        }

        public void PlayDestroy()
        {
            // Play switches state immediately, without a crossfade.
            _animator.Play(_destroyState);
        }
    }
}
