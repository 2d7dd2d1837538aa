/*
 * Declares Setup, which takes a GameStat and an integer amount to add.
 */
namespace Mortal.Core
{
    /// <summary>
    /// 數據修正介面
    /// </summary>
    public interface IStatModification
    {
        void Setup(GameStat stat, int addValue);
    }
}
