/*
 * Drives a weapon's Animator through cached parameter and state hashes. Awake caches the Animator
 * on this object, so the setters need Awake to have run. SetNormalSpeed and SetLevel write the
 * NormalSpeed float and the Level integer, and PlayDestroy jumps straight to the Destroy state.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponAnimation : MonoBehaviour
    {
        private readonly int _normalState = Animator.StringToHash("Normal");
        private readonly int _destroyState = Animator.StringToHash("Destroy");
        private readonly int _normalSpeedMutipier = Animator.StringToHash("NormalSpeed");
        private readonly int _level = Animator.StringToHash("Level");
        private readonly int _speed = Animator.StringToHash("Speed");
        private Animator _animator;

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
            _animator.Play(_destroyState);
        }
    }
}
