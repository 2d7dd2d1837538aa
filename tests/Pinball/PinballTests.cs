/*
 * Tests the pinball machine's rules through PinballScene: round flow across a restart, launch
 * speed from charge time, trigger scoring and bonuses, shake penalties and breaking, and the flags
 * written on exit. Marble hits are delivered by Drop, and SetIsScoring(false) makes a marble count
 * again, because a marble scores only once until it is reset.
 */
using System.Linq;
using Mortal.Pinball;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Pinball.PinballScene;

namespace Mortal.Tests.Pinball
{
    public class PinballTests
    {
        [Fact]
        public void TheMachineOpensScoringAndRestartRunsTheGateIntoTheNextRound()
        {
            using (var scene = new PinballScene())
            {
                Assert.True((bool)Get(scene.Triggers[0], "_active"));
                Assert.True(scene.Triggers.All(t => t.TriggerBonus));
                // The round text fills the localised "回合 {0}/{1}" pattern with 1 and 3.
                Assert.Equal("回合 1/3", ((Text)Get(scene.Manager, "_roundText")).text);

                // Restarting closes the triggers at once. After 300 steps the game is in round 2
                // with the triggers open again and the restart button shown.
                scene.Manager.RestartGame();
                Assert.False((bool)Get(scene.Triggers[0], "_active"));
                HostLoop.Run(300);
                Assert.Equal(2, (int)Get(scene.Manager, "_round"));
                Assert.True((bool)Get(scene.Triggers[0], "_active"));
                Assert.True(((Button)Get(scene.Manager, "_restartButton")).gameObject.activeSelf);
            }
        }

        [Fact]
        public void HoldingTheChargeSetsTheLaunchSpeedBetweenItsMinimumAndMaximum()
        {
            using (var scene = new PinballScene())
            {
                // Rolls the same marble onto the spring, holds space for the given number of 0.05
                // s steps, then releases it and returns its upward speed.
                float Launch(int frames)
                {
                    var marble = scene.Marbles[0];
                    scene.RollOntoSpring(marble);
                    Keyboard.current.SetKey(Key.Space, true);
                    HostLoop.Run(frames, 0.05f);
                    Keyboard.current.SetKey(Key.Space, false);
                    return marble.Rigidbody.velocity.y;
                }

                // The speed goes from 8 with no hold, to 15 after 0.5 s, to 22 after 2 s. This
                // fits a rise of 14 per second that stops at 22. The assertions check to 3 decimal
                // places.
                Assert.Equal(8f, Launch(0), 3);
                Assert.Equal(15f, Launch(10), 3);
                Assert.Equal(22f, Launch(40), 3);
            }
        }

        [Fact]
        public void DroppedMarblesScoreOnceAndTheFourthHitOfATriggerPaysItsBonus()
        {
            using (var scene = new PinballScene())
            {
                var trigger = scene.Triggers[1];
                scene.Drop(scene.Marbles[0], trigger);
                // The second drop of the same marble adds nothing, because the marble is still
                // marked as scoring. The total stays at 2.
                scene.Drop(scene.Marbles[0], trigger);
                Assert.Equal(2, (int)Get(scene.Manager, "_totalScore"));

                // Hits 2 to 4 on the trigger worth 2 give 4 × 2 = 8, plus a bonus of 10 on the
                // fourth hit.
                for (int hit = 2; hit <= 4; hit++)
                {
                    scene.Marbles[0].SetIsScoring(false);
                    scene.Drop(scene.Marbles[0], trigger);
                }
                Assert.Equal(4 * 2 + 10, (int)Get(scene.Manager, "_totalScore"));
                scene.Marbles[0].SetIsScoring(false);
                scene.Drop(scene.Marbles[0], trigger);
                // The fifth hit adds only 2, so the bonus is paid once.
                Assert.Equal(5 * 2 + 10, (int)Get(scene.Manager, "_totalScore"));
            }
        }

        [Fact]
        public void TheTopBonusPaysOnlyWhenEveryTriggerHasExactlyOneHit()
        {
            using (var scene = new PinballScene())
            {
                scene.Drop(scene.Marbles[0], scene.Triggers[0]);
                scene.Drop(scene.Marbles[1], scene.Triggers[1]);
                Assert.Equal(1 + 2, (int)Get(scene.Manager, "_totalScore"));
                scene.Marbles[0].SetIsScoring(false);
                // Once each trigger has exactly one hit (1, 2 and 3), the top bonus of 70 is paid:
                // 1 + 2 + 3 + 70 = 76.
                scene.Drop(scene.Marbles[0], scene.Triggers[2]);
                Assert.Equal(1 + 2 + 3 + 70, (int)Get(scene.Manager, "_totalScore"));
            }
        }

        [Fact]
        public void EveryThirdShakeLoosensPinsEveryFifthAPillarAndTheLastPillarBreaksTheMachine()
        {
            using (var scene = new PinballScene())
            {
                // Each shake is followed by 40 steps so that its effects have played out before
                // counting.
                void Shake(int times)
                {
                    for (int i = 0; i < times; i++)
                    {
                        scene.Manager.Shake();
                        HostLoop.Run(40);
                    }
                }

                Shake(2);
                Assert.Equal(0, scene.Pins.Count(p => p.IsDynamic));
                Shake(1);
                // The third shake is the first to loosen a pin.
                Assert.Equal(1, scene.Pins.Count(p => p.IsDynamic));
                Shake(2);
                Assert.Equal(1, scene.Pillars.Count(p => p.IsDynamic));
                // The fifth shake loosens the first pillar and costs 5 points, leaving the total
                // at -5.
                Assert.Equal(-5, (int)Get(scene.Manager, "_totalScore"));
                Shake(1);
                // After six shakes, three pins are loose and the machine still stands.
                Assert.Equal(3, scene.Pins.Count(p => p.IsDynamic));
                Assert.False((bool)Get(scene.Manager, "_isBroken"));

                // Shakes 7 to 10 loosen the second and last pillar, which breaks the machine,
                // frees every pin and shows the broken panel.
                Shake(4);
                Assert.True((bool)Get(scene.Manager, "_isBroken"));
                Assert.True(scene.Pins.All(p => p.IsDynamic));
                Assert.True(((GameObject)Get(scene.Manager, "_brokenPanel")).activeSelf);
                scene.Manager.Shake();
                // Once the machine is broken, a further shake is ignored, and the count stays at
                // 10.
                Assert.Equal(10, (int)Get(scene.Manager, "_shakeCount"));
            }
        }

        [Fact]
        public void LeavingWritesTheTotalAndTheBrokenStateToTheFlags()
        {
            using (var scene = new PinballScene())
            {
                scene.Drop(scene.Marbles[0], scene.Triggers[2]);
                // The broken count is preset to 1. Leaving an unbroken machine writes 0 to the
                // broken flag, leaves the count at 1, and writes the total of 3 to the score flag.
                scene.BrokenCountFlag.State = 1;
                scene.Manager.ExitScene();

                Assert.Equal(3, scene.ScoreFlag.State);
                Assert.Equal(0, scene.BrokenFlag.State);
                Assert.Equal(1, scene.BrokenCountFlag.State);
            }
        }
    }
}
