/*
 * Debug button that jumps straight into a story. A click stores the configured script name in
 * player stats, then loads the story scene.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TestChapterButton : MonoBehaviour
    {
        [SerializeField]
        private string _script = string.Empty;

        private Button _button;

        private void Awake()
        {
            // Needs a Button on the same GameObject; the listener is attached once in Awake.
            this._button = this.GetComponent<Button>();
            this._button.onClick.AddListener(this.OnClick);
        }

        private void OnClick()
        {
            PlayerStatManagerData.Instance.SetStoryScript(this._script);
            SceneController.Instance.LoadStory();
        }
    }
}
