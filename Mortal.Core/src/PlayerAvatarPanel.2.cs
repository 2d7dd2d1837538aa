/*
 * Picks the avatar sprite from a talent's level each time the panel is enabled: a level above 0
 * shows _normal2, otherwise _normal. It does not react to level changes while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class PlayerAvatarPanel : MonoBehaviour
    {
        [SerializeField]
        private PlayerTalentData _talentData;
        [SerializeField]
        private Image _avatarImage;
        [SerializeField]
        private Sprite _normal;
        [SerializeField]
        private Sprite _normal2;

        private void OnEnable()
        {
            if (_talentData.Level > 0)
            {
                _avatarImage.sprite = _normal2;
            }
            else
            {
                _avatarImage.sprite = _normal;
            }
        }
    }
}
