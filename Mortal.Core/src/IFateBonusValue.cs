namespace Mortal.Core
{
    /// <summary>
    /// 命運加值介面
    /// </summary>
    public interface IFateBonusValue
    {
        /// <summary>
        /// 執行
        /// </summary>
        void ModifyExecute();

        /// <summary>
        /// 還原為預設值
        /// </summary>
        void ResetToDefault();

        /// <summary>
        /// 增加1點
        /// </summary>
        void AddPoint();

        /// <summary>
        /// 減少1點
        /// </summary>
        void MinusPoint();
    }
}
