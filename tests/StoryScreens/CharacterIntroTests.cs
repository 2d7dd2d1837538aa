using System.Collections.Generic;
using Lean.Localization;
using Mortal.Core;
using Mortal.Tests.Mod;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The character intro card, read when the game's panel shows it, and read again in a new language.</summary>
    public class CharacterIntroTests
    {
        /// <summary>The intro card of the story scene, with the player's relationships and the language manager.</summary>
        static CharacterIntroPanel IntroPanel()
        {
            var junior = ScriptableObject.CreateInstance<RelationshipStat>();
            Set(junior, "_type", RelationshipStatType.小師妹);
            var relationships = ScriptableObject.CreateInstance<RelationshipData>();
            Set(relationships, "_list", new List<RelationshipStat> { junior });
            Set(ScriptableObject.CreateInstance<PlayerStatManagerData>(), "_relationships", relationships);
            Add<LocalizationManager>(null);

            CharacterIntroPanel panel = Add<CharacterIntroPanel>(null, "CharacterIntro", false);
            Transform t = panel.transform;
            CommonPanel card = Add<CommonPanel>(t, "Card", false);
            Set(card, "_openEvent", new OBB.Framework.ScriptableEvent.GameEvent[0]);
            Set(card, "_closeEvent", new OBB.Framework.ScriptableEvent.GameEvent[0]);
            Set(card, "_hideWhenStart", false);
            Image avatar = Add<Image>(card.transform);
            avatar.material = new Material(Shader.Find("UI/Avatar"));
            Set(panel, "_commonPanel", card);
            Set(panel, "_avatarImage", avatar);
            foreach (string image in new[] { "_avatarImageBack1", "_avatarImageBack2", "_frameImage", "_brushImage" })
                Set(panel, image, Add<Image>(card.transform));
            Set(panel, "_titleText", Label(card.transform, ""));
            Set(panel, "_nameText", Add<TextMeshProUGUI>(card.transform));
            Set(panel, "_introText", Label(card.transform, ""));
            Set(panel, "_countText", Label(card.transform, ""));
            Set(panel, "_continueButton", Button(card.transform, "继续"));
            Set(panel, "_continue", Add<Transform>(card.transform).gameObject);
            Set(panel, "_closeButton", Button(card.transform, "关闭"));
            panel.gameObject.SetActive(true);
            return panel;
        }

        [Fact]
        public void ShownIntroIsReadAsNameAndIntroWithoutItsMissingTitle()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                LeanLocalization.AddTranslation("zh", "Character/sister1", "小师妹");
                LeanLocalization.AddTranslation("zh", "CharacterIntro0/sister1", "自幼长于山门。");
                LeanLocalization.CurrentLanguage = "zh";
                Ticker();
                CharacterIntroPanel panel = IntroPanel();

                panel.StartCoroutine(panel.Show("sister1", 1));
                HostLoop.Step();

                Assert.Equal("selection\t人物介绍，小师妹，自幼长于山门。", world.Event());
            }
        }

        [Fact]
        public void LanguageChangeMakesTheOpenIntroBeReadInTheNewLanguage()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                foreach (var (lang, title, name) in new[] { ("zh", "师妹", "小师妹"), ("en", "Junior", "Little Sister") })
                {
                    LeanLocalization.AddTranslation(lang, "CharacterTitle/sister1", title);
                    LeanLocalization.AddTranslation(lang, "Character/sister1", name);
                }
                LeanLocalization.CurrentLanguage = "zh";
                Ticker();
                CharacterIntroPanel panel = IntroPanel();
                panel.StartCoroutine(panel.Show("sister1", 1));
                HostLoop.Step();
                Assert.Equal("selection\t人物介绍，师妹，小师妹", world.Event());

                LeanLocalization.CurrentLanguage = "en";
                HostLoop.Step();

                Assert.Equal("selection\t人物介绍，Junior，Little Sister", world.Event());
            }
        }
    }
}
