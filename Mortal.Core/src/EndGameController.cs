using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// An ending page: title and description in a fading canvas, then the title-screen button.
    /// </summary>
    public class EndGameController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _titleButtonCanvas;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _descText;
    }
}
