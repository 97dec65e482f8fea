/*
 * Plays through story lines on the shared game. Talk stands Фесс 40 units below someone, checks
 * that the offered interaction is talking, and presses E. TalkToTheEnd presses Space until the
 * dialog closes. Tests set quest fields directly to skip ahead to the step they check, and cover
 * Daenur's quest order and rewards, the cemetery's waves of skeletons and their calming, the
 * tavern owner's drink cooldown, and the cave fight.
 */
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
            // At most 20 presses, so a dialog that never closes fails the assert below instead of
            // looping forever.
            for (int i = 0; i < 20 && game.IsInDialog; i++)
                game.Press(Keys.Space);
            Assert.False(game.IsInDialog);
        }

        static void Talk(TestGame game, ActionCharacter whom)
        {
            game.fess.Character.Position = whom.Character.Position + new Vector2(0, 40);
            game.Step();
            // The interaction is checked one frame after moving, before E is pressed.
            Assert.Equal("Поговорить", game.fess.Map.interaction);
            game.Press(Keys.E);
        }

        [Fact]
        public void DaenursTasksComeInTheirOrder()
        {
            GameThread.Run(game =>
            {
                game.Start();
                Talk(game, game.daenur);
                Assert.True(game.IsInDialog);
                // Walking 200 units away closes the dialog, and the quest stays Unknown until a
                // talk is played to its end.
                game.fess.Character.Position += new Vector2(0, 200);
                game.Step(2);
                Assert.False(game.IsInDialog);
                Assert.Equal(FessGame.CemeteryQuestStatus.Unknown, game.CemeteryQuest);
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.Equal(FessGame.CemeteryQuestStatus.Began, game.CemeteryQuest);

                // Skips ahead to the point where the graves have woken, so the next talk grants
                // turnUndead.
                game.CemeteryQuest = FessGame.CemeteryQuestStatus.Undeads;
                Talk(game, game.daenur);
                TalkToTheEnd(game);
                Assert.True(game.turnUndead);

                game.CemeteryQuest = FessGame.CemeteryQuestStatus.Done;
                // Two destroyed skeletons are added to the cemetery before reporting. After the
                // report the test expects rank 2.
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
                // One Space press and two frames come before the answer "Огонь" is clicked. That
                // answer sets fireBonus and leaves undeadBonus unset.
                game.Press(Keys.Space);
                game.Step(2);
                game.Answer("Огонь");
                TalkToTheEnd(game);
                // The level is checked only after 70 more frames have passed.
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
                // Finishing the cave quest and reporting it leaves Victory as the only screen.
                Assert.IsType<Victory>(Assert.Single(game.screens));
            });
        }

        static Skeleton WakeFirstGrave(TestGame game)
        {
            game.Start();
            game.CemeteryQuest = FessGame.CemeteryQuestStatus.Began;
            game.cemetery.Activate();
            // Standing at this point wakes exactly one skeleton, and destroying it moves the quest
            // to Undeads.
            game.fess.Character.Position = new Vector2(592, 340);
            game.Step();
            var first = (Skeleton)Assert.Single(game.cemetery.enemiesToShow);
            first.DealDamage(1000, game.fess, game.time);
            Assert.Equal(FessGame.CemeteryQuestStatus.Undeads, game.CemeteryQuest);
            return first;
        }

        static ActionCharacter[] Living(System.Collections.Generic.List<ActionCharacter> side)
        {
            // Only the characters on the given side that are not dead.
            return side.Where(c => !c.Dead).ToArray();
        }

        [Fact]
        public void DestroyingTheSecondWaveWakesAllTheRest()
        {
            GameThread.Run(game =>
            {
                WakeFirstGrave(game);
                var second = Living(game.cemetery.enemiesToShow);
                // Two skeletons rise after the first one is destroyed.
                Assert.Equal(2, second.Length);
                foreach (var skeleton in second)
                    skeleton.DealDamage(1000, game.fess, game.time);
                var rest = Living(game.cemetery.enemiesToShow);
                // Destroying that second wave wakes five more, so 1 + 2 + 5 = 8 are counted as
                // destroyed below.
                Assert.Equal(5, rest.Length);
                foreach (var skeleton in rest)
                    skeleton.DealDamage(1000, game.fess, game.time);
                Assert.Equal(FessGame.CemeteryQuestStatus.Done, game.CemeteryQuest);
                Assert.Equal(8, game.cemetery.DestroyedUndeads);

                var from = new Vector2(720, 520);
                // The same short move is blocked for a skeleton and allowed for Фесс.
                Assert.Equal(from, game.cemetery.MoveObject(from, new Vector2(720, 490), 13, new Skeleton(1)));
                Assert.Equal(new Vector2(720, 490), game.cemetery.MoveObject(from, new Vector2(720, 490), 13, game.fess));
            });
        }

        [Fact]
        public void LayingTheSecondWaveToRestEndsTheTask()
        {
            GameThread.Run(game =>
            {
                game.turnUndead = true;
                WakeFirstGrave(game);
                // Set again because Start, called inside WakeFirstGrave, resets turnUndead to
                // false.
                game.turnUndead = true;
                foreach (Skeleton skeleton in Living(game.cemetery.enemiesToShow))
                {
                    // The first talk makes the skeleton non-hostile and keeps it shown, and the
                    // second calms it.
                    Talk(game, skeleton);
                    Assert.False(skeleton.hostile);
                    Assert.Contains(skeleton, game.cemetery.toShow);
                    Talk(game, skeleton);
                    Assert.True(skeleton.calmed);
                }
                // Mana left after calming the two skeletons of the second wave is expected to be
                // 25 - 2 × 7 = 11, within 0.5.
                Assert.Equal(25 - 2 * 7, game.fess.Mana, 0.5);
                Assert.Equal(FessGame.CemeteryQuestStatus.Done, game.CemeteryQuest);
                // Only the skeleton from the first grave was destroyed, since the other two were
                // calmed.
                Assert.Equal(1, game.cemetery.DestroyedUndeads);

                var calmed = game.cemetery.toShow.OfType<Skeleton>().Last();
                game.fess.Character.Position = calmed.Character.Position + new Vector2(0, 40);
                game.Step();
                // A calmed skeleton offers "Поднять мертвеца", and pressing E leaves it alive and
                // shown.
                Assert.Equal("Поднять мертвеца", game.cemetery.interaction);
                game.Press(Keys.E);
                Assert.False(calmed.Dead);
                Assert.Contains(calmed, game.cemetery.toShow);

                // Pressing E at the obelisk's spot is expected to leave obeliskActive false.
                game.fess.Character.Position = new Vector2(720, 450);
                game.Press(Keys.E);
                Assert.False(game.cemetery.obeliskActive);
            });
        }

        [Fact]
        public void TheTavernOwnerPoursOnceInThreeMinutes()
        {
            GameThread.Run(game =>
            {
                game.Start();
                game.tavern.Activate();
                var owner = game.tavern.characters.OfType<TavernOwner>().Single();
                // With mana at 0, the drink's effect reads directly as the amount it gives: 30% of
                // MaxMana.
                game.fess.Mana = 0;
                Talk(game, owner);
                Assert.True(game.IsInDialog);
                game.Step(2);
                game.Answer("Выпить");
                Assert.Equal(game.fess.MaxMana * 0.3, game.fess.Mana, 0.5);
                game.Step(2);
                // Talking again straight away opens no dialog.
                Talk(game, owner);
                Assert.False(game.IsInDialog);
                // Moves the game's clock three minutes forward instead of stepping 180000 / 16 =
                // 11250 frames.
                game.time += System.TimeSpan.FromMinutes(3);
                Talk(game, owner);
                Assert.True(game.IsInDialog);
            });
        }

        [Fact]
        public void GelmirsTalkEndsInTheFightAndAllSevenDownEndTheTask()
        {
            GameThread.Run(game =>
            {
                game.Start();
                game.CaveQuest = FessGame.CaveQuestStatus.Began;
                game.caveOut.Activate();
                var group = game.caveOut.characters.Where(c => c != game.fess).ToList();
                Assert.Empty(game.caveOut.enemiesToShow);
                // Coming within 80 units of the first of the group starts the dialog on the next
                // frame, with no key pressed.
                game.fess.Character.Position = group[0].Character.Position + new Vector2(0, 80);
                game.Step();
                Assert.True(game.IsInDialog);
                TalkToTheEnd(game);
                Assert.Equal(FessGame.CaveQuestStatus.Fighting, game.CaveQuest);
                // Once the talk ends, seven characters are shown as enemies and the quest is
                // Fighting.
                Assert.Equal(7, game.caveOut.enemiesToShow.Count);
                // Moving Фесс away and stepping two frames must not start the talk again.
                game.fess.Character.Position = new Vector2(120, 1230);
                game.Step(2);
                Assert.False(game.IsInDialog);
                // Every caveOut character other than Фесс is destroyed, which finishes the quest.
                foreach (var enemy in group)
                    enemy.DealDamage(1000, game.fess, game.time);
                Assert.Equal(FessGame.CaveQuestStatus.Done, game.CaveQuest);
            });
        }
    }
}
