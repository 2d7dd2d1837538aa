/*
 * An asset whose only content is an inspector-filled array of FateBonusSocialModel entries,
 * exposed read-only through List.
 */
namespace Mortal.Core
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/數值/繼承人際")]
    public class SocialBonusStatData : ScriptableObject
    {
        [SerializeField]
        private FateBonusSocialModel[] _list;
        public FateBonusSocialModel[] List => _list;
    }
}
