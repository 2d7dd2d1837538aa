/*
 * Writes the application version into the Text component on the same GameObject once, at Start.
 */
namespace Mortal.Core
{
    using UnityEngine;
    using UnityEngine.UI;
    public class AppVersionText : MonoBehaviour
    {
        private Text _text;

        private void Awake()
        {
            this._text = this.GetComponent<Text>();
        }

        private void Start()
        {
            this._text.text = Application.version;
        }
    }
}
