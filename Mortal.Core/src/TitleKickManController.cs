/*
 * Component that hides its own game object on Awake and plays the Kicked state on an assigned
 * Animator when TriggerHugeEightDie is called.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TitleKickManController : MonoBehaviour
    {
        [SerializeField] private Animator _hugeEightAnimator;
        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void TriggerHugeEightDie()
        {
            _hugeEightAnimator.Play("Kicked");
        }
    }
}
