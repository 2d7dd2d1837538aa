/*
 * Tests the mod's spoken navigator inside a timed battle against one bandit: hotkeys that read the
 * player, the field, skills and targets, damage readouts that can be turned on and off, and
 * browsing of the ready and key binding panels along with queued battle messages. Open builds the
 * world behind the mod's gate and leaves the ready panel up, and Fight then presses the panel's
 * start button. Press feeds keys through the input system and returns what the mod spoke. The
 * static ModWorld is replaced by each Open and disposed after each test, so Open must run before
 * Press or Dispose.
 */
using System.Collections.Generic;
using System.Threading;
using Mortal.Battle;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Battle.BattleWorld;

namespace Mortal.Tests.Battle
{
    // What the player hears in a real-time battle: the mod's navigator reading the battle's own objects.
    public class NavigatorTests : System.IDisposable
    {
        static ModWorld mod;   // the mod behind its gate, writing what it speaks under a fresh game root

        /// <summary>
        /// xUnit disposes the class after every test, which ends that test's ModWorld.
        /// </summary>
        public void Dispose() => mod.Dispose();

        static string Press(Key key, Key? modifier = null)
        {
            // The modifier is held down for a whole frame before the key, so the two are seen as
            // one chord.
            if (modifier.HasValue) { Keyboard.current.SetKey(modifier.Value, true); HostLoop.Step(); }
            Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            Keyboard.current.SetKey(key, false);
            if (modifier.HasValue) Keyboard.current.SetKey(modifier.Value, false);
            // The releases get a frame of their own, so the next Press starts with all keys up.
            HostLoop.Step();
            return mod.Spoken();
        }

        // A timed level against one bandit, behind the mod's gate; the ready panel is up.
        static GameLevelManager Open(out InputActionAsset input, System.Action<ReadyPanel> dress = null)
        {
            mod = new ModWorld();
            mod.PassGate();
            input = Input();
            var playerGo = Player(input);
            // The player's ready point is the player's own position.
            playerGo.GetComponent<Character>().SetReadyPoint(playerGo.transform);
            var enemy = Fighter("Bandit", EntityType.Enemy, 50, typeof(NpcCharacter));
            // The bandit is placed under a prefab's transform before the level is built from it.
            enemy.transform.SetParent(Prefab(typeof(Transform)).transform, false);
            enemy.SetActive(true);
            var manager = StartBattle(input, playerGo, Level(enemy, ("_victoryTimeout", true), ("_time", 60)));
            // The dress callback runs before the first frames, so anything it adds to the ready
            // panel is already there when the navigator first reads it.
            dress?.Invoke((ReadyPanel)Get(manager, "_readyPanel"));
            HostLoop.Run(60);
            return manager;
        }

        static GameLevelManager Fight(out InputActionAsset input)
        {
            var manager = Open(out input);
            ((Button)Get(Get(manager, "_readyPanel"), "_startButton")).onClick.Invoke();
            HostLoop.Run(150);
            return manager;
        }

        [Fact]
        public void HotkeysReadThePlayerTheFieldTheSkillsAndTheTargetsAndBackspaceSurrenders()
        {
            var manager = Fight(out var input);
            // Puts the shield skill in slot Q; the 130 frames that follow let its first cooldown
            // run out, so the slot reads as ready.
            ShieldSkill(input);
            // Gives the shield's name key a text under "en", so the slot reading has a name to
            // speak.
            Lean.Localization.LeanLocalization.AddTranslation("en", "BattleSkill/Name/shield", "护体气罩");
            HostLoop.Run(130);

            Assert.Equal("生命 100/100，内力 100/100，闪避率 0%，反伤比例 0%", Press(Key.H));
            // Ctrl with H gives the battle summary instead of the player's own line.
            Assert.StartsWith("战场摘要，剩余兵力，友军 1，敌人 1，中立 0，当前在场，友军 0，敌人 1", Press(Key.H, Key.LeftCtrl));
            Assert.Equal("当前位置，X 0.0，Y 0.0", Press(Key.V));
            Assert.StartsWith("剩余时间 ", Press(Key.T));
            // The T reading is still the last thing spoken, and it must also carry the silver
            // picked up.
            Assert.Contains("本场已拾取银两 0", mod.Spoken());
            Assert.Equal("技能槽 Q，护体气罩，冷却 就绪", Press(Key.Q, Key.LeftShift));
            // Shift with Q only reads the slot, so no shield appears.
            Assert.Null(Object.FindObjectOfType<PlayerShield_001>());        // Shift+Q reads the slot without casting
            Assert.Equal("敌方 Bandit，左方，距离 100.0", Press(Key.G));
            // With a single enemy, G and Y give the same line.
            Assert.Equal("敌方 Bandit，左方，距离 100.0", Press(Key.Y));
            Assert.Equal("敌方 Bandit，生命 50/50，闪避率 0%，反伤比例 0%", Press(Key.J));
            Assert.Equal("目标类型 己方", Press(Key.M));
            Assert.Equal("目标类型 己方 没有目标", Press(Key.F));
            Assert.Equal("横版战斗，已投降", Press(Key.Backspace));
            // Backspace surrenders, and the game is over.
            Assert.True(manager.IsGameOver);
        }

