/*
 * Base class for weapon stat assets; subclasses index their level tables with _level. Setup sets
 * the level directly. UseUpgardeSetup refreshes the linked upgrade data and copies its current
 * level.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      //數值資料
      //武器種類功能不一樣，但等級資料結構相當類似
      //1. 距離
      //2. 持續時間
      //3. 速度
      //4. 大小

      //包含通用的數值資料與重設功能，最好都弄成可以動態置換的叫法
      //通常是綁訂各種等級概念的資料結構，此資料不一定是內力設定

      public abstract class WeaponStatData : ScriptableObject {
            [SerializeField, Label("目前武器等級")] protected int _level = 0;
            [SerializeField, Label("暗器開發資料")] private Core.UpgradeItemData _upgradeData = null;
            public int Level => _level;
            
            //設定武器等級
            public void Setup(int level) {
                  _level = level;
            }
            //啟用公式，與公式綁定
            public void UseUpgardeSetup () {
                  // UpdateStatus runs before CurrentLevel is read, and _upgradeData must be
                  // assigned in the asset.
                  _upgradeData.UpdateStatus ();
                  _level = _upgradeData.CurrentLevel;
            }
      }
}
