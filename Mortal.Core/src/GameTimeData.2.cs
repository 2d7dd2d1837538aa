/*
 * Wraps one GameTime value in an asset that is looked up by its asset name.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/遊戲時間")]
    public class GameTimeData : ScriptableObject
    {
        public GameTime GameTime;
    }
}
