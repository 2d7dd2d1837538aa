/*
 * Button callback that asks SceneController to load the title scene.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TitleButton : MonoBehaviour
    {
        public void GoToTitle()
        {
            SceneController.Instance.LoadTitle();
        }
    }

}
