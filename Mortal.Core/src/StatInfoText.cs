using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// A title and value line of the attribute page.
    /// </summary>
    public class StatInfoText : MonoBehaviour
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _valueText;
    }
}
