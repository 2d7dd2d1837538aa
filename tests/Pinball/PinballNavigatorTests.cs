using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Mortal.Tests.Pinball.PinballScene;

namespace Mortal.Tests.Pinball
{
    /// <summary>The machine read by the mod's pinball navigator, ticked by the scene controller, and its five hooks.</summary>
    public class PinballNavigatorTests
    {
        [Fact]
        public void TheMachineIsSpokenOnKeysAndEveryHookReachesTheNavigator()
        {
            using (var scene = new PinballScene())
            {
                Settle();
                // The opening announcement gives round 1 of 3, the scores, 0 of 2 marbles scored,
                // and the key help.
                Assert.Equal("弹珠台。第 1/3 回合，本回合 0 分，总分 0 分，已计分 0/2 颗弹珠，等待弹珠就绪。长按空格蓄力，松开发射。上下光标浏览按钮，H 朗读状态，F1 朗读帮助。", scene.Spoken());
                Press(Key.H);
                Assert.Equal("第 1/3 回合，本回合 0 分，总分 0 分，已计分 0/2 颗弹珠，等待弹珠就绪，已摇动 0 次，剩余钉子 6 个，支柱 2 个", scene.Spoken());
                Press(Key.F1);
                Assert.StartsWith("每回合发射弹珠进入计分槽，累计总分。长按空格蓄力，松开发射。", scene.Spoken());

                // Marble 0 drops into the trigger worth 3, and marble 1 rests on the spring, ready
                // for the launch below.
                scene.Drop(scene.Marbles[0], scene.Triggers[2]);
                scene.RollOntoSpring(scene.Marbles[1]);
                Press(Key.DownArrow);
                Assert.Equal("发射，长按空格蓄力，松开发射", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("下回合", scene.Spoken());
                Press(Key.UpArrow);
                Keyboard.current.SetKey(Key.Enter, true);
                // Enter held on the launch button for 10 steps of 0.05 s starts charging the
                // spring.
                HostLoop.Run(10, 0.05f);
                Assert.True((bool)Get(scene.Spring, "isCharging"));
                Keyboard.current.SetKey(Key.Enter, false);
                HostLoop.Step();
                // Releasing sets an upward launch speed that falls strictly inside the spring's
                // range, with a margin of 1 on each side.
                Assert.InRange(scene.Marbles[1].Rigidbody.velocity.y, scene.Spring.minLaunchSpeed + 1, scene.Spring.maxLaunchSpeed - 1);
                Settle();
                Assert.Equal(new[] { "已发射", "得分 3，总分 3 分" }, scene.Queued());

                scene.RollOntoSpring(scene.Marbles[1]);
                scene.Spring.StartCharge();
                // Restarting the game cancels a charge that is in progress.
                scene.Manager.RestartGame();
                Assert.False((bool)Get(scene.Spring, "isCharging"));
                // While the application is unfocused, a start and release neither leave a charge
                // nor queue a line, so the count stays at 2.
                Application.isFocused = false;
                scene.Spring.StartCharge();
                scene.Spring.Release();
                Application.isFocused = true;
                Assert.False((bool)Get(scene.Spring, "isCharging"));
                Assert.Equal(2, scene.Queued().Length);

                scene.Manager.ExitScene();
                // Leaving the scene queues a final summary as the third line.
                Assert.Equal("弹珠台结束，总分 3 分，机器完好，返回剧情", scene.Queued()[2]);
            }
        }
    }
}
