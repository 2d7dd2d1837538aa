/*
 * Describes an optional bonus for a facility. It applies only while its flag state is above zero,
 * and adds flat income, an income rate and stat modifications.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施追加", fileName = "FacilityAdditionData")]
    public class FacilityAdditionData : ScriptableObject
    {
        [SerializeField] private string _note = "";

        [SerializeField] [Label("啟用旗標")] private FlagData _flag;

        [SerializeField] [Label("新增收益")] private int _income;

        /// <summary>
        /// FacilityItemData sums this with the rates of other active additions into a multiplier of
        /// 1 plus the total, so 0.1 means ten percent more income.
        /// </summary>
        [SerializeField] [Label("調整收益百分比")] private float _rateIncome;

        [SerializeField] [Label("數值調整")] private FacilityModifyItem[] _data;

        public int Income => _income;

        public float RateIncome => _rateIncome;

        public FacilityModifyItem[] ModifyItem => _data;

        public bool IsActive()
        {
            return _flag.State > 0;
        }
    }
}
