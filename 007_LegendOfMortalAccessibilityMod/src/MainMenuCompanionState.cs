/*
 * Keeps a cursor over fixed main-menu labels. Move returns the next label, or null at either end,
 * on an empty list, on direction zero, or after Submit; ActivateRootMenu resets the cursor to the
 * first label.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class MainMenuCompanionState
    {
        private readonly string[] _labels;
        private int _currentIndex;
        private bool _rootMenuActive;

        public MainMenuCompanionState(string[] labels)
        {
            _labels = labels ?? new string[0];
            _currentIndex = 0;
            _rootMenuActive = true;
        }

        public string Move(int direction)
        {
            if (!_rootMenuActive || _labels.Length == 0 || direction == 0) { return null; }
            // Only the sign of direction matters: -3 from index 2 moves to 1. There is no
            // wrap-around.
            int nextIndex = _currentIndex + (direction < 0 ? -1 : 1);
            if (nextIndex < 0 || nextIndex >= _labels.Length) { return null; }
            _currentIndex = nextIndex;
            return _labels[_currentIndex];
        }

        public void Submit()
        {
            _rootMenuActive = false;
        }

        public void ActivateRootMenu()
        {
            _rootMenuActive = true;
            _currentIndex = 0;
        }
    }
}
