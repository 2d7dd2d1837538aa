/*
 * Test buttons that end combat through CombatManager.GameOver with a win or a loss; outside debug
 * builds the object removes itself on Start.
 */
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatResultTestButton : MonoBehaviour
    {
        private void Start()
        {
            if (!Debug.isDebugBuild)
            {
                // Hidden first because Destroy only takes effect at the end of the frame.
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }

        public void TestWin()
        {
            StartCoroutine(CombatManager.Instance.GameOver(true));
        }
        
        public void TestLose()
        {
            StartCoroutine(CombatManager.Instance.GameOver(false));
        }
    }
}
