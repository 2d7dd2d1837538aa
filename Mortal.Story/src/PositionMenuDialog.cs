using System;
using Fungus;
using Mortal.Core;
using MoonSharp.Interpreter;

namespace Mortal.Story
{
    /// <summary>
    /// The menu of places to go. An option's button fills its place content (its IMenuDialogOption)
    /// from the option text when it is added.
    /// </summary>
    public class PositionMenuDialog : MenuDialog
    {
        public override bool AddOption(string text, bool interactable, LuaEnvironment luaEnv, Closure callBack)
        {
            int index = Array.FindIndex(cachedButtons, b => !b.gameObject.activeSelf);
            bool added = base.AddOption(text, interactable, luaEnv, callBack);
            if (added && index >= 0)
            {
                cachedButtons[index].GetComponent<IMenuDialogOption>()?.UpdateContent();
            }

            return added;
        }
    }
}
