namespace LegendOfMortalAccessibilityMod
{
    // Delete only applies to occupied save slots.
    internal static class LoadGameDeletePolicy
    {
        /// <summary>
        /// Both conditions are required: the slot must be exactly this type and must hold a save.
        /// </summary>
        public static bool ShouldDeleteSelectedSlot(string selectedSlotTypeName, bool isEmpty)
        {
            return selectedSlotTypeName == "Mortal.Core.LoadSlotPanel" && !isEmpty;
        }
    }
}
