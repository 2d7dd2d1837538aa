using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// The in-game save screen; its confirm dialog asks before a slot is written.
    /// </summary>
    public class SaveGamePanel : MonoBehaviour
    {
        [SerializeField] private CommonPanel _confirmPanel;
    }
}
