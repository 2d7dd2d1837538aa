/*
 * Scene-level singleton that starts a test combat by key and sets Title as the scene to go to
 * next.
 */
namespace Mortal.Core
{
    using UnityEngine;

    public class TestCombatManager : MonoBehaviour
    {
        public static TestCombatManager Instance { get; private set; }

        private void Awake()
        {
            // The last Awake wins, and Instance is never cleared.
            TestCombatManager.Instance = this;
        }

        public void TestCombat(string key)
        {
            // The key and the next scene are stored before Combat loads.
            PlayerStatManagerData.Instance.SetSceneKey(key);
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadNewScene("Combat");
        }
    }
}
