/*
 * Works out how a direct skill assignment to one of four battle slots (1 to 4) should end up, and
 * which slots need to be written back afterwards. BuildDesiredSlotSnapshot computes the target
 * layout: the assigned key goes into the target slot, and any other slot holding the same key is
 * emptied. ShouldAssignTargetSlot and ShouldRestoreSlot then compare before and after keys slot by
 * slot. All keys go through AccessibleText.Clean before any comparison, so keys that differ only
 * in what Clean removes count as equal. Slot text such as "技能槽 Q" or "技能槽 1" resolves to a slot
 * index through ResolveTargetSlotIndex.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class RealtimeBattleSkillAssignment
    {
        /// <summary>
        /// Only non-target slots can need restoring. A slot that used to hold the assigned key and
        /// is now empty is left alone, because that is the expected duplicate clear. For example,
        /// before "A", after "" and assigned "A" gives false, while before "B" and after "" gives
        /// true.
        /// </summary>
        public static bool ShouldRestoreSlot(
            int slotIndex,
            int targetSlotIndex,
            string beforeKey,
            string afterKey,
            string assignedKey)
        {
            if (slotIndex == targetSlotIndex)
            {
                return false;
            }

            string before = AccessibleText.Clean(beforeKey);
            string after = AccessibleText.Clean(afterKey);
            string assigned = AccessibleText.Clean(assignedKey);
            if (before == assigned && after.Length == 0)
            {
                return false;
            }

            return before != after;
        }

        public static bool ShouldAssignTargetSlot(string beforeKey, string assignedKey)
        {
            string assigned = AccessibleText.Clean(assignedKey);
            // An empty assigned key never triggers an assignment, and neither does a target that
            // already holds that key.
            return assigned.Length > 0 && AccessibleText.Clean(beforeKey) != assigned;
        }

        /// <summary>
        /// Returns an array indexed 1 to 4, with index 0 left null. It returns null when before has
        /// fewer than five entries, the target is outside 1 to 4, or the assigned key cleans to
        /// empty. Example: before [_, "A", "B", "A", ""], target 4 and assigned "A" gives [null,
        /// "", "B", "", "A"], with duplicateClearedSlots set to 2.
        /// </summary>
        public static string[] BuildDesiredSlotSnapshot(string[] before, int targetSlotIndex, string assignedKey, out int duplicateClearedSlots)
        {
            // The out value is set before the early return, so callers see 0 when the result is
            // null.
            duplicateClearedSlots = 0;
            string assigned = AccessibleText.Clean(assignedKey);
            if (before == null || before.Length < 5 || targetSlotIndex < 1 || targetSlotIndex > 4 || assigned.Length == 0)
            {
                return null;
            }

            string[] desired = new string[5];
            for (int i = 1; i <= 4; i++)
            {
                string key = AccessibleText.Clean(before[i]);
                if (i == targetSlotIndex)
                {
                    key = assigned;
                }
                else if (key == assigned)
                {
                    key = string.Empty;
                    duplicateClearedSlots++;
                }

                desired[i] = key;
            }

            return desired;
        }

        /// <summary>
        /// An empty key after cleaning means the restored slot holds no skill, so its button data
        /// is cleared as well.
        /// </summary>
        public static bool ShouldClearButtonDataWhenRestoringSlot(string key)
        {
            return AccessibleText.Clean(key).Length == 0;
        }

        /// <summary>
        /// These three methods return fixed answers, so callers branch on a named rule and not on a
        /// bare literal.
        /// </summary>
        public static bool ShouldInvokeOriginalSlotToggleForAccessibleSelection()
        {
            return false;
        }

        public static bool ShouldSuppressNativeSkillPanelSubmitDuringDirectAssignment()
        {
            return true;
        }

        public static bool ShouldClearEventSelectionAfterAccessibleSkillSubmit()
        {
            return true;
        }

        /// <summary>
        /// The slot named in the text wins. If the text names no slot, the fallback is used only
        /// when it lies in 1 to 4; otherwise the result is 0, meaning no slot.
        /// </summary>
        public static int ResolveTargetSlotIndex(string slotText, int fallbackIndex)
        {
            int index = SlotIndexFromText(slotText);
            if (index >= 1 && index <= 4)
            {
                return index;
            }
            return fallbackIndex >= 1 && fallbackIndex <= 4 ? fallbackIndex : 0;
        }

        public static int SlotIndexFromText(string text)
        {
            // Upper-casing lets a lowercase letter match, so "技能槽 e" resolves to 3. The first
            // match wins: Q, W, E and R are tested before the digits 1 to 4, and each is tried
            // with and without a space.
            string clean = AccessibleText.Clean(text).ToUpperInvariant();
            if (clean.IndexOf("技能槽 Q", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽Q", StringComparison.Ordinal) >= 0)
            {
                return 1;
            }
            if (clean.IndexOf("技能槽 W", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽W", StringComparison.Ordinal) >= 0)
            {
                return 2;
            }
            if (clean.IndexOf("技能槽 E", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽E", StringComparison.Ordinal) >= 0)
            {
                return 3;
            }
            if (clean.IndexOf("技能槽 R", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽R", StringComparison.Ordinal) >= 0)
            {
                return 4;
            }
            if (clean.IndexOf("技能槽 1", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽1", StringComparison.Ordinal) >= 0)
            {
                return 1;
            }
            if (clean.IndexOf("技能槽 2", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽2", StringComparison.Ordinal) >= 0)
            {
                return 2;
            }
            if (clean.IndexOf("技能槽 3", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽3", StringComparison.Ordinal) >= 0)
            {
                return 3;
            }
            if (clean.IndexOf("技能槽 4", StringComparison.Ordinal) >= 0 || clean.IndexOf("技能槽4", StringComparison.Ordinal) >= 0)
            {
                return 4;
            }
            return 0;
        }
    }
}
