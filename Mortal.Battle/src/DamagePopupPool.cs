/*
 * DamagePopup pool; on awake it sets the shared popup SortOrder to 1.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
	public class DamagePopupPool : GenericObjectPool<DamagePopup> {
		protected override void OnAwake () {
			DamagePopup.SortOrder = 1;
		}
	}

}
