/*
 * Serializable inspector record that pairs a string key with an Animator and a duration, all
 * exposed through read-only properties.
 */
using UnityEngine;

namespace Mortal.Core
{
    [System.Serializable]
    public class AnimationItem
    {
        [SerializeField] private string _key = "";

        [SerializeField] private Animator _animator;

        [SerializeField] private float _duration = 1;

        public string Key => _key;

        public Animator Animator => _animator;

        public float Duration => _duration;
    }
}
