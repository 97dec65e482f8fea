/*
 * Checks combat rules on the shared game. Each test starts a new game, places level-1 skeletons
 * with Put, and lets 70 frames pass before acting. It then clicks or calls attack methods directly
 * and asserts on health, mana and the tavern's list of enemies.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using fess.RPG;
using Xunit;

namespace fess.Tests
{
    public class FightTests
    {
        /// <summary>
        /// The enemy flag picks the skeleton's side, and show goes straight to AddCharacter.
        /// </summary>
        static Skeleton Put(TestGame game, Vector2 position, bool enemy, bool show = true)
        {
            var skeleton = new Skeleton(1);
            game.home.AddCharacter(skeleton, position, enemy, show);
            return skeleton;
        }

        [Fact]
        public void AStrikeHurtsOnlyWithinReach()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var target = Put(game, game.fess.Character.Position + new Vector2(150, 0), true);
                // 40 frames of 16 ms, 640 ms of game time, are not enough for the blow to land on
                // a target 150 units away.
                game.Step(70);
                game.home.Clicked(target.Character.Position, true);
                game.Step(40);
                Assert.Equal(target.MaxHealth, target.Health);
                game.Step(60);
                Assert.True(target.Health < target.MaxHealth);
                // The blow lands only once Фесс has walked to between 26 and 35 units of the
                // target.
                Assert.InRange((target.Character.Position - game.fess.Character.Position).Length(), 26, 35);
            });
        }

        [Fact]
        public void AFireballsExplosionHurtsAllInRangeItsCasterToo()
        {
            GameThread.Run(game =>
            {
                game.Start();
                // Fessʼs allies stand 40 units (near) and 100 units (far) to his right, and the
                // blast is aimed 80 units above him.
                game.fess.Character.Position = new Vector2(192, 80);
                var near = Put(game, new Vector2(232, 80), false, false);
                var far = Put(game, new Vector2(292, 80), false, false);
                game.Step(70);
                game.home.Clicked(new Vector2(192, 0), false);
                // Casting takes more than 9 mana at once, before any frame passes.
                Assert.True(game.fess.Mana < game.fess.MaxMana - 9);
                // Steps until Фесс is first hurt, for at most 60 frames, so the checks below run
                // right after the blast instead of at a fixed time.
                for (int i = 0; i < 60 && game.fess.Health == game.fess.MaxHealth; i++)
                    game.Step();
                Assert.True(game.fess.Health < game.fess.MaxHealth);
                Assert.True(near.Health < near.MaxHealth);
                Assert.Equal(far.MaxHealth, far.Health);
            });
        }

        [Fact]
        public void ALivingCharacterStopsAFireArrowAndADeadOneDoesNot()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var fess = game.fess.Character.Position;
                // The dead skeleton stands halfway between Фесс and the living one, right in the
                // arrow's path.
                var dead = Put(game, fess + new Vector2(80, 0), true);
                dead.Health = 0;
                var living = Put(game, fess + new Vector2(160, 0), true);
                game.Step(70);
                game.home.Clicked(living.Character.Position, false);
                game.Step(60);
                // Only the far, living skeleton is checked, so this passes only if the arrow went
                // through the dead one.
                Assert.True(living.Health < living.MaxHealth);
            });
        }

        [Fact]
        public void TheClosestTargetIsTheNearestLivingCharacterOfTheOtherSide()
        {
            GameThread.Run(game =>
            {
                game.Start();
                var place = game.fess.Character.Position;
                // The dead foe at 20 and the ally at 30 are both nearer than the foe at 100, and
                // both must be passed over.
                var deadFoe = Put(game, place + new Vector2(20, 0), true);
                deadFoe.Health = 0;
                Put(game, place + new Vector2(30, 0), false, false);
                var foe = Put(game, place + new Vector2(100, 0), true);
                Put(game, place + new Vector2(200, 0), true);
                var friend = Put(game, place + new Vector2(250, 0), false);
                Assert.Same(foe, game.home.GetClosestTarget(place, false));
                // From 200 along, the friend at 250 is 50 away. That beats the ally at 30 (170
                // away) and Фесс (200 away), while the foe standing there is on the searcher's own
                // side.
                Assert.Same(friend, game.home.GetClosestTarget(place + new Vector2(200, 0), true));
                game.home.ChangeFaction(friend, true);
                game.home.RemoveCharacter(game.fess);
                // Null is expected even though the ally put at 30 with show false is still on that
                // side.
                Assert.Null(game.home.GetClosestTarget(place, true));
            });
        }

        [Fact]
        public void HurtingAGuestTurnsTheTavernGuardsOnFess()
        {
            GameThread.Run(game =>
            {
                game.Start();
                game.tavern.Activate();
                // The guest is the first tavern character whose type is exactly ActionCharacter,
                // not a subclass.
                var guest = game.tavern.characters.First(c => c.GetType() == typeof(ActionCharacter));
                Assert.Empty(game.tavern.enemiesToShow);
                game.Step(70);
                // Standing 30 units below the guest puts Фесс within melee reach, after the 70
                // frames above.
                game.fess.Character.Position = guest.Character.Position + new Vector2(0, 30);
                game.fess.MeleeAttack(guest);
                // Five characters turn hostile, Atlika among them, and the hurt guest is not one
                // of them.
                Assert.Equal(5, game.tavern.enemiesToShow.Count);
                Assert.Contains(game.tavern.characters.OfType<Atlika>().Single(), game.tavern.enemiesToShow);
                Assert.DoesNotContain(guest, game.tavern.enemiesToShow);
                var said = game.tavern.messages.Count;
                // A second blow from Фесс adds no message, so the tavern's reaction is said only
                // once.
                guest.DealDamage(1, game.fess, game.time);
                Assert.Equal(said, game.tavern.messages.Count);
                // 600 frames are about 9.6 s of game time, enough for the guards to reach Фесс and
                // hurt him.
                game.Step(600);
                Assert.True(game.fess.Health < game.fess.MaxHealth);
            });
        }
    }
}
