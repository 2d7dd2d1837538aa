namespace Mortal.Core
{
    /// <summary>
    /// The load screen's first row: a save-slot row that follows the slot last played
    /// (SaveSystem.CurrentSlot). Before any slot was played it keeps the slot set in the inspector.
    /// </summary>
    public class RecentSaveSlotPanel : LoadSlotPanel
    {
        public new void Setup()
        {
            if (int.TryParse(SaveSystem.Instance.CurrentSlot, out int slot))
            {
                SetSlot(slot);
            }
            base.Setup();
        }
    }
}
