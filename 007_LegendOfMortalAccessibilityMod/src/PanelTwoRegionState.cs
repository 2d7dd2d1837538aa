/*
 * Tracks which panel section is focused, which one is active, and whether input is in the right
 * region. Focusing a section does not make it active. ActivateFocused makes it active and returns
 * input to the left region.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class PanelTwoRegionState
    {
        public string FocusedSection { get; private set; }
        public string ActiveSection { get; private set; }
        public bool RightRegion { get; private set; }

        public PanelTwoRegionState(string initialSection)
        {
            FocusedSection = initialSection;
            ActiveSection = initialSection;
        }

        public void Focus(string section)
        {
            // A null or empty section is ignored, and the previous focus stays.
            if (!string.IsNullOrEmpty(section))
            {
                FocusedSection = section;
            }
        }

        public void ActivateFocused()
        {
            ActiveSection = FocusedSection;
            RightRegion = false;
        }

        public void EnterRight()
        {
            // The right region can only be entered for the active section. A section that is
            // focused but not yet activated keeps input on the left.
            if (FocusedSection == ActiveSection)
            {
                RightRegion = true;
            }
        }

        public void EnterLeft()
        {
            RightRegion = false;
        }

        public void Reset(string section)
        {
            FocusedSection = section;
            ActiveSection = section;
            RightRegion = false;
        }
    }
}
