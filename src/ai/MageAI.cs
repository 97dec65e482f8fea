/*
 * Caster AI that walks each update toward the nearest combat spot from which a living opponent is
 * in line of fire, facing the foe closest to that spot. If mana allows, it shoots a visible
 * opponent, using a fireball when the closest target to that opponent is null or over 100 px away.
 * Update always returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace fess {
  class MageAI : IAI {
    private RPG.ActionCharacter me;
    //what to hit? (enemies or party?)
    bool enemy;

    List<Vector2> attackPoints;

    GotoAI move;

    public MageAI(RPG.ActionCharacter me, bool enemy, List<Vector2> attackPoints) {
      this.me = me;
      this.enemy = enemy;
      // Each mage keeps its own copy of the spots, each moved up to 30 px in a random direction.
      this.attackPoints = attackPoints.Select(p => p + ((float)Misc.Rand.NextDouble()*30).ModArg(Misc.RandAngle())).ToList();
      // The Vector2.Zero target stays until Update finds a good spot.
      move = new GotoAI(me, me.Character.Position, Vector2.Zero);
      move.CloseDist = 60;
      move.FarDist = 80;
    }
    public double Priority {
      get { return 5; }
    }

    public bool IsGood(Vector2 point) {
      // GetFaction(!enemy) is the side this mage shoots at.
      foreach (var p in me.Map.GetFaction(!enemy)) {
        if (!p.Dead && CanShoot(point, p.Character.Position)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// This checks range (200 px) and a clear path for a 15-sized body up to a point 33 px short of
    /// the target. Example: from (0,0) to (100,0) it tests reaching (67,0).
    /// </summary>
    public bool CanShoot(Vector2 from, Vector2 to) {
      var vec = to - from;
      if (vec.Length()>200) return false;
      var unit = vec*33/vec.Length();
      var target = to-unit;
      var actual = me.Map.MoveObject(from, target, 15, me);
      return actual == target;
    }

    public bool Update(TimeSpan time) {
     var goTo = 
       (from p in attackPoints where IsGood(p) orderby (p-me.Character.Position).Length() select p
        ).ToList();
     // With no good spot, move keeps its previous targets.
     if (goTo.Count>0) {
       move.targetPos = goTo[0];
       move.targetDir = me.Map.GetClosestTarget(goTo[0], !enemy).Character.Position;
     }

     move.Update(time);
     
     if (me.Mana>=FessGame.FireArrowCost) {
       RPG.ActionCharacter target = null;
       
       bool big = false;
       foreach (var opponent in me.Map.GetFaction(!enemy)) {
         if (!opponent.Dead && CanShoot(me.Character.Position, opponent.Character.Position)) {
           target = opponent;
           // Without fireball mana, the first visible opponent gets an arrow.
           if (me.Mana<FessGame.FireballCost) break;
           var closest = me.Map.GetClosestTarget(opponent.Character.Position, !enemy);
           // Another target is close to this opponent, so the search continues. If no isolated one
           // turns up, the last visible opponent gets an arrow.
           if (closest!=null&&(closest.Character.Position-opponent.Character.Position).Length()<=100) continue;
           big = true;
           break;
         }
       }
       if (target!=null) {
         if (big) {
           me.Fireball(target.Character.Position);
         } else {
           me.FireArrow(target.Character.Position);
         }
       }

     }
     return true;

    }
  }
}