        [Fact]
        public void DamageIsSpokenOnlyWhenTurnedOnAndDealtByThePlayer()
        {
            Fight(out _);
            var player = Object.FindObjectOfType<PlayerCharacter>();
            Set(player, "_specialAttackLayer", (LayerMask)(-1));
            // A critical chance of -1 keeps every special attack at exactly 10.
            Set(player, "_specialAttackCritical", -1f);
            Set(player, "_specialAttackDamage", 10);
            Set(player, "_specialAttackHitVFX", Vfx());
            var bandit = Object.FindObjectOfType<NpcCharacter>().Character;
            // The bandit stands one unit to the player's right, where the special attack meets it.
            bandit.transform.position = player.transform.position + Vector3.right;
            var swing = player.GetComponentInChildren<PlayerAnimationEvent>();

            swing.CharacterSpecialAttack1();
            // The bandit is hit for 10, but nothing is spoken while readouts are off.
            Assert.Equal("", mod.Spoken());                      // off by default
            Assert.Equal("伤害朗读已开启", Press(Key.U));
            swing.CharacterSpecialAttack1();
            Assert.Equal("10", mod.Spoken());

            // a skill's blows are the player's too: sister1 cast, its rush onto the bandit, and its animation reaching the blow
            player.gameObject.layer = LayersConfig.Player;
            var sister = Prefab(typeof(SkillSister1), typeof(BattleSkillAnimation));
            var rush = Build("CastVFX", typeof(ParticleSystem), typeof(DropEffectVFX));
            rush.transform.SetParent(sister.transform, false);
            rush.SetActive(true);
            Set(sister.GetComponent<SkillSister1>(), "_cutIn", false, "_zoomOut", false, "_layerMask", (LayerMask)~(1 << LayersConfig.Player), "_hitVFX_1", Vfx(),
                "_castVFX", rush.GetComponent<DropEffectVFX>());
            // The animation reports to this SkillSister1, so its events drive the rush and the
            // blow.
            Set(sister.GetComponent<BattleSkillAnimation>(), "_controller", sister.GetComponent<SkillSister1>());
            var skills = SkillManager.Instance;
            // The skill manager gets a one-entry list keyed sister1, together with the player's
            // transform and controller to cast from.
            Set(skills, "_dataList", Asset<BattleSkillDataCollection>(("_list", new List<BattleSkillData> { Asset<BattleSkillData>(("_key", "sister1"), ("_prefab", sister)) })),
                "_playerTransform", player.transform, "_playerController", player.Controller);
            var spot = player.transform.position + new Vector3(1.3f, 0.5f, 0f);   // the bandit stands higher than the caster
            bandit.transform.position = spot;
            skills.CastSkill("sister1");
            StepUntil(() => Object.FindObjectOfType<BattleSkillAnimation>() != null);
            var cast = Object.FindObjectOfType<BattleSkillAnimation>();
            // The first action event starts the rush toward the bandit.
            cast.ActionEvent1();
            HostLoop.Run(60);
            var reached = cast.transform.position;
            Assert.InRange(reached.x, spot.x - 0.1f, spot.x + 0.1f);
            HostLoop.Step();
            // One more frame does not move it: the rush stops on reaching the bandit's x and does
            // not climb toward its height.
            Assert.Equal(reached, cast.transform.position);       // the rush ends there, though the bandit stands higher
            cast.AttackEvent();
            // The skill's blow counts as damage dealt by the player, so it is spoken.
            Assert.Equal("5", mod.Spoken());

            bandit.TakeDamage(7);                                 // no player-damage scope open
            player.Character.TakeDamage(9, false, false, bandit); // the player's own wounds
            // Neither the plain 7 nor the player's own 9 is spoken, so the last readout is still
            // 5.
            Assert.Equal("5", mod.Spoken());
            // Taking both special attacks, the skill's 5 and the plain 7 from 50 leaves 18.
            Assert.Equal(50 - 10 - 10 - 5 - 7, bandit.CurrentHealth);
            Assert.Equal("伤害朗读已关闭", Press(Key.U));
            swing.CharacterSpecialAttack1();
            // With readouts off the swing adds nothing, and the toggle message stays the last
            // thing spoken.
            Assert.Equal("伤害朗读已关闭", mod.Spoken());
        }

