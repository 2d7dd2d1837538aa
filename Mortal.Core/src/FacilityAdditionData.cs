/*
 * Conditional bonus for a facility: while its flag state is above zero, it adds a flat income, an
 * income rate and extra stat modifications.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施追加", fileName = "FacilityAdditionData")]
    public class FacilityAdditionData : ScriptableObject
    {
        [SerializeField, Label("啟用旗標")] private FlagData _flag;
        [SerializeField, Label("新增收益")] private int _income;
        /// <summary>
        /// Summed with the rates of other active additions as a fraction, so 0.1 means plus ten
        /// percent in FacilityItemData.GetTotalIncome.
        /// </summary>
        [SerializeField, Label("調整收益百分比")] private float _rateIncome;
        [SerializeField, Label("數值調整")] private FacilityModifyItem[] _data;
        [SerializeField] private string _note = "";

        public int Income => _income;
        public float RateIncome => _rateIncome;
        public FacilityModifyItem[] ModifyItem => _data;

        public bool IsActive()
        {
            return _flag.State > 0;
        }

    }
}
