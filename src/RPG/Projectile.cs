/*
 * A bolt that flies in a straight line from flyFrom at Speed and asks the map each update how far
 * it may actually move. When blocked, it spawns an Explosion or deals area damage just ahead of
 * itself. It leaves a fading fire trail and disappears without effect once power/7 seconds have
 * passed.
 */
using System;
using Microsoft.Xna.Framework;

using fess.Maps;
using fess.Graphics;

namespace fess.RPG {
  class Projectile : IActive {
        //speed in pixels per millisecond

        private const float Speed = 0.25f;
        //power/7 is a lifetime in seconds
        private const float SpawnPause = 0.005f;

        private GenericMap map;

        private float power;
        private ActionCharacter maker;

        private Vector2 flyFrom;
        private Vector2 direction;
        
        private Vector2 lastPos;

        //absolute time of beginning of the flight
        private TimeSpan start;
        private TimeSpan lastSpawn;

        float lifetime;

        bool explode;

        public Projectile(Vector2 flyFrom, Vector2 direction, float power, bool explode, ActionCharacter maker, GenericMap map) {
            this.map = map;
            this.power = power;
            this.maker = maker;
            this.flyFrom = flyFrom;
            // Normalizing makes Speed alone set how fast it travels.
            this.direction = direction/direction.Length();
            this.explode = explode;
            start=map.game.time;
            lastSpawn = start;
            lastPos = flyFrom;
            lifetime = power / 7f;
            map.drawables.Add(new FX(FXResources.fire2, this.lastPos, Misc.RandAngle(), explode ? 0.10f : 0.05f, map.game.time));
        }

        public bool Update(TimeSpan time) {
            var timePct = (time-start).TotalSeconds/ lifetime;
            if (timePct>1) return false;
            // The position is recomputed from the start each time rather than accumulated, so
            // after 400 ms it is 100 px from flyFrom.
            var target = flyFrom +direction*(float)((time-start).TotalMilliseconds*Speed);
            var actual = map.MoveObject(lastPos, target, 10);
            // A move was wanted but the map allowed none, so this counts as an impact.
            if (target!=lastPos && actual==lastPos) {
                if (explode) {
                    map.activities.Add(new Explosion(lastPos, power, maker, map));
                }
                else
                    map.MassDamage(lastPos+direction*10, power*5, maker, (int)power);
                
                return false;
            }
            lastPos = actual;
            // A trail puff is added at most every 5 ms, and its alpha falls from 255 toward 0 as
            // the lifetime runs out.
            if ((time - lastSpawn).TotalSeconds > SpawnPause) {
                map.drawables.Add(new FX(FXResources.fire2, lastPos, Misc.RandAngle(), explode?0.10f:0.05f, time, 
                    Color.FromNonPremultiplied(255, 255, 255, (int)((1 - timePct) * 255))));
                lastSpawn = time;
            }
            return true;
        }
    }
}
