/*
 * Holds plain per-player records keyed by Id, each with a count or state, plus a serializable
 * mission entry edited in the Inspector.
 */
using System;

namespace Mortal.Core
{
    public class PlayerBookStat
    {
        public string Id { get; set; }

        public int Count { get; set; }
    }

    public class PlayerEventFlagStat
    {
        public string Id { get; set; }

        public int State { get; set; }
    }

    public class PlayerMiscStat
    {
        public string Id { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Unlike the other records here, this one is serializable and uses fields, so Unity stores it;
    /// it pairs a MissionData with a status key.
    /// </summary>
    [Serializable]
    public class PlayerMissionStat
    {
        [NaughtyAttributes.Label("任務編號")]
        [NaughtyAttributes.AllowNesting]
        public MissionData Mission;

        [NaughtyAttributes.Label("狀態編號")]
        [NaughtyAttributes.AllowNesting]
        public string Key;
    }
    
    public class PlayerSpecialItemStat
    {
        public string Id { get; set; }

        public int Count { get; set; }
    }
}
