/*
 * Button handler that asks SceneController to load its next scene.
 */
namespace Mortal.Core
{
    using UnityEngine;

    public class GameOverButton : MonoBehaviour
    {
        public void Next()
        {
            SceneController.Instance.LoadNextScene();
        }
    }
}
