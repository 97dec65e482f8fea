/*
 * Three xUnit tests each drive a game inside GameThread.Run. Each calls Start, then advances
 * frames with Step and issues clicks on the home map. They check positions, clock time, dialog
 * state and which map holds each character. They cover walks halted by walls and by a living
 * character, an exit's dialog and its answer, and skeletons that change map when another map is
 * activated.
 */
using Microsoft.Xna.Framework;
using fess.RPG;
using Xunit;

namespace fess.Tests
{
    public class WorldTests
    {
        [Fact]
        public void WallsAndLivingCharactersStopAWalk()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var fess = game.fess.Character;
                game.home.Clicked(new Vector2(192, 0), true);
                game.Step();
                Assert.True(game.home.justMoved);
                // With 200 steps in all, fess stops at (192, 45) instead of the clicked (192, 0).
                // The clock reads 3.19 to 3.21 seconds, about 16 ms per step.
                game.Step(199);
                Assert.Equal(new Vector2(192, 45), fess.Position);
                Assert.InRange(game.time.TotalSeconds, 3.19, 3.21);

                fess.Position = game.daenur.Character.Position + new Vector2(0, 100);
                // Fess starts 100 below daenur and the target lies 20 below, so the walk must halt
                // 26 to 27 units away instead.
                game.home.Clicked(game.daenur.Character.Position + new Vector2(0, 20), true);
                game.Step(150);
                Assert.InRange((fess.Position - game.daenur.Character.Position).Length(), 26, 27);
            });
        }

        [Fact]
        public void AnExitAsksOnceAndItsAnswerTakesFessThere()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var fess = game.fess.Character;
                fess.Position = new Vector2(416, 420);
                game.home.Clicked(new Vector2(416, 530), true);
                game.Step(60);
                Assert.True(game.IsInDialog);
                Assert.Single(game.Buttons("Таверна"));
                Assert.Empty(game.Buttons("Кладбище"));
                // Space closes the dialog without choosing anything.
                game.Press(Microsoft.Xna.Framework.Input.Keys.Space);
                game.Step(30);
                Assert.False(game.IsInDialog);

                // Walking back up to y 400 and down again reopens the exit dialog so that Answer
                // can pick Таверна.
                game.home.Clicked(new Vector2(416, 400), true);
                game.Step(60);
                game.home.Clicked(new Vector2(416, 530), true);
                game.Step(60);
                game.Answer("Таверна");
                game.Step();
                Assert.False(game.IsInDialog);
                Assert.Same(game.tavern, game.fess.Map);
                // The tile (3, 9) scaled by 32 gives (96, 288).
                Assert.Equal(new Vector2(3, 9) * 32, fess.Position);
                Assert.Contains(game.fess, game.tavern.toShow);
                Assert.DoesNotContain(game.fess, game.home.characters);
            });
        }

        [Fact]
        public void SkeletonsFollowFessUnlessTheObeliskKeepsThem()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var follower = new Skeleton(1);
                game.home.AddCharacter(follower, new Vector2(300, 300), false, true);
                game.tavern.Activate();
                Assert.Same(game.tavern, follower.Map);
                Assert.Contains(follower, game.tavern.toShow);

                game.cemetery.Activate();
                var bloody = new Skeleton(1, true);
                game.cemetery.AddCharacter(bloody, new Vector2(300, 300), false, true);
                // After home is activated, the first skeleton stays on the cemetery, while the one
                // built with true moves to home.
                game.home.Activate();
                Assert.Same(game.cemetery, follower.Map);
                Assert.Contains(follower, game.cemetery.toShow);
                Assert.Same(game.home, bloody.Map);
                Assert.Contains(bloody, game.home.toShow);
            });
        }
    }
}
