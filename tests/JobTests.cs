using System.Collections.Generic;
using System.Reflection;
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
            foreach (FieldInfo field in typeof(GameLogic).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object value = field.GetValue(play.Game);
                if (field.FieldType == typeof(Texture2D) || field.FieldType == typeof(SpriteFont))
                    Assert.NotNull(value);
                else if (value is IEnumerable<Texture2D> textures)
                    Assert.All(textures, Assert.NotNull);
            }
        }
    }
}
