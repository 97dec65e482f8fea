/*
 * Models a combat character: health and mana pools derived from stats and level, attacks gated by
 * a shared cooldown, damage with knockback and effects, and a priority-ordered list of AI
 * behaviours. It works through its map: attacks read the game clock through map.game, projectiles
 * and effects go into the map's activity and drawable lists, and movement goes through
 * map.MoveObject, so Map must be set before any of these run. Dropping Health to zero plays the
 * death animation, spawns blood and raises Death once. Skeleton overrides this with no bleeding, a
 * Talk that either turns it or lays it to rest, and a MakeUndead that revives a laid-to-rest
 * skeleton at its stored health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fess.Graphics;
using fess.Screens;
using fess.Maps;

namespace fess.RPG
{
    class ActionCharacter : IActive
    {
        Texture2D facePic;
        int strength, spirituality;
        double mana, health, speed;
        TimeSpan lastAttack = TimeSpan.Zero;
        float radius;
        string name;
        int level;
        WalkingCharacter character;
        GenericMap map;
        /// <summary>
        /// Only the highest-priority behaviour runs each update; it is removed when its Update
        /// returns false.
        /// </summary>
        List<IAI> behaviors = new List<IAI>();

        public event Action Death, Damage;

        internal virtual GenericMap Map { get { return map; } set { map = value; } }
        public WalkingCharacter Character { get { return character; } set { character = value; } }
        public float Radius { get { return radius; } set { radius = value; } }
        public double Speed { get { return speed; } set { speed = value; } }
        public string Name { get { return name; } set { name = value; } }
        public int Level
        {
            get { return level; }
            set
            {
                // Keeps mana and health at the same fraction of their maxima across a level
                // change; e.g. with strength 6, 30 of 60 health going from level 2 to 3 becomes 45
                // of 90.
                double manaPart = Mana / MaxMana, healthPart = Health / MaxHealth; level = value;
                Mana = MaxMana * manaPart; Health = MaxHealth * healthPart;
            }
        }
        /// <summary>
        /// Strength 3 at level 2, for example, gives 30.
        /// </summary>
        public double MaxHealth { get { return strength * level * 5; } }
        public double Health
        {
            get { return health; }
            set
            {
                // Death handling runs only on the transition to zero; health is zeroed before
                // Death fires so handlers already see Dead as true.
                if (value == 0 && !Dead)
                {
                    character.Die();
                    for (int i = 0; i < 10; i++)
                        Bleed(new Vector2((float) Misc.Rand.NextDouble() - 0.5f, (float) Misc.Rand.NextDouble() - 0.5f) * 20f, Vector2.Zero, TimeSpan.FromSeconds(i * 0.5));
                    health = 0;
                    if (Death != null)
                        Death();
                }
                health = value;
            }
        }

        protected virtual void Bleed(Vector2 relativePos, Vector2 dir, TimeSpan delay)
        {
            // Blood goes into the map's drawables with expansion on and a fixed scale of 10/13,
            // appearing after delay on the game clock.
            map.drawables.Add(new BloodSplatter(FXResources.blood, this.character.Position + relativePos, dir, map.game.time + delay, map.passMap, Color.White, true, 10f / 13f));
        }

        public double MaxMana { get { return spirituality * level * 5; } }

        public double Mana
        {
            get { return mana; }
            // Capped at MaxMana but not floored.
            set { mana = Math.Min(MaxMana, value); }
        }

        public ActionCharacter(WalkingCharacter character, Texture2D facePic, string name, int strength, int spirituality, int level, double speed, float radius = 13f)
        {
            this.facePic = facePic;
            this.name = name;
            this.level = level;
            this.strength = strength;
            this.spirituality = spirituality;
            this.speed = speed;
            this.radius = radius;
            this.character = character;
            // Starts full; MaxMana and MaxHealth read the fields set above, so these assignments
            // must come after them.
            this.mana = MaxMana;
            this.health = MaxHealth;
        }

        public Texture2D FacePic
        {
            get { return facePic; }
        }

        public void MeleeAttack(ActionCharacter target)
        {
            // Cooldown of 1/(speed times 10) seconds, shared by all attacks through lastAttack;
            // speed 0.07, as skeletons use, gives about 1.43 seconds.
            if ((map.game.time - lastAttack).TotalSeconds > 1 / speed / 10.0)
            {
                character.Attack(target.Character.Position, map.game.time);
                // Damage is rolled by Misc.Dice from level and strength.
                target.DealDamage(Misc.Dice(this.level, this.strength), this, map.game.time);
                lastAttack = map.game.time;
            }
        }

        public void Fireball(Vector2 target)
        {
            // Requires mana strictly above the cost, so having exactly FireballCost is not enough.
            if ((map.game.time - lastAttack).TotalSeconds > 1 / speed / 10.0 && mana > FessGame.FireballCost)
            {
                mana -= FessGame.FireballCost;
                Vector2 dir = target - character.Position;
                character.Direction = dir;
                // The player's own fireballs get +3 with fireBonus; e.g. level 4 gives 14, or 17
                // with the bonus.
                int damage = 10 + this.Level + (this == map.game.fess && map.game.fireBonus ? 3 : 0);
                // Spawns 30 pixels from the caster along the aim direction.
                map.activities.Add(new Projectile(character.Position + dir * 30 / dir.Length(), dir, damage, true, this, map));
                lastAttack = map.game.time;
            }
        }

        public void FireArrow(Vector2 target)
        {
            if ((map.game.time - lastAttack).TotalSeconds > 1 / speed / 10.0 && mana > FessGame.FireArrowCost)
            {
                mana -= FessGame.FireArrowCost;
                Vector2 dir = target - character.Position;
                character.Direction = dir;
                // Same as Fireball but with base damage 5 and the other projectile flag.
                int damage = 5 + this.Level + (this == map.game.fess && map.game.fireBonus ? 3 : 0);
                map.activities.Add(new Projectile(character.Position + dir * 30 / dir.Length(), dir, damage, false, this, map));
                lastAttack = map.game.time;
            }
        }

        public void DealDamage(int damage, ActionCharacter attacker, TimeSpan when)
        {
            // Zero damage skips knockback, effects and events entirely.
            if (damage == 0)
                return;
            Vector2 hitPoint = this.character.Position;
            Vector2 attackerPos = attacker.character.Position;
            Vector2 hitDir = this.character.Position - attackerPos;
            // Knockback along the hit direction, limited to a length of 5.
            Vector2 shift = Misc.LimitLength(hitDir, 5f);
            this.Shift(shift);
            // A dead target is still knocked back but gets no hit effect, bleeding or health
            // change.
            if (this.Dead)
                return;
            this.map.drawables.Add(new FX(Misc.Rand.Next(2) == 0 ? FXResources.smallHit2 : FXResources.smallHit1, hitPoint, (float) Math.Atan2(hitDir.Y, hitDir.X), 1f, when));
            // Blood flies along the knockback scaled by 2 to 5, plus Misc.ModArg of a random
            // magnitude below 15 and a random angle.
            Bleed(Vector2.Zero, shift * (2 + (float) Misc.Rand.NextDouble() * 3f) + Misc.ModArg((float) Misc.Rand.NextDouble() * 15f, Misc.RandAngle()), TimeSpan.Zero);
            // Clamped at zero so the Health setter's exact-zero test sees the death.
            this.Health = Math.Max(0, this.Health - damage);
            if (Damage != null)
                this.Damage();
        }

        public bool Shift(Vector2 shift)
        {
            Vector2 newPos = map.MoveObject(this.character.Position, this.character.Position + shift, this.radius, this);
            // Reports whether the map let the character move at all.
            bool result = newPos != this.character.Position;
            if (result)
                this.character.Position = newPos;
            return result;
        }

        public bool Dead { get { return health == 0; } }

        public bool Update(TimeSpan time)
        {
            if (Dead)
                return true;
            // Mana regenerates a twentieth of MaxMana per second, so empty to full takes 20
            // seconds; dead characters neither regenerate nor run AI.
            mana = Math.Min(MaxMana, mana + map.game.elapsedTime.TotalSeconds * MaxMana / 20.0);
            if (behaviors.Count > 0)
            {
                // Ties in Priority go to the earliest added behaviour, as OrderByDescending is a
                // stable sort.
                var behavior = behaviors.OrderByDescending(b => b.Priority).First();
                if (!behavior.Update(time))
                    behaviors.Remove(behavior);
            }
            return true;
        }

        public void Say(string what, double waitSeconds = 0, double showSeconds = 0.0)
        {
            // Default display time is 5 seconds plus 3 per line break; a message with one line
            // break shows for 8.
            Map.messages.Add(new MessageWindow(this, what, Map.game.time + TimeSpan.FromSeconds(waitSeconds), showSeconds == 0 ? what.Count(c => c == '\n') * 3 + 5 : showSeconds));
        }

        public void GirlSay(string what, Texture2D pic, double waitSeconds)
        {
            Map.messages.Add(new MessageWindow(this, what, Map.game.time + TimeSpan.FromSeconds(waitSeconds), pic, what.Count(c => c == '\n') * 3 + 5));
        }

        public void SayWithAnswers(string what, double waitSeconds, params Answer[] answers)
        {
            Map.messages.Add(new AnswerWindow(this, what, Map.game.time + TimeSpan.FromSeconds(waitSeconds), answers));
        }

        public void AddAI(IAI ai)
        {
            this.behaviors.Add(ai);
        }

        public void DropAIs()
        {
            this.behaviors.Clear();
        }

        public virtual ActionCharacter MakeUndead()
        {
            if (Dead)
            {
                // Fifteen splatters within 17.5 pixels each way, 0.2 seconds apart.
                for (int i = 0; i < 15; i++)
                    Bleed(new Vector2((float)Misc.Rand.NextDouble() - 0.5f, (float)Misc.Rand.NextDouble() - 0.5f) * 35, Vector2.Zero, TimeSpan.FromSeconds(i * 0.2));
                this.Character.Remove();
                // The replacement is a bloody skeleton, a level higher with undeadBonus, placed at
                // the corpse's position and non-hostile; it is returned to the caller rather than
                // added to the map here.
                Skeleton s = new Skeleton(Level + (map.game.undeadBonus ? 1 : 0), true);
                map.RemoveCharacter(this);
                s.Character.Position = this.Character.Position;
                s.hostile = false;
                return s;
            }
            else
                return null;
        }
    }

    class Skeleton : ActionCharacter, ITalkingCharacter
    {
        /// <summary>
        /// Set when Talk lays a friendly skeleton to rest; keeps it out of the destroyed count and
        /// allows revival.
        /// </summary>
        public bool calmed = false;
        public bool bloody;
        double calmHealth;

        /// <summary>
        /// Strength 3, spirituality 0 so MaxMana is 0, speed 0.07.
        /// </summary>
        public Skeleton(int level, bool bloody = false) : base(new WalkingCharacter(bloody ? RPGResources.BloodySkeletonWalk : RPGResources.SkeletonWalk), RPGResources.SkeletonFace, "Скелет", 3, 0, level, 0.07)
        {
            this.bloody = bloody;
        }

        public bool hostile = true;

        /// <summary>
        /// Skeletons leave no blood.
        /// </summary>
        protected override void Bleed(Vector2 relativePos, Vector2 dir, TimeSpan delay)
        {
        }

        #region ITalkingCharacter Members

        public void Talk()
        {
            if (hostile)
            {
                // Turning happens only if the player has TurnUndeadCost mana; the skeleton then
                // switches faction, drops its AIs and gets a fresh MeleeAI, gaining a level with
                // undeadBonus.
                if (Map.game.fess.Mana >= FessGame.TurnUndeadCost)
                {
                    hostile = false;
                    Map.game.fess.Mana -= FessGame.TurnUndeadCost;
                    DropAIs();
                    this.Map.ChangeFaction(this, false);
                    if (Map.game.undeadBonus)
                        this.Level++;
                    this.AddAI(new MeleeAI(this, false));
                }
            }
            else
            {
                // Talking to a friendly skeleton stores its health and kills it, which fires
                // Death.
                calmed = true; calmHealth = this.Health;
                Health = 0;
            }
        }

        public override ActionCharacter MakeUndead()
        {
            // Revives only a calmed skeleton that had health left, restoring that health and
            // returning the same instance; otherwise null, unlike the base, which builds a new
            // skeleton.
            if (calmed && calmHealth > 0)
            {
                Health = calmHealth;
                calmed = false;
                this.Character.Rise();
                Map.ChangeFaction(this, false);
                return this;
            }
            return null;
        }

        #endregion
    }
}
