/*
 * One library entry: display text, a picture, a counter that LibrarySystem saves and restores, and
 * award stat items that run on demand. In code, the counter on the asset changes only through
 * Reset, Set and Add.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 講經堂每一個項目相關資料
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/講經堂/項目")]
    public class LibraryItemData : ScriptableObject
    {
        [SerializeField, Label("開發備註")] private string _devNote = "";
        [SerializeField, Label("標題")] private string _title = "";
        [SerializeField, Label("描述"), TextArea] private string _desc = "";
        [SerializeField, Label("圖片"), ShowAssetPreview(64, 64)] private Sprite _picture = default;
        [SerializeField, Label("次數")] private int _count = 0;
        [SerializeField] private LibraryAwardStatItem[] _awardStatItems = default;

        public string Title => _title;
        public string Desc => _desc;
        public Sprite Picture => _picture;
        public int Count => _count;

        public LibraryAwardStatItem[] AwardStatItems => _awardStatItems;

        public void Reset()
        {
            _count = 0;
        }

        public void Set(int count)
        {
            _count = count;
        }

        public void Add()
        {
            _count++;
        }

        /// <summary>
        /// Runs every award item in array order. Count is not checked here, so callers decide when
        /// an award applies.
        /// </summary>
        public void ExecuteAward()
        {
            foreach (var item in _awardStatItems)
            {
                item.Execute();
            }
        }

        /// <summary>
        /// All three keys come from the asset name. An asset named A01 gives Library/Title/A01,
        /// Library/Desc/A01 and Library/Award/A01.
        /// </summary>
        public string GetTitleKey() => "Library/Title/" + name;
        public string GetDescKey() => "Library/Desc/" + name;
        public string GetAwardKey() => "Library/Award/" + name;
    }
}
