/*
 * Each frame copies the mental stat's FinalValue into the Animator's integer parameter "Mental",
 * so animator states follow that stat.
 */
using UnityEngine;
namespace Mortal.Core
{
    public class MentalHeartAnimation : MonoBehaviour
    {
        [SerializeField]
        private GameStat _mentalStat;
        private readonly int _mental = Animator.StringToHash("Mental");
        private Animator _animator;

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
