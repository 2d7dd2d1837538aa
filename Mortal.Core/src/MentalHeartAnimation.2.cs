/*
 * Every frame, copies a stat's final value into this object's Animator as an integer parameter, so
 * animator transitions can track that stat.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class MentalHeartAnimation : MonoBehaviour
    {
        [SerializeField] private GameStat _mentalStat;
        private Animator _animator;
        
        /// <summary>
        /// Hashed once per instance, so Update skips string lookups.
        /// </summary>
        private readonly int _mental = Animator.StringToHash("Mental");
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            _animator.SetInteger(_mental, _mentalStat.FinalValue);
        }
    }
}