        [Fact]
        public void TheReadyAndKeyBindingPanelsAreBrowsedAndBattleMessagesAreQueued()
        {
            GameObject keyboard = null;
            var manager = Open(out var input, ready =>
            {
                // the panel's button that opens the key bindings, and the bindings panel with the attack key's row
                keyboard = Build("KeyboardPanel", typeof(KeyboradBindingPanel));
                // The row is built inactive and only switched on once its path and texts are set.
                var item = new GameObject("Attack1", typeof(RectTransform));
                item.SetActive(false);
                item.transform.SetParent(keyboard.transform, false);
                var label = new GameObject("Label", typeof(RectTransform), typeof(Text));
                label.transform.SetParent(item.transform, false);
                label.GetComponent<Text>().text = "攻击";
                var bind = new GameObject("Bind", typeof(RectTransform), typeof(Text));
                bind.transform.SetParent(item.transform, false);
                var binding = item.AddComponent<KeyboradBindingItem>();
                Set(binding, "_path", "Player/Attack1");
                Set(binding, "_bindText", bind.GetComponent<Text>());
                Wire(binding, 2);
                item.SetActive(true);
                // Adds a button to the ready panel that shows the key binding panel.
                Button(ready.transform, "键盘设定", "KeyboardSetting").onClick.AddListener(() => keyboard.SetActive(true));
            });

            // Opening the level queues one message giving the victory condition and the strength
            // of both sides.
            Assert.Equal(new[] { "queued\tEnemyTeam/，胜利条件 限时 60，己方 1，敌方 1" }, mod.QueuedTexts());
            Assert.Equal("键盘设定，键盘设定", Press(Key.RightArrow));
            // Space presses the focused button, which opens the bindings panel; the 20 frames
            // after it let the navigator reach the attack row.
            Press(Key.Space);
            HostLoop.Run(20);
            Assert.Equal("攻击，当前按键 Z", mod.Spoken());
            keyboard.SetActive(false);
            HostLoop.Run(20);
            Assert.Equal("键盘设定，键盘设定", Press(Key.RightArrow));   // the panel is read afresh once the bindings close
            Assert.Equal("出征按钮，出征", Press(Key.RightArrow));
            Press(Key.Space);
            HostLoop.Run(150);
            // Pressing the start button from the keyboard readies the fight.
            Assert.True(manager.IsReady);

            // picked-up silver and a kill streak are queued as they happen, and so is the result
            manager.AddPickMoney(5);
            manager.AddKillProgressLevel01();
            manager.AddKillProgressLevel01();
            Thread.Sleep(350);                                    // the navigator reads the streak at most every 0.3 s
            // Two frames give the navigator its turn to queue what the manager has just recorded.
            HostLoop.Run(2);
            manager.ShowGameOver(GameOverType.FriendWin);
            HostLoop.Run(120);
            var queued = mod.QueuedTexts();
            Assert.Contains("queued\t拾取银两 5，本场已拾取 5", queued);
            Assert.Contains("queued\t连杀 2", queued);
            // Only the opening of the result message is fixed.
            Assert.Contains(queued, q => q.StartsWith("queued\t战斗结束"));
        }
    }
}
