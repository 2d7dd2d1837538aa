// Stands in for Fungus's dialogs: SayDialog (writes a character's name and line, waiting for the DialogInput on the
// same object when asked to), MenuDialog (its child Buttons are the option buttons: hidden at start, shown one by one
// by AddOption, hidden again when one is chosen), DialogInput, TextAdapter, StringSubstituter and LuaEnvironment.
// There is no flowchart, writer animation, voice-over or fade here.
using System;
using System.Collections;
using MoonSharp.Interpreter;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    public class SayDialog : MonoBehaviour
    {
        [SerializeField] protected GameObject nameTextGO;
        [SerializeField] protected GameObject storyTextGO;

        protected TextAdapter nameTextAdapter = new TextAdapter();
        protected TextAdapter storyTextAdapter = new TextAdapter();
        protected StringSubstituter stringSubstituter = new StringSubstituter();

        protected virtual void Awake()
        {
            nameTextAdapter.InitFromGameObject(nameTextGO);
            storyTextAdapter.InitFromGameObject(storyTextGO);
        }

        // null when the dialog has no name text.
        public virtual string NameText
        {
            get => nameTextAdapter.Text;
            set => nameTextAdapter.Text = value;
        }

        public virtual void SetCharacterName(string name, Color color)
        {
            if (NameText == null) return;
            NameText = stringSubstituter.SubstituteStrings(name);
            nameTextAdapter.SetTextColor(color);
        }

        // Writes the line (after the one before, unless clearPrevious); with waitForInput it then waits for the next
        // SetNextLineFlag of the DialogInput on this object (if it has one). onComplete runs at the end.
        public virtual IEnumerator DoSay(string text, bool clearPrevious, bool waitForInput, bool fadeWhenDone, bool stopVoiceover, bool waitForVO, AudioClip voiceOverClip, Action onComplete)
        {
            string line = stringSubstituter.SubstituteStrings(text);
            storyTextAdapter.Text = clearPrevious ? line : storyTextAdapter.Text + line;
            DialogInput input = GetComponent<DialogInput>();
            if (waitForInput && input != null)
            {
                input.nextLineFlag = false;
                while (!input.nextLineFlag) yield return null;
                input.nextLineFlag = false;
            }
            onComplete?.Invoke();
        }
    }

    public class MenuDialog : MonoBehaviour
    {
        protected Button[] cachedButtons;

        protected virtual void Awake()
        {
            cachedButtons = GetComponentsInChildren<Button>(true);
            HideOptions();
        }

        protected virtual void OnEnable() { }

        // Shows the next hidden option button with this text; choosing it hides the options and the dialog, then
        // runs the callback. False when every button is in use.
        public virtual bool AddOption(string text, bool interactable, LuaEnvironment luaEnv, Closure callBack)
        {
            foreach (Button button in cachedButtons)
            {
                if (button.gameObject.activeSelf) continue;
                button.gameObject.SetActive(true);
                button.interactable = interactable;
                var label = new TextAdapter();
                label.InitFromGameObject(button.gameObject, true);
                label.Text = text;
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    HideOptions();
                    gameObject.SetActive(false);
                    callBack?.Call();
                });
                return true;
            }
            return false;
        }

        void HideOptions()
        {
            foreach (Button button in cachedButtons) button.gameObject.SetActive(false);
        }
    }

    // The input that moves a say dialog on to its next line.
    public class DialogInput : MonoBehaviour
    {
        internal bool nextLineFlag;

        public virtual void SetNextLineFlag() => nextLineFlag = true;
    }

    // Reads and writes the text of a UI Text or TextMeshPro component on a GameObject.
    public class TextAdapter
    {
        Text text;
        TMP_Text tmpText;

        public void InitFromGameObject(GameObject go, bool includeChildren = false)
        {
            text = null;
            tmpText = null;
            if (go == null) return;
            text = includeChildren ? go.GetComponentInChildren<Text>(true) : go.GetComponent<Text>();
            if (text == null) tmpText = includeChildren ? go.GetComponentInChildren<TMP_Text>(true) : go.GetComponent<TMP_Text>();
        }

        // null when there is no text component.
        public string Text
        {
            get => text != null ? text.text : tmpText != null ? tmpText.text : null;
            set
            {
                if (text != null) text.text = value;
                else if (tmpText != null) tmpText.text = value;
            }
        }

        public void SetTextColor(Color textColor)
        {
            if (text != null) text.color = textColor;
            else if (tmpText != null) tmpText.color = textColor;
        }
    }

    // Replaces the {$variable} keys of a text with the values of the flowchart variables; there are no flowcharts
    // here, so a text keeps its keys.
    public class StringSubstituter
    {
        public virtual string SubstituteStrings(string input) => input;
    }

    // The Lua environment a menu option's callback runs in; the callback is a MoonSharp closure that runs itself.
    public class LuaEnvironment : MonoBehaviour { }
}
