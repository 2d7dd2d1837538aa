/*
 * Object pool for reusable combat display values.
 */
using Mortal.Core;
using UnityEngine;
namespace Mortal.Combat
{
	public class CombatDisplayValuePool : GenericObjectPool<CombatDisplayValue>
	{
	}
}
