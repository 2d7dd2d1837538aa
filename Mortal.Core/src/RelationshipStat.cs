/*
 * Stores one character's relationship value, together with its default, a cap of _max and an
 * active flag, plus the sprites and avatar asset reference used to show that character. Reset puts
 * the value back to its default and turns the flag off.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/好感度/單一數值")]
    public class RelationshipStat : ScriptableObject, IGameStat
    {
        [SerializeField]
        [Label("角色")]
        RelationshipStatType _type = RelationshipStatType.掌門人;

        [SerializeField, Label("備註")]
        string _note;

        [SerializeField, Label("目前數值")]
        int _value;

        [SerializeField, Label("預設值"), MinValue(0), MaxValue(100)]
        int _default;

        [SerializeField, Label("最大值"), ReadOnly]
        int _max = 100;

        [SerializeField, Label("是否啟用")]
        bool _active;

        [SerializeField]
        [Label("小頭像"), ShowAssetPreview(64, 64)]
        Sprite _icon;

        [SerializeField]
        [Label("半身頭像"), ShowAssetPreview(64, 64)]
        Sprite _headIcon;

        [SerializeField]
        [Label("立繪"), ShowAssetPreview(64, 64)]
        Sprite _avatar;

        [SerializeField]
        [Label("立繪資源")]
        AssetReferenceCache<Sprite> _avatarReference = new AssetReferenceCache<Sprite>();

        public RelationshipStatType Type => _type;
        public int Value => _value;
        public bool Active => _active;
        public Sprite Icon => _icon;
        public Sprite HeadIcon => _headIcon;
        public Sprite Avatar => _avatar;
        public AssetReferenceCache<Sprite> AvatarReference => _avatarReference;
        /// <summary>
        /// Integer division buckets the value in tens: 57 gives 5, 9 gives 0 and the cap of 100
        /// gives 10.
        /// </summary>
        public int Level => Value / 10;

        public void Reset()
        {
            _value = _default;
            _active = false;
        }

        public void SetValue(int value)
        {
            // Stores the value as given, with no clamping, so unlike AddValue it can leave the 0
            // to _max range.
            _value = value;
        }

        public void AddValue(int value)
        {
            _value += value;
            // Clamping keeps the sum within 0 to _max: 95 plus 10 becomes 100, and 5 minus 20
            // becomes 0.
            _value = Mathf.Clamp(_value, 0, _max);
        }

        public void SetActive(bool active)
        {
            _active = active;
        }
    }
}
