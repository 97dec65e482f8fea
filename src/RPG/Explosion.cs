/*
 * Blast effect: on creation it draws fire and seven staggered dark splatters and calls MassDamage
 * at once. After SpawnDelay, its first Update throws out non-exploding projectile fragments and
 * ends.
 */
using System;
using Microsoft.Xna.Framework;

using fess.Maps;
using fess.Graphics;

namespace fess.RPG {
  class Explosion : IActive {
        //time between explosion and the first effect results
        private const float SpawnDelay = 0.15f;
        private GenericMap map;

        private float power;
        private ActionCharacter maker;

        private TimeSpan start;
        private Vector2 center;

        public Explosion(Vector2 place, float power, ActionCharacter maker, GenericMap map) {
            this.map = map;
            this.power = power;
            this.maker = maker;

            this.center = place;
            map.drawables.Add(new FX(FXResources.fire1, place, 0*(float)(Math.PI*2*Misc.Rand.NextDouble()), 1.0f, map.game.time));
            for (var i = 0; i < 7; i++) {
                var ang = Misc.RandAngle();
                // Splatters land up to 30 px from the center, each starting 0.1 s after the
                // previous one.
                map.drawables.Add(new BloodSplatter(FXResources.blood, (place + (((float)Misc.Rand.NextDouble()*30).ModArg(ang))), Vector2.Zero, map.game.time + TimeSpan.FromSeconds(i*0.1), map.passMap, Color.FromNonPremultiplied(0, 0, 0, 50), false, 10f / 13f));

            }

            // Example: power 6 passes 35 and 6 here.
            map.MassDamage(place, power*5+5, maker, (int)power);
            
            this.start = map.game.time;
        }
        

        public bool Update(TimeSpan time) {
            if ((time-start).TotalSeconds < SpawnDelay) return true;
            
            // This spawns ceil(power/3) fragments, so power 6 gives 2 and power 7 gives 3. Each
            // starts up to 10 px from the center with half the power and does not explode, so
            // blasts don't chain.
            for (var i = 0; i<power/3; i++) {
                var ang = Misc.RandAngle();
                var direction = ((float)(Misc.Rand.NextDouble()*10)).ModArg(ang);
                map.activities.Add(new Projectile(center+direction, direction, power/2, false, maker, map));
            }

            // Returning false ends the explosion after this single spawn.
            return false;
        }

    }
}
