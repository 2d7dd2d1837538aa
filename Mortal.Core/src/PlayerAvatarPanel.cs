/*
 * Picks the player avatar sprite each time the panel is enabled: _normal2 when the talent's level
 * is above 0, otherwise _normal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class PlayerAvatarPanel : MonoBehaviour
    {
        [SerializeField] private PlayerTalentData _talentData;
        [SerializeField] private Image _avatarImage;

        [SerializeField] private Sprite _normal;
        [SerializeField] private Sprite _normal2;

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
