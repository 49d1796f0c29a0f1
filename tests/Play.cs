using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

// Every test opens the game's one window, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoboRancher.Tests
{
    /// <summary>
    /// Test helper: one real GameLogic under Xvfb. Step runs a frame as the game's own loop does
    /// (SDL's event pump, then a tick), input is real X input from xdotool, and the game's private
    /// fields are read and set by reflection.
    /// </summary>
    public sealed class Play : IDisposable
    {
        public readonly GameLogic Game = new GameLogic();
        readonly object platform;
        readonly MethodInfo pump;

        public Play()
        {
            Game.RunOneFrame();
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pump = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            // With no window manager the window gets the keyboard only once it is mapped and focused.
            X("search --name . windowmap --sync windowfocus --sync");
            Step();
        }

        public void Dispose()
        {
            Game.Dispose();
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                pump.Invoke(platform, null);
                Game.RunOneFrame();
            }
        }

        /// <summary>
        /// Whether the game has told its platform to end the run loop.
        /// </summary>
        public bool Exiting
        {
            get { return (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform) > 0; }
        }

        public static void X(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
        }

        public void Click(int x, int y)
        {
            X($"mousemove {x} {y}");
            Step();
            X("mousedown 1");
            Step(2);
            X("mouseup 1");
            Step();
        }

        public T Get<T>(string name)
        {
            return (T)Field(name).GetValue(Game);
        }

        static FieldInfo Field(string name)
        {
            return typeof(GameLogic).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Presses on the robot, moves to (x, y) and lets go there.
        /// </summary>
        public void Drag(Robot bot, int x, int y)
        {
            X($"mousemove {(int)bot.loc.X} {(int)bot.loc.Y}");
            Step();
            X("mousedown 1");
            Step();
            X($"mousemove {x} {y}");
            Step(2);
            X("mouseup 1");
            Step();
        }

        public void NewGame()
        {
            Click(400, 425);
            // The game ignores the arena for 30 updates after New Game.
            Step(30);
        }

        /// <summary>
        /// Adds a robot with middling genes and a weapon, as a new game's robots have.
        /// </summary>
        public Robot AddBot(float x, float y, Chamber chamber)
        {
            Robot bot = new Robot(new Vector2(x, y), chamber, new float[5] { 0.3f, 0.3f, 0.3f, 0.3f, 0.3f });
            Bots.Add(bot);
            return bot;
        }

        public List<Robot> Bots
        {
            get { return Get<List<Robot>>("bots"); }
        }

        public void Key(string key)
        {
            X("keydown " + key);
            Step(2);
            X("keyup " + key);
            Step();
        }
    }
}
