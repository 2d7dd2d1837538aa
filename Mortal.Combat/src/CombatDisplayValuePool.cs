using Mortal.Core;

namespace Mortal.Combat
{
    /// <summary>
    /// CombatDisplayValue 的物件池，用來減少 UI 顯示數值時頻繁產生與銷毀物件的成本，提升效能。
    /// </summary>
    public class CombatDisplayValuePool : GenericObjectPool<CombatDisplayValue>
    {
    }
}
