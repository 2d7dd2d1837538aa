/*
 * Base class for weapon effect assets. It stores the level that subclasses use to index their stat
 * tables. Setup takes that level from _defaultLevel, or from the rounded summary of a stat
 * conversion collection when one is assigned.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle {
      //武器的效果可以有不同的獲得方式，所以給予他們通用的資料來源
      public abstract class WeaponEffectStatData : ScriptableObject {
            [SerializeField, Label("等級轉換數值")] private Core.StatConvertCollectionData _levelCollectionData = null;
            [SerializeField, Label("預設等級")] private int _defaultLevel = 0;
            [SerializeField, Label("目前等級")] protected int _level = 0;
            public abstract WeaponEffectType Type { get; }
            public abstract WeaponEffectStat CurrentStat { get; }

			public int Level => _level;

            //設定武器等級
            public void Setup () {
                  //關閉等級轉換
                  if(_levelCollectionData == null) {
                        _level = _defaultLevel;
                        return;
                  }
                  //取得等級總結
                  var summaryLevel = Mathf.RoundToInt(_levelCollectionData.GetSummary());
                  _level = summaryLevel;
            }
      }
}
