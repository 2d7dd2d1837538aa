/*
 * Two input schemes: KeyboradMouse is 0, which is also the default, and Gamepad is 1.
 */
namespace Mortal.Core
{
    public enum InputControlSchemeType
    {
        KeyboradMouse = 0,
        Gamepad = 1,
    }
}
