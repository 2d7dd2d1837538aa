/*
 * Exposes a serialized melee force value, 10 by default, through the IMeleeForceStat interface.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class MeleeForceStatController:MonoBehaviour, IMeleeForceStat
    {
        #region Property

        public float Force => _force;

        #endregion
        
        #region Serialize Field

        [SerializeField]
        private float _force = 10;

        #endregion
    }
}
