/*
 * Animation event hook that tells the credit panel its animation has ended.
 */
using UnityEngine;

namespace Mortal.Core
{
	public class CreditAnimationEvent : MonoBehaviour
	{
		[SerializeField] private CreditPanel _creditPanel = null;

		public void CreditEnd()
		{
			_creditPanel.SetPerformedAction(true);
		}
	}
}
