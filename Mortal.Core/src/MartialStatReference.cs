/*
 * Points at one game value chosen in the Inspector by _type and gives uniform read, write and
 * text-key access to it. Only the field matching _type is used by these methods; the others are
 * ignored. GetStat and GetValue return the referenced object or its current number, AddValue
 * changes it, and GetNameKey and GetConditionFormatKey build the name and condition text keys. The
 * four book collection types all share _bookCollection, so they differ only in the keys they
 * produce.
 */
using System;
using OBB.Framework.Data;
using OBB.Framework.Extensions;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class MartialStatReference
    {
        /// <summary>
        /// Defaults to 角色數值, so a fresh entry reads _stat until another type is picked.
        /// </summary>
        [SerializeField] private MartialLevelupStatType _type = MartialLevelupStatType.角色數值;

        [SerializeField] private GameStat _stat;

        [SerializeField] private RelationshipStat _relationship;

        [SerializeField] private Book _book;

        [SerializeField] private Misc _misc;

        [SerializeField] private SpecialItem _specialItem;

        [SerializeField] private PlayerTalentData _talent;
        
        [SerializeField] private BookDataCollection _bookCollection;


        public MartialLevelupStatType StatType => _type;

        /// <summary>
        /// True only for a 角色數值 entry whose stat has property type 武功; the &amp;&amp; keeps _stat
        /// from being read for any other type.
        /// </summary>
        public bool IsMartialStat()
        {
            return _type == MartialLevelupStatType.角色數值 && _stat.PropertyType == GameStatPropertyType.武功;
        }

        /// <summary>
        /// Same test as IsMartialStat, but for property type 隱藏.
        /// </summary>
        public bool IsHiddenStat()
        {
            return _type == MartialLevelupStatType.角色數值 && _stat.PropertyType == GameStatPropertyType.隱藏;
        }

        /// <summary>
        /// Returns the referenced object as IGameStat, or null for a type not listed.
        /// </summary>
        public IGameStat GetStat()
        {
            return _type switch
            {
                MartialLevelupStatType.角色數值 => _stat,
                MartialLevelupStatType.好感度 => _relationship,
                MartialLevelupStatType.書籍 => _book,
                MartialLevelupStatType.貴重品 => _specialItem,
                MartialLevelupStatType.雜物 => _misc,
                MartialLevelupStatType.天賦 => _talent,
                MartialLevelupStatType.儒學秘笈 => _bookCollection,
                MartialLevelupStatType.道學秘笈 => _bookCollection,
                MartialLevelupStatType.釋學秘笈 => _bookCollection,
                MartialLevelupStatType.形意拳秘笈 => _bookCollection,
                _ => null
            };
        }

        /// <summary>
        /// Reads the current number from whichever object GetStat would return: FinalValue for
        /// stats, Value for relationships, counts for items, Level for talents and GetMaxLevelCount
        /// for book collections; an unlisted type gives 0.
        /// </summary>
        public int GetValue()
        {
            return _type switch
            {
                MartialLevelupStatType.角色數值 => _stat.FinalValue,
                MartialLevelupStatType.好感度 => _relationship.Value,
                MartialLevelupStatType.書籍 => _book.CurrentCount,
                MartialLevelupStatType.貴重品 => _specialItem.CurrentCount,
                MartialLevelupStatType.雜物 => _misc.CurrentCount,
                MartialLevelupStatType.天賦 => _talent.Level,
                MartialLevelupStatType.儒學秘笈 => _bookCollection.GetMaxLevelCount(),
                MartialLevelupStatType.道學秘笈 => _bookCollection.GetMaxLevelCount(),
                MartialLevelupStatType.釋學秘笈 => _bookCollection.GetMaxLevelCount(),
                MartialLevelupStatType.形意拳秘笈 => _bookCollection.GetMaxLevelCount(),
                _ => 0
            };
        }

        /// <summary>
        /// Changes only the six single-object types; the four book collection types and any other
        /// value leave everything unchanged. For 角色數值 the stat's AddValue is called with true as
        /// its second argument.
        /// </summary>
        public void AddValue(int value)
        {
            switch (_type)
            {
                case MartialLevelupStatType.角色數值:
                    _stat.AddValue(value, true);
                    break;
                case MartialLevelupStatType.好感度:
                    _relationship.AddValue(value);
                    break;
                case MartialLevelupStatType.書籍:
                    _book.AddCount(value);
                    break;
                case MartialLevelupStatType.貴重品:
                    _specialItem.AddCount(value);
                    break;
                case MartialLevelupStatType.雜物:
                    _misc.AddCount(value);
                    break;
                case MartialLevelupStatType.天賦:
                    _talent.AddLevel(value);
                    break;
            }
        }

        /// <summary>
        /// Builds a text key from a fixed prefix and the target's id or type string, for example a
        /// book with Id abc gives Book/Name/abc; the book collection types use fixed keys and an
        /// unknown type gives an empty string.
        /// </summary>
        public string GetNameKey()
        {
            switch (_type)
            {
                case MartialLevelupStatType.角色數值:
                    return "PlayerStat/" + _stat.StatType.GetStringValue();
                case MartialLevelupStatType.好感度:
                    return "Character/" + _relationship.Type.GetStringValue();
                case MartialLevelupStatType.書籍:
                    return "Book/Name/" + _book.Id;
                case MartialLevelupStatType.貴重品:
                    return "Special/Name/" + _specialItem.Id;
                case MartialLevelupStatType.雜物:
                    return "Misc/Name/" + _misc.Id;
                case MartialLevelupStatType.天賦:
                    return "PlayerTalent/Name/" + _talent.Id;
                case MartialLevelupStatType.儒學秘笈:
                    return $"PlayerStat/confucianism";
                case MartialLevelupStatType.道學秘笈:
                    return $"PlayerStat/taoism";
                case MartialLevelupStatType.釋學秘笈:
                    return $"PlayerStat/buddhism";
                case MartialLevelupStatType.形意拳秘笈:
                    return $"PlayerStat/xingyi";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns a fixed condition key per type, independent of which object is referenced; an
        /// unknown type gives an empty string.
        /// </summary>
        public string GetConditionFormatKey()
        {
            switch (_type)
            {
                case MartialLevelupStatType.角色數值:
                    return "MartialCondition/Stat";
                case MartialLevelupStatType.好感度:
                    return "MartialCondition/Charater";
                case MartialLevelupStatType.書籍:
                    return "MartialCondition/Book";
                case MartialLevelupStatType.貴重品:
                    return "MartialCondition/Special";
                case MartialLevelupStatType.雜物:
                    return "MartialCondition/Misc";
                case MartialLevelupStatType.儒學秘笈:
                    return "MartialCondition/Confucianism";
                case MartialLevelupStatType.道學秘笈:
                    return "MartialCondition/Taoism";
                case MartialLevelupStatType.釋學秘笈:
                    return "MartialCondition/Buddhism";
                case MartialLevelupStatType.形意拳秘笈:
                    return "MartialCondition/Xingyi";
                case MartialLevelupStatType.天賦:
                    return "MartialCondition/Talent";
                default:
                    return "";
            }
        }
    }
}
