using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using fess.RPG;
using fess.Screens;
using Xunit;

namespace fess.Tests
{
    public class StoryTests
    {
        static void TalkToTheEnd(TestGame game)
        {
            for (int i = 0; i < 20 && game.IsInDialog; i++)
                game.Press(Keys.Space);
            Assert.False(game.IsInDialog);
        }

        static void Talk(TestGame game, ActionCharacter whom)
        {
            game.fess.Character.Position = whom.Character.Position + new Vector2(0, 40);
            game.Step();
            Assert.Equal("Поговорить", game.fess.Map.interaction);
            game.Press(Keys.E);
            Assert.True(game.IsInDialog);
        }

        [Fact]
        public void DaenursTasksComeInTheirOrder()
        {
            GameThread.Run(game =>
            {
                game.Start();
                Talk(game, game.daenur);
                game.fess.Character.Position += new Vector2(0, 200);
                game.Step(2);
                Assert.False(game.IsInDialog);
                Assert.Equal(FessGame.CemeteryQuestStatus.Unknown, game.CemeteryQuest);
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.Equal(FessGame.CemeteryQuestStatus.Began, game.CemeteryQuest);

                game.CemeteryQuest = FessGame.CemeteryQuestStatus.Undeads;
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.True(game.turnUndead);

                game.CemeteryQuest = FessGame.CemeteryQuestStatus.Done;
                for (int i = 0; i < 2; i++)
                {
                    var destroyed = new Skeleton(1);
                    game.cemetery.AddCharacter(destroyed, new Vector2(300, 300), true, true);
                    destroyed.Health = 0;
                }
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.Equal(FessGame.CemeteryQuestStatus.Reported, game.CemeteryQuest);
                Assert.Equal(2, game.rank);

                Talk(game, game.daenur);
                game.Press(Keys.Space);
                game.Step(2);
                game.Answer("Огонь");
                TalkToTheEnd(game);
                game.Step(70);
                Assert.Equal(2, game.fess.Level);
                Assert.True(game.fireBonus);
                Assert.False(game.undeadBonus);

                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.Equal(FessGame.CaveQuestStatus.Began, game.CaveQuest);

                game.CaveQuest = FessGame.CaveQuestStatus.Done;
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                game.Step(70);
                Assert.IsType<Victory>(Assert.Single(game.screens));
            });
        }
    }
}
