/*
 * Numbers the factions in blocks of thousands, from the 2000s to the 9000s, with 無 as the only
 * value below them.
 */
namespace Mortal.Core
{
    /// <summary>
    /// 派系編號類別
    /// </summary>
    public enum MartialFactionType
    {
        /// <summary>
        /// 無 at 0 is also the value an unassigned field of this type holds.
        /// </summary>
        無 = 0,
        唐門 = 2000,
        南宮 = 2001,
        上官 = 2002,
        丐幫 = 3001,
        飛石幫 = 3002,
        白鯊幫 = 3003,
        錦香宮 = 4001,
        千燈樓 = 4002,
        火炎山 = 4003,
        威武鏢局 = 5001,
        第一鏢局 = 5002,
        嵩山 = 6001,
        全真 = 6002,
        青城 = 6003,
        點蒼 = 6004,
        峨嵋 = 6005,
        崆峒 = 6006,
        泥教 = 7001,
        舊魔教 = 7002,
        陰曹 = 7003,
        儒家 = 8001,
        孤雲山派 = 8002,
        華山派 = 8003,
        老華山派 = 8004,
        薛家莊 = 9001,
        洛陽金刀 = 9002,
    }
}
