/*
 * Each public method plays its SoundData's Key through SoundManager.Instance; an unassigned
 * SoundData makes that method silent instead of throwing.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// Hover and press sounds of a plain button.
    /// </summary>
    public class ButtonSoundController : MonoBehaviour
    {
        [SerializeField] private SoundData _hoverSoundData;
        [SerializeField] private SoundData _pressSoundData;

        public void PlayHoverSound()
        {
            if (_hoverSoundData != null)
            {
                SoundManager.Instance.PlaySound(_hoverSoundData.Key);
            }
        }

        public void PlayPressSound()
        {
            if (_pressSoundData != null)
            {
                SoundManager.Instance.PlaySound(_pressSoundData.Key);
            }
        }
    }
}
