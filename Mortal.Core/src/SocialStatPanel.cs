using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// The relationships page of the status screen: the chosen character's title, name, affinity
    /// level and the intro page picked by the info buttons (1-based).
    /// </summary>
    public class SocialStatPanel : MonoBehaviour
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _introText;
        [SerializeField] private Text _levelText;
        [SerializeField] private Toggle[] _infoButtons;

        private int _currentInfoIndex = 1;
    }
}
