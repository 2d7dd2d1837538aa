/*
 * Picks the health bar sprite once, in Awake, from the parent entity's type; friend, enemy and
 * neutral each get their own sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class NpcHealthBar : MonoBehaviour
    {
        [SerializeField]private Image _foregroundImage;
        [SerializeField]private Sprite _friendBar;
        [SerializeField]private Sprite _enemyBar;
        [SerializeField]private Sprite _naturalBar;
        private Entity _entity;

        private void Awake()
        {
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
                // Any other entity type falls back to the enemy sprite, and the sprite is not
                // updated if the type changes later.
                default:
                    _foregroundImage.sprite = _enemyBar;
                    break;
            }
        }
    }
}
