/*
 * Exposes CreditEnd, which ends the wait in CreditPanel.Open the same way a cancel press does.
 */
using UnityEngine;

namespace Mortal.Core {
    public class CreditAnimationEvent : MonoBehaviour
    {
        [SerializeField] 
        private CreditPanel _creditPanel;

        public void CreditEnd()
        {
            _creditPanel.SetPerformedAction(true);
        }
    }
}
