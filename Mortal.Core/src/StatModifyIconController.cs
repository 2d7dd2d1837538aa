using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// Shows the arrows of a stat change: value 1..3 lights that many up arrows, -1..-3 that many
    /// down arrows.
    /// </summary>
    public class StatModifyIconController : MonoBehaviour
    {
        [SerializeField] private GameObject[] _upIcons;
        [SerializeField] private GameObject[] _downIcons;

        public void PlayAnimation(int value)
        {
            for (int i = 0; i < _upIcons.Length; i++)
            {
                _upIcons[i].SetActive(i < value);
            }
            for (int i = 0; i < _downIcons.Length; i++)
            {
                _downIcons[i].SetActive(i < -value);
            }
        }
    }
}
