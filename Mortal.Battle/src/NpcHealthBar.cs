/*
 * Picks the health-bar sprite from the owning Entity's type: friend, enemy or neutral. It does
 * this only once, in Awake, so a later change of type does not update the bar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class NpcHealthBar : MonoBehaviour
    {
        [SerializeField] Image _foregroundImage;

        [SerializeField] Sprite _friendBar; 

        [SerializeField] Sprite _enemyBar;

        [SerializeField] Sprite _naturalBar;

        private Entity _entity;

        private void Awake()
        {
            // The Entity is read from this object or a parent and must exist there before
            // UpdateBarSprite runs.
            _entity = GetComponentInParent<Entity>();

            UpdateBarSprite();

        }

        private void UpdateBarSprite() 
        {
            switch (_entity.CurrentType)
            {
                case EntityType.Friend:
                    _foregroundImage.sprite = _friendBar;
                    break;

                case EntityType.Enemy: 
                    _foregroundImage.sprite = _enemyBar;
                    break;

                case EntityType.Neutral: 
                    _foregroundImage.sprite = _naturalBar;
                    break;

                // Any type other than the three listed falls back to the enemy sprite.
                default:
                    _foregroundImage.sprite = _enemyBar;
                    break;
            }
        }


    }
}
