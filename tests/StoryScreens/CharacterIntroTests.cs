/*
 * Checks the text the mod announces when the game's character intro panel shows a character.
 * ModWorld captures each event as a channel and text. IntroPanel prepares the relationship data,
 * builds the card with every field the panel reads, and activates it. Each test registers
 * translations through Scene, starts Show as a coroutine and steps the host loop once before
 * reading world.Event().
 */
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
        /// <summary>The intro card of the story scene, with the player's relationships.</summary>
        static CharacterIntroPanel IntroPanel()
        {
            // Relationship data with a single entry of type 小師妹 is put on a fresh player manager
            // data before the panel exists.
            var junior = ScriptableObject.CreateInstance<RelationshipStat>();
            Set(junior, "_type", RelationshipStatType.小師妹);
            var relationships = ScriptableObject.CreateInstance<RelationshipData>();
            Set(relationships, "_list", new List<RelationshipStat> { junior });
            Set(ScriptableObject.CreateInstance<PlayerStatManagerData>(), "_relationships", relationships);

            // The panel is created inactive and activated only after its fields are set, so it
            // wakes with everything in place.
            CharacterIntroPanel panel = Add<CharacterIntroPanel>(null, "CharacterIntro", false);
            Transform t = panel.transform;
            CommonPanel card = Card(t, "Card", false);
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
                // Only the name and intro keys get translations and no CharacterTitle key does.
                // The spoken line is therefore heading, name, intro, with no title.
                Scene(world, "Character/sister1", "小师妹", "CharacterIntro0/sister1", "自幼长于山门。");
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
                // Here the title and name have translations and there is no intro key, so the
                // first read is heading, title, name.
                Scene(world, "CharacterTitle/sister1", "师妹", "Character/sister1", "小师妹");
                LeanLocalization.AddTranslation("en", "CharacterTitle/sister1", "Junior");
                LeanLocalization.AddTranslation("en", "Character/sister1", "Little Sister");
                CharacterIntroPanel panel = IntroPanel();
                panel.StartCoroutine(panel.Show("sister1", 1));
                HostLoop.Step();
                Assert.Equal("selection\t人物介绍，师妹，小师妹", world.Event());

                // Changing the current language and stepping once makes the still-open card be
                // read again with the English title and name, while the heading is unchanged.
                LeanLocalization.CurrentLanguage = "en";
                HostLoop.Step();

                Assert.Equal("selection\t人物介绍，Junior，Little Sister", world.Event());
            }
        }
    }
}
