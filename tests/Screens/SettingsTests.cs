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
        public void OpeningSettingsAttachesTheNavigatorWhichSkipsAnUnusableToggleAndEnterSetsBraveMode()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Events();
                new GameObject("Localization").AddComponent<LocalizationManager>();
                var settings = Make<SystemSettingPanel>(null);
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
                Control<Toggle>("_autoSaveHome").interactable = false;
                Control<Toggle>("_braveMode").onValueChanged.AddListener(settings.SetBraveMode);
                var resolutionButton = Make<TextButton>(null, "_text", new Text[0]);
                resolutionButton.gameObject.AddComponent<Toggle>();
                Set(settings, "_resolutionButtonPrefab", resolutionButton.gameObject, "_resolutionToggleGroup", Make<ToggleGroup>(settings.transform),
                    "_langToggle", new Toggle[0], "_disableLangText", Make<Transform>(settings.transform).gameObject);
                settings.gameObject.SetActive(true);
                HostLoop.Step();

                settings.OnPanelOpen();
                Press(Key.DownArrow);
                Assert.Equal("selection\t手动启动天命轮盘 已开启", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t可快转未读文字 已关闭", world.Event());
                Press(Key.DownArrow);
                Press(Key.DownArrow);
                Assert.Equal("selection\t勇者模式 已关闭", world.Event());
                Press(Key.Enter);
                Assert.Equal("selection\t勇者模式 已开启", world.Event());
                Assert.True(SystemSettings.BraveMode);
            }
        }
    }
}
