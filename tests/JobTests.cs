/*
 * Checks each player-facing job of the game end to end. Every test builds its own Play, which runs
 * a real GameLogic window, feeds it real mouse and keyboard input and steps frames, then reads the
 * game's private fields by name to check its state. Most tests begin with NewGame, which clicks
 * the menu and waits out the arena's startup frames, so the round's starting robots, scrap and
 * tower are in place before anything is dragged or clicked. The using declarations dispose the
 * game at the end of each test.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace RoboRancher.Tests
{
    /// <summary>
    /// One test for each of the game's jobs, through a real GameLogic as a player drives it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartLoadsAllContentAndShowsTheMenu()
        {
            using var play = new Play();
            Assert.Equal(GameState.Menu, play.Get<GameState>("gamestate"));
            // Every private instance field of GameLogic is checked. Texture and font fields must
            // be set, any field holding a sequence of textures must have no null entry, and fields
            // of other types are skipped.
            foreach (FieldInfo field in typeof(GameLogic).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object value = field.GetValue(play.Game);
                if (field.FieldType == typeof(Texture2D) || field.FieldType == typeof(SpriteFont))
                    Assert.NotNull(value);
                else if (value is IEnumerable<Texture2D> textures)
                    Assert.All(textures, Assert.NotNull);
            }
        }

        [Fact]
        public void HelpOpensFromMenuAndGameAndGoesBack()
        {
            using var play = new Play();
            // A click at (400,485) on the menu must open help, and Escape must then return to the
            // menu.
            play.Click(400, 485);
            Assert.Equal(GameState.Help, play.Get<GameState>("gamestate"));
            play.Key("Escape");
            Assert.Equal(GameState.Menu, play.Get<GameState>("gamestate"));

            play.NewGame();
            play.Key("F1");
            Assert.Equal(GameState.Help, play.Get<GameState>("gamestate"));
            // Help opened with F1 during a round must return to Running on a click, not to the
            // menu where this test began.
            play.Click(400, 300);
            Assert.Equal(GameState.Running, play.Get<GameState>("gamestate"));
            play.Step(30);
            // A click at (40,110) inside a running round is a second way into help.
            play.Click(40, 110);
            Assert.Equal(GameState.Help, play.Get<GameState>("gamestate"));
        }

        [Fact]
        public void NewGameStartsARound()
        {
            using var play = new Play();
            play.NewGame();
            Assert.Equal(GameState.Running, play.Get<GameState>("gamestate"));
            // A round starts with 10 scrap, the value the breed and shredder tests count from.
            Assert.Equal(10, play.Get<int>("curScrap"));
            Assert.Equal(2, play.Bots.Count);
            Assert.All(play.Bots, bot => Assert.True(bot.identified && bot.chamber == Chamber.Breeding));
            // The test chamber's area runs from x 491 to 749 and from y 25 to 543 (491+258,
            // 25+518), and all six starting scraps must lie inside it.
            Rectangle test = new Rectangle(491, 25, 258, 518);
            List<Scrap> scraps = play.Get<List<Scrap>>("scraps");
            Assert.Equal(6, scraps.Count);
            Assert.All(scraps, scrap => Assert.True(test.Contains(scrap.loc)));
            // Scrap is drawn after the test chamber's floor, so it shows on top of it.
            Color[] pixel = new Color[1];
            foreach (Scrap scrap in scraps)
            {
                // Reads one pixel of the last drawn frame at the centre of each scrap's rectangle,
                // and that pixel must match one of the two accepted colours.
                play.Game.GraphicsDevice.GetBackBufferData(new Rectangle(scrap.rect.Center, new Point(1, 1)), pixel, 0, 1);
                Assert.Contains(pixel[0], new[] { new Color(170, 90, 50), new Color(255, 210, 0) });
            }
            // Exactly one enemy starts the round; it must sit within the chamber's horizontal span
            // but above its top edge at y 25.
            Enemy tower = Assert.Single(play.Get<List<Enemy>>("enemies"));
            Assert.InRange(tower.loc.X, test.Left, test.Right);
            Assert.True(tower.loc.Y < test.Top);
        }

        [Fact]
        public void ExitButtonEndsTheGameLoop()
        {
            using var play = new Play();
            Assert.False(play.Exiting);
            // A click at (400,535) on the menu must set the platform's exiting flag that Play
            // reads.
            play.Click(400, 535);
            Assert.True(play.Exiting);
        }

        [Fact]
        public void HoveringARobotInspectsAndHoldsIt()
        {
            using var play = new Play();
            play.NewGame();
            Robot bot = play.Bots[0];
            // Moves the real pointer onto the robot, truncating its float position, and gives the
            // game two frames to see it. No button is pressed, so hovering alone must set mobot
            // and stop the robot.
            Play.X($"mousemove {(int)bot.loc.X} {(int)bot.loc.Y}");
            play.Step(2);
            Assert.Same(bot, play.Get<Robot>("mobot"));
            Assert.Equal(Behavior.Stop, bot.act);
        }

        [Fact]
        public void DroppedRobotStaysInHoldingAndReturnsFromNowhere()
        {
            using var play = new Play();
            play.NewGame();
            Robot bot = play.Bots[0];
            // Dropped at (320,230), the robot must join Holding and land within 3 pixels of the
            // drop point.
            play.Drag(bot, 320, 230);
            Assert.Equal(Chamber.Holding, bot.chamber);
            Assert.InRange(Vector2.Distance(bot.loc, new Vector2(320, 230)), 0, 3);

            Vector2 start = bot.loc;
            // A drop at (460,200) must leave the robot in Holding, back within 3 pixels of where
            // this drag began.
            play.Drag(bot, 460, 200);
            Assert.Equal(Chamber.Holding, bot.chamber);
            Assert.InRange(Vector2.Distance(bot.loc, start), 0, 3);
        }

        [Fact]
        public void ExamIdentifiesAndSendsTheFormerOneToHolding()
        {
            using var play = new Play();
            play.NewGame();
            // An unidentified robot is added straight to Holding; dropping it at (100,500) must
            // put it in Exam and identify it.
            Robot stranger = play.AddBot(320, 230, Chamber.Holding);
            play.Drag(stranger, 100, 500);
            Assert.Equal(Chamber.Exam, stranger.chamber);
            Assert.True(stranger.identified);

            // The exam takes one robot at a time, so moving a breeder in must push the earlier
            // occupant out to Holding.
            play.Drag(play.Bots[0], 100, 500);
            Assert.Equal(Chamber.Exam, play.Bots[0].chamber);
            Assert.Equal(Chamber.Holding, stranger.chamber);
        }

        [Fact]
        public void BreedButtonMakesAChildForTwoScrapOnlyWithTwoBreeders()
        {
            using var play = new Play();
            play.NewGame();
            // With both starting robots breeding, a click at (370,398) must add an unidentified
            // child to Holding and cost 2 scrap, taking 10 to 8.
            play.Click(370, 398);
            Assert.Equal(3, play.Bots.Count);
            Assert.Equal(Chamber.Holding, play.Bots[2].chamber);
            Assert.False(play.Bots[2].identified);
            Assert.Equal(8, play.Get<int>("curScrap"));

            // Moving one parent out directly leaves a single breeder, so the same click must
            // change neither the robot count nor the scrap.
            play.Bots[0].chamber = Chamber.Holding;
            play.Click(370, 398);
            Assert.Equal(3, play.Bots.Count);
            Assert.Equal(8, play.Get<int>("curScrap"));
        }

        [Fact]
        public void ShredderRemovesTheRobotForOneScrap()
        {
            using var play = new Play();
            play.NewGame();
            // A third robot is added first, because a round left with fewer than two robots ends,
            // as the last test shows.
            play.AddBot(320, 230, Chamber.Holding);
            Robot bot = play.Bots[0];
            // Dropped at (125,110), the robot must be gone from bots and the scrap must rise by
            // one, from 10 to 11.
            play.Drag(bot, 125, 110);
            Assert.DoesNotContain(bot, play.Bots);
            Assert.Equal(11, play.Get<int>("curScrap"));
        }

        [Fact]
        public void RobotInTheTestChamberWalksNorthAndScrollsTheArena()
        {
            using var play = new Play();
            play.NewGame();
            // A third robot is needed because the test chamber refuses drops while only two robots
            // exist, as the rule tests show.
            play.AddBot(320, 230, Chamber.Holding);
            Robot bot = play.Bots[0];
            play.Drag(bot, 620, 370);
            Assert.Equal(Chamber.Test, bot.chamber);
            // Steps until testProgress moves, capped at 900 frames so that a robot that never
            // advances fails the test instead of hanging it.
            for (int i = 0; i < 900 && play.Get<int>("testProgress") == 0; i++)
                play.Step();
            Assert.True(play.Get<int>("testProgress") > 0);
            Assert.Equal(Chamber.Test, bot.chamber);
        }

        [Fact]
        public void FewerThanTwoRobotsEndsTheGameAndAClickGoesBackToTheMenu()
        {
            using var play = new Play();
            play.NewGame();
            // Removing a robot from the list directly leaves one, and a single frame must be
            // enough to reach GameOver.
            play.Bots.RemoveAt(0);
            play.Step();
            Assert.Equal(GameState.GameOver, play.Get<GameState>("gamestate"));
            play.Click(400, 300);
            Assert.Equal(GameState.Menu, play.Get<GameState>("gamestate"));
            // A second NewGame after game over must start a round with two robots again.
            play.NewGame();
            Assert.Equal(GameState.Running, play.Get<GameState>("gamestate"));
            Assert.Equal(2, play.Bots.Count);
        }
    }
}
