/*
 * Checks the system settings panel by keyboard and that its values persist across instances. Open
 * builds a SystemSettingPanel, gives each control a child Text holding its field name, runs one
 * frame and calls OnPanelOpen. The first panel skips the unusable auto-save toggle, turns brave
 * mode on, picks the second dialog size and saves. The test then destroys that panel and opens a
 * new one, which must read both values as saved.
 */
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsNavigatorSkipsAnUnusableToggleSetsBraveModeAndDialogSizeAndReadsBothAsSavedOnReopening()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Events();
                // The settings panel is given a LocalizationManager in the scene to use.
                new GameObject("Localization").AddComponent<LocalizationManager>();
                SystemSettingPanel Open()
                {
                    var settings = Make<SystemSettingPanel>(null);
                    // Creates a control of the requested type under the panel, labels it with the
                    // field name, and assigns it to that field.
                    T Control<T>(string field) where T : Selectable
                    {
                        T control = Make<T>(settings.transform);
                        Make<Text>(control.transform).text = field;
                        Set(settings, field, control);
                        return control;
                    }
                    foreach (string field in new[] { "_lang", "_resolution", "_gamepadIcon" }) Control<Dropdown>(field);
                    foreach (string field in new[] { "_manualDestiny", "_skipUnreadStory", "_readStoryColor", "_fullscreenToggle" }) Control<Toggle>(field);
                    foreach (string field in new[] { "_masterVolume", "_musicVolume", "_soundVolume" }) Control<Slider>(field);
                    // _autoSaveHome is unusable, so the navigator skips it.
                    Control<Toggle>("_autoSaveHome").interactable = false;
                    // Brave mode takes effect through SetBraveMode when the toggle changes.
                    Control<Toggle>("_braveMode").onValueChanged.AddListener(settings.SetBraveMode);
                    var sizes = new[] { Make<Toggle>(settings.transform), Make<Toggle>(settings.transform) };
                    var sizeGroup = Make<ToggleGroup>(settings.transform);
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        // The index is copied into a local because the for-loop variable is
                        // shared, and each listener must keep its own size.
                        int size = i;
                        Make<Text>(sizes[i].transform).text = i == 0 ? "标准" : "放大";
                        sizes[i].group = sizeGroup;
                        // Turning one toggle on in the group turns the other off; only the toggle
                        // being turned on calls SetDialogUISize.
                        sizes[i].onValueChanged.AddListener(on => { if (on) settings.SetDialogUISize(size); });
                    }
                    var resolutionButton = Make<TextButton>(null, "_text", new Text[0]);
                    resolutionButton.gameObject.AddComponent<Toggle>();
                    Set(settings, "_dialogUISizeToggle", sizes, "_resolutionButtonPrefab", resolutionButton.gameObject, "_resolutionToggleGroup", Make<ToggleGroup>(settings.transform),
                        "_langToggle", new Toggle[0], "_disableLangText", Make<Transform>(settings.transform).gameObject);
                    settings.gameObject.SetActive(true);
                    HostLoop.Step();
                    settings.OnPanelOpen();
                    return settings;
                }

                SystemSettingPanel first = Open();
                Press(Key.DownArrow);
                // Each toggle reads its label and then its on or off state.
                Assert.Equal("selection\t手动启动天命轮盘 已开启", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t可快转未读文字 已关闭", world.Event());
                Press(Key.DownArrow);
                // Another control lies between 可快转未读文字 and 勇者模式; its reading is not checked.
                Press(Key.DownArrow);
                Assert.Equal("selection\t勇者模式 已关闭", world.Event());
                Press(Key.Enter);
                Assert.Equal("selection\t勇者模式 已开启", world.Event());
                // SetBraveMode updates SystemSettings.BraveMode right away.
                Assert.True(SystemSettings.BraveMode);
                // Three Downs reach the dialog size row, Right moves to 放大, and Enter turns it on.
                for (int i = 0; i < 3; i++) Press(Key.DownArrow);
                Press(Key.RightArrow);
                Press(Key.Enter);
                Assert.Equal("selection\t对话界面大小 放大 已开启", world.Event());
                // The values are saved before the panel is destroyed, and a frame lets the destroy
                // complete.
                first.Save();
                Object.Destroy(first.gameObject);
                HostLoop.Step();

                Open();
                // On the new panel, four Downs land on brave mode, which now reads as on.
                for (int i = 0; i < 4; i++) Press(Key.DownArrow);
                Assert.Equal("selection\t勇者模式 已开启", world.Event());
                for (int i = 0; i < 3; i++) Press(Key.DownArrow);
                Press(Key.RightArrow);
                Assert.Equal("selection\t对话界面大小 放大 已开启", world.Event());
            }
        }
    }
}
