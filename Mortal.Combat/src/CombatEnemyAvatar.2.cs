using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 角色立繪定義 </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/敵人立繪")]
    public class CombatEnemyAvatar : ScriptableObject
    {
        /// <summary> 正常 </summary>
        public string NormalKey;

        /// <summary> 攻擊 </summary>
        public string AttackKey;

        /// <summary> 受傷 </summary>
        public string HurtKey;

        /// <summary> 防禦 </summary>
        public string DefenceKey;
    }
}
