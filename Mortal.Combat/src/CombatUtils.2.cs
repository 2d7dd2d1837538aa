/*
 * Classifies combat action types as attacks.
 */
using Mortal.Core;
namespace Mortal.Combat
{
	public static class CombatUtils
	{
		/// <summary>
		/// Returns true for exactly six action types, 嘴砲, 捅人, 暗器 and 絕招1 to 絕招3, and false for
		/// every other type.
		/// </summary>
		public static bool IsAttackAction(CombatActionType type)
		{
			return type == CombatActionType.嘴砲
				|| type == CombatActionType.捅人
				|| type == CombatActionType.暗器
				|| type == CombatActionType.絕招1
				|| type == CombatActionType.絕招2
				|| type == CombatActionType.絕招3;
		}
	}
}
