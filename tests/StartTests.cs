/*
 * Checks that the first screen is the splash and that one key leads from it into the home map.
 * Also checks that home's pass map stops moves at its walls.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FuncWorks.XNA.XTiled;
using fess.Screens;
using Xunit;

namespace fess.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheSplashComesFirstAndAKeyOpensHome()
        {
            GameThread.Run(game =>
            {
                var splash = Assert.IsType<Splash>(Assert.Single(GameThread.firstScreens));
                // Other tests may have replaced the screens by now, so the splash recorded after
                // the first frame is put back alone before Enter is pressed.
                game.screens.Clear();
                game.screens.Add(splash);
                game.Press(Keys.Enter);
                Assert.IsType<Adventure>(Assert.Single(game.screens));
                Assert.Same(game.home, game.fess.Map);
                Assert.Contains(game.daenur, game.home.characters);
                Assert.Equal(new[] { game.fess }, game.home.toShow);
            });
        }

        [Fact]
        public void PassMapWallsStopAMove()
        {
            GameThread.Run(game =>
            {
                // Loads home through the game's own content manager and builds the pass map from
                // it.
                var passMap = new PassMap(game.Content.Load<Map>("home"));
                // MoveObject returns where a body of size 13 stops on its way from the first point
                // to the second, and these are the expected stopping points.
                Assert.Equal(new Vector2(192, 45), passMap.MoveObject(new Vector2(192, 288), new Vector2(192, -100), 13));
                Assert.Equal(new Vector2(45, 288), passMap.MoveObject(new Vector2(192, 288), new Vector2(-100, 288), 13));
                // This target is open, so the move reaches it unchanged.
                Assert.Equal(new Vector2(300, 350), passMap.MoveObject(new Vector2(192, 288), new Vector2(300, 350), 13));
                Assert.Equal(new Vector2(531, 101), passMap.MoveObject(new Vector2(527, 97), new Vector2(591, 161), 13));
                Assert.Equal(new Vector2(542, 117), passMap.MoveObject(new Vector2(540, 115), new Vector2(542, 117), 13));
                Assert.Equal(new Vector2(147, 92), passMap.MoveObject(new Vector2(145, 90), new Vector2(147, 92), 13));
            });
        }
    }
}
