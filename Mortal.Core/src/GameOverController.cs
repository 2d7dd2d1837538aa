using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// The death page, in a vertical and a horizontal layout: title, description lines, and the
    /// reload and title-screen buttons that fade in last.
    /// </summary>
    public class GameOverController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _titleButtonCanvas;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _horizontalTitleText;
        [SerializeField] private Transform _descContainer;
        [SerializeField] private Transform _horizontalDescContainer;
        [SerializeField] private Button _reloadButton;
        [SerializeField] private Button _titleButton;
    }
}
