namespace Mortal.Core
{
    /// <summary>
    /// 五數據對應屬性類別
    /// </summary>
    public enum GameStatPropertyType
    {
        /// <summary>
        /// 一般
        /// </summary>
        一般 = 0,
        /// <summary>
        /// 陰陽
        /// </summary>
        陰陽 = 1,
        /// <summary>
        /// 善惡
        /// </summary>
        善惡 = 2,
        /// <summary>
        /// 武功
        /// </summary>
        武功 = 3,
        /// <summary>
        /// 9 and 99 sit outside the stat groups 0 to 3 and mark hidden stats or no property.
        /// </summary>
        隱藏 = 9,
        無 = 99
    }
}
