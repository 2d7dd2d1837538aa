/*
 * Exposes inspector-assigned player stat data through a singleton; the first instance to wake
 * keeps the slot, and later instances leave it unchanged.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerStatManager : MonoBehaviour
    {
        [SerializeField]
        private PlayerStatData _playerStat;
        public PlayerStatData PlayerStat => _playerStat;
        public static PlayerStatManager Instance { get; private set; }

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
        }
    }
}
