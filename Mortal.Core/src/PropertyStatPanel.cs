using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    /// <summary>
    /// The attribute page of the status screen: the player's title, the stat panels under it, and
    /// an inner skills tab (tab 1) with the skill description.
    /// </summary>
    public class PropertyStatPanel : MonoBehaviour
    {
        [SerializeField] private Toggle[] _toggleButtons;
        [SerializeField] private Text _titleText;
        [SerializeField] private LevelStatInfoPanel _mentalInfo;
        [SerializeField] private TwoFormValuePanel _internalInfo;
        [SerializeField] private LoverInfoPanel _loverInfo;
        [SerializeField] private List<Toggle> _skillToggleList = new List<Toggle>();
        [SerializeField] private Text _skillDescText;
    }
}
