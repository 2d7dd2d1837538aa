/*
 * Button handler that loads the DeadEnd scene through SceneController.
 */
namespace Mortal.Core
{
    using UnityEngine;

    public class GameDeadButton : MonoBehaviour
    {
        public void Next()
        {
            SceneController.Instance.LoadNewScene("DeadEnd");
        }
    }
}
