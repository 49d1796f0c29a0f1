/*
 * Checks the individual rules that the jobs rest on: how the test chamber accepts drops, breeding
 * bounds, targeting range, projectile lifetime, spawning, arena scrolling, pickups, tower cooldown
 * and combat. Some tests call game or model methods directly, a few on bare Robot, Enemy and
 * Projectile objects with no game running. Others seed the lists that a Play exposes through
 * reflection and let Step run the real update over them. NewGameTesting places a robot in the test
 * chamber by setting its fields, which goes around the drop rules that the first test checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace RoboRancher.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, grouped by the part they belong to.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Starts a new game with its first robot below the line in the test chamber.
        /// </summary>
        static Robot NewGameTesting(Play play)
        {
            play.NewGame();
            Robot bot = play.Bots[0];
            // Setting the chamber and position directly skips the drop checks, which would refuse
            // this robot while only two robots exist.
            bot.chamber = Chamber.Test;
            bot.loc = new Vector2(620, 450);
            return bot;
        }

        [Fact]
        public void TestChamberRefusesDropsAboveTheLineWithTwoRobotsOrWhileOneTests()
        {
            using var play = new Play();
            play.NewGame();
            Robot first = play.Bots[0], second = play.Bots[1];
            // With only the two starting robots, even a drop below the line at (620,450) is
            // refused and the robot stays breeding.
            play.Drag(first, 620, 450);
            Assert.Equal(Chamber.Breeding, first.chamber);

            play.AddBot(320, 230, Chamber.Holding);
            // Three robots now exist, but (620,300) is above the line, so the drop is still
            // refused.
            play.Drag(first, 620, 300);
            Assert.Equal(Chamber.Breeding, first.chamber);

            play.Drag(first, 620, 450);
            Assert.Equal(Chamber.Test, first.chamber);
            // While the first robot tests, the second is refused at the same spot that just
            // accepted the first.
            play.Drag(second, 620, 450);
            Assert.Equal(Chamber.Breeding, second.chamber);
        }

        [Fact]
        public void BreedKeepsEveryGeneBetweenNineTenthsOfTheLowerParentAndOne()
        {
            using var play = new Play();
            // Worked bound for the first gene: the lower parent value is 0.05, so 0.9 × 0.05 =
            // 0.045. For the fourth gene, min(0.1, 0.05) also gives 0.045.
            Robot a = new Robot(Vector2.Zero, Chamber.Breeding, new float[5] { 0.05f, 0.5f, 0.9f, 0.1f, 1.0f });
            Robot b = new Robot(Vector2.Zero, Chamber.Breeding, new float[5] { 0.6f, 0.3f, 0.9f, 0.05f, 0.4f });
            // Two hundred children are checked against the same bounds.
            for (int n = 0; n < 200; n++)
            {
                Robot child = play.Game.Breed(a, b);
                for (int i = 0; i < 5; i++)
                    Assert.InRange(child.rna[i], 0.9f * Math.Min(a.rna[i], b.rna[i]) - 1e-6f, 1.0f);
                // The first gene has its own floor of 0.1, stricter than the 0.045 that its
                // parents' 0.05 and 0.6 would allow.
                Assert.True(child.rna[0] >= 0.1f);
            }
        }

        [Fact]
        public void TargetTakesTheNearestEnemyAndNoneBeyond200()
        {
            Robot bot = new Robot(Vector2.Zero, Chamber.Test, new float[5] { 0.3f, 0.3f, 0.3f, 0.3f, 0.3f });
            Enemy far = new Enemy(EType.PewTow, new Vector2(0, 150));
            Enemy near = new Enemy(EType.PewTow, new Vector2(100, 0));
            // The near enemy is 100 away and the far one 150, both in range, so the nearest must
            // win even though far is listed first.
            bot.Target(new List<Enemy> { far, near });
            Assert.Same(near, bot.tarenemy);
            // At distance 201 the only enemy is beyond the 200 limit, so the target must be
            // cleared to null.
            bot.Target(new List<Enemy> { new Enemy(EType.PewTow, new Vector2(0, 201)) });
            Assert.Null(bot.tarenemy);
        }

        [Fact]
        public void ProjectileEndsOnceItHasCoveredItsDistance()
        {
            Projectile shot = new Projectile(PType.pew, Vector2.Zero, new Vector2(10, 0));
            // A shot aimed 10 units away must survive four ticks and end on the fifth.
            for (int i = 0; i < 4; i++)
                shot.Tick();
            Assert.True(shot.alive);
            shot.Tick();
            Assert.False(shot.alive);
        }

        [Fact]
        public void SpawnGivesUpWithTheZeroMarkerWhenEveryCellIsTaken()
        {
            using var play = new Play();
            play.NewGame();
            List<Enemy> enemies = play.Get<List<Enemy>>("enemies");
            enemies.Clear();
            // Columns 1 to 8 put towers at x 508 to 732 in steps of 32, all at y -60, which the
            // test treats as filling every spawn cell.
            for (int column = 1; column < 9; column++)
                enemies.Add(new Enemy(EType.PewTow, new Vector2(476 + column * 32, -60)));
            // With no free cell, RandTestSq must return Vector2.Zero, and SpawnScrap must return 0
            // without adding to the six starting scraps.
            Assert.Equal(Vector2.Zero, play.Game.RandTestSq(true));
            Assert.Equal(0, play.Game.SpawnScrap(SType.Plain, true));
            Assert.Equal(6, play.Get<List<Scrap>>("scraps").Count);
        }

        [Fact]
        public void AdvanceTestScrollsTheArenaDownAndCullsWhatLeavesIt()
        {
            using var play = new Play();
            play.NewGame();
            Enemy tower = play.Get<List<Enemy>>("enemies")[0];
            List<Scrap> scraps = play.Get<List<Scrap>>("scraps");
            Scrap kept = scraps[0];
            // A scrap at y 580 lies below the 543 bottom of the chamber area used in the new-game
            // test, and it is the one expected to be culled.
            Scrap low = new Scrap(SType.Plain, new Vector2(620, 580));
            scraps.Add(low);
            float towerY = tower.loc.Y, keptY = kept.loc.Y;
            // Called with an empty robot list, advancing by 20 must raise testProgress from 0 to
            // 20 and move the tower and the kept scrap down 20 each.
            play.Game.AdvanceTest(20, new List<Robot>());
            Assert.Equal(20, play.Get<int>("testProgress"));
            Assert.Equal(towerY + 20, tower.loc.Y);
            Assert.Equal(keptY + 20, kept.loc.Y);
            // The low scrap is checked only after a full frame, which must remove it while the
            // kept scrap survives.
            play.Step();
            Assert.DoesNotContain(low, scraps);
            Assert.Contains(kept, scraps);
        }

        [Fact]
        public void TestingRobotPicksUpScrapInReachAtItsValue()
        {
            using var play = new Play();
            NewGameTesting(play);
            List<Scrap> scraps = play.Get<List<Scrap>>("scraps");
            // Both scraps are near the robot at (620,450), 10 and about 14.1 units away. Together
            // they must add 7, taking 10 to 17, and picking them up returns the count to six.
            scraps.Add(new Scrap(SType.Plain, new Vector2(620, 440)));
            scraps.Add(new Scrap(SType.Gold, new Vector2(630, 460)));
            play.Step();
            Assert.Equal(17, play.Get<int>("curScrap"));
            Assert.Equal(6, scraps.Count);
        }

        [Fact]
        public void TowerWaitsForItsCooldownBeforeFiringAgain()
        {
            using var play = new Play();
            NewGameTesting(play);
            // The tower is 120 units above the robot with its cooldown cleared, so it can fire at
            // once. After 20 frames exactly one enemy shot must exist.
            Enemy tower = new Enemy(EType.PewTow, new Vector2(620, 330));
            tower.weapon.curcd = 0;
            play.Get<List<Enemy>>("enemies").Add(tower);
            play.Step(20);
            Assert.Single(play.Get<List<Projectile>>("shots"), shot => !shot.friendly);
        }

        [Fact]
        public void HitRobotTakesDamageByArmourFiresBackWhenProvokedAndDiesAtZero()
        {
            using var play = new Play();
            Robot bot = NewGameTesting(play);
            // Hostility 0.5 or more is always provoked, and with no decisions of its own the robot
            // attacks only when provoked.
            bot.hostility = 0.5f;
            bot.actcd = -1;
            // A cleared weapon cooldown lets the robot fire back within the next frames.
            bot.weapon.curcd = 0;
            play.Get<List<Enemy>>("enemies").Add(new Enemy(EType.PewTow, new Vector2(620, 350)));
            List<Projectile> shots = play.Get<List<Projectile>>("shots");
            // An enemy shot from 5 above the robot toward 10 below it passes through the robot at
            // (620,450).
            shots.Add(new Projectile(PType.pew, new Vector2(620, 445), new Vector2(620, 460)));
            play.Step();
            // Damage is 1.1 minus defense from a start of 10, so a defense of 0.3 would leave 9.2.
            Assert.Equal(10 - (1.1f - bot.defense), bot.health, 4);
            play.Step(2);
            Assert.Contains(shots, shot => shot.friendly);

            // Health of exactly zero must remove the robot within one frame.
            bot.health = 0;
            play.Step();
            Assert.DoesNotContain(bot, play.Bots);
        }

        [Fact]
        public void RobotShotDamagesATowerAndADestroyedTowerLeavesScrap()
        {
            using var play = new Play();
            play.NewGame();
            Enemy tower = new Enemy(EType.PewTow, new Vector2(620, 300));
            // With 1 health, a single friendly shot fired from 12 below must destroy the tower.
            tower.health = 1;
            play.Get<List<Enemy>>("enemies").Add(tower);
            play.Get<List<Projectile>>("shots").Add(new Projectile(PType.pew, new Vector2(620, 312), tower.loc, true));
            play.Step();
            Assert.DoesNotContain(tower, play.Get<List<Enemy>>("enemies"));
            // The dropped scrap is expected at (620,332), 32 below the tower's position.
            Assert.Contains(play.Get<List<Scrap>>("scraps"), scrap => scrap.loc == new Vector2(620, 332));
        }
    }
}
