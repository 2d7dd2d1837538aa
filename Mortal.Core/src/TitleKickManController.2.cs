/*
 * Hides its own GameObject on Awake, so it stays inactive until other code enables it.
 * TriggerHugeEightDie plays the "Kicked" state on the assigned animator.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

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
