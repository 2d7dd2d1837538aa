namespace Mortal.Core
{
    /// <summary>
    /// Marks the assets a stat reference can point at: stats, relationships, talents and items.
    /// </summary>
    public interface IGameStat
    {
    }
}
