/*
 * Runs one tiled map: it keeps every character on it, with some of them placed on a shown friendly
 * side (toShow) or an enemy side (enemiesToShow). Clicked only records a walk point or a strike
 * target. Each Update then moves fess toward that target, updates characters and activities,
 * checks the exit polygons, offers an interaction and advances a fade. AddCharacter, ChangeFaction
 * and RemoveCharacter keep the character list and both sides in step and raise charAdded and
 * charRemoved. Fade starts a timer whose action runs once the screen is fully black, while Draw
 * darkens and then clears the screen. Subclasses decide what entering an exit does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FuncWorks.XNA.XTiled;
using fess.RPG;
using fess.Screens;

namespace fess.Maps
{
    abstract class GenericMap
    {
        /// <summary>
        /// Length of each half of a fade, in FadeProgress units: with 1, the screen darkens for one
        /// second and clears over the next.
        /// </summary>
        const double FadeSeconds = 1;
        /// <summary>
        /// Both are compared with the straight-line distance between character positions.
        /// InteractionDistance limits whom Interact considers, and MeleeReach is where MoveFess
        /// stops walking toward strikeTarget and attacks instead.
        /// </summary>
        const float InteractionDistance = 60, MeleeReach = 35;

        public FessGame game;
        public Map map;
        public PassMap passMap;
        /// <summary>
        /// When true, Draw also draws the tile objects of every object layer.
        /// </summary>
        public bool drawObjects;
        /// <summary>
        /// Every character on the map, dead or alive; ChangeFaction keeps each one in at most one
        /// of toShow and enemiesToShow.
        /// </summary>
        public List<ActionCharacter> characters = new List<ActionCharacter>();
        public List<ActionCharacter> toShow = new List<ActionCharacter>();
        public List<ActionCharacter> enemiesToShow = new List<ActionCharacter>();
        /// <summary>
        /// Updated each frame in list order; an activity whose Update returns false is dropped.
        /// </summary>
        public List<IActive> activities = new List<IActive>();
        public List<Graphics.IDrawable> drawables = new List<Graphics.IDrawable>();
        public List<MessageWindow> messages = new List<MessageWindow>();
        /// <summary>
        /// Map area on screen, in map pixels; Draw subtracts its location to turn map positions
        /// into screen positions.
        /// </summary>
        public Rectangle mapView;
        /// <summary>
        /// Label of what pressing E would do this frame; reset to null at the start of every
        /// Update.
        /// </summary>
        public string interaction;
        /// <summary>
        /// True only during an Update in which MoveFess actually shifted fess.
        /// </summary>
        public bool justMoved;

        public event Action OnActivate, DropMessages;
        public event Action<ActionCharacter, bool> charAdded, charRemoved;

        /// <summary>
        /// Clicked sets either walkTarget or strikeTarget and clears the other.
        /// </summary>
        Vector2? walkTarget;
        ActionCharacter strikeTarget;
        /// <summary>
        /// Exits that already answered true from ExitEngaged while CharRect still overlaps them, so
        /// the exit is not triggered again every frame; an exit is dropped once the rectangle
        /// leaves it.
        /// </summary>
        List<MapObject> engagedExits = new List<MapObject>();
        /// <summary>
        /// Null when no fade is running; fadeAction is cleared before it runs, so it runs only
        /// once.
        /// </summary>
        TimeSpan? fadeStart;
        Action fadeAction;
        SpriteBatch batch;
        Texture2D blank;

        protected GenericMap(FessGame game, Map map)
        {
            this.game = game;
            this.map = map;
            passMap = new PassMap(map);
        }

        public Rectangle Bounds
        {
            // Size in pixels, e.g. 20 by 15 tiles of 32 gives 640 by 480.
            get { return new Rectangle(0, 0, map.Width * map.TileWidth, map.Height * map.TileHeight); }
        }

        public Rectangle CharRect
        {
            get
            {
                // Square of side twice fess's radius (truncated to int), centred on its position,
                // e.g. radius 10.7 at (100, 50) gives (90, 40, 20, 20).
                var radius = (int)game.fess.Radius;
                var position = game.fess.Character.Position.ToPoint();
                return new Rectangle(position.X - radius, position.Y - radius, radius * 2, radius * 2);
            }
        }

        /// <summary>
        /// Clears both targets so a click made on another map does not carry over, and re-adds fess
        /// at its current position on the friendly side; if fess already has a side, it keeps it.
        /// </summary>
        public virtual void Activate()
        {
            walkTarget = null;
            strikeTarget = null;
            AddCharacter(game.fess, game.fess.Character.Position, false, true);
            if (OnActivate != null)
                OnActivate();
        }

        /// <summary>
        /// Asked when CharRect starts overlapping an exit polygon. True keeps the exit engaged
        /// until the rectangle leaves; false means it is asked again next frame.
        /// </summary>
        protected abstract bool ExitEngaged(MapObject exit);

        List<ActionCharacter> Side(bool enemy)
        {
            // Returns the live list, so callers inside this class change the side itself.
            return enemy ? enemiesToShow : toShow;
        }

        /// <summary>
        /// A character on another map is first removed there. Adding the same character twice does
        /// not duplicate it, but its position is always overwritten. With show, it joins the enemy
        /// or friendly side only if it has no side yet; without show, its side is left as it was.
        /// </summary>
        public void AddCharacter(ActionCharacter character, Vector2 position, bool enemy = false, bool show = false)
        {
            if (character.Map != null && character.Map != this)
                character.Map.RemoveCharacter(character);
            if (!characters.Contains(character))
                characters.Add(character);
            character.Map = this;
            character.Character.Position = position;
            if (show && !toShow.Contains(character) && !enemiesToShow.Contains(character))
                ChangeFaction(character, enemy);
        }

        void LeaveSide(ActionCharacter character)
        {
            // Removes the character from both sides; charRemoved fires only for a side it was
            // really on.
            foreach (var enemy in new[] { false, true })
                if (Side(enemy).Remove(character) && charRemoved != null)
                    charRemoved(character, enemy);
        }

        /// <summary>
        /// Even when the character is already on that side, it gets charRemoved and then charAdded.
        /// </summary>
        public void ChangeFaction(ActionCharacter character, bool enemy)
        {
            LeaveSide(character);
            Side(enemy).Add(character);
            if (charAdded != null)
                charAdded(character, enemy);
        }

        public void RemoveCharacter(ActionCharacter character)
        {
            // character.Map is left pointing here.
            characters.Remove(character);
            LeaveSide(character);
        }

        public List<ActionCharacter> GetFaction(bool enemy)
        {
            // Returns a copy, so callers can change it without touching the side.
            return Side(enemy).ToList();
        }

        /// <summary>The nearest living character that one of side <paramref name="enemy"/> fights.</summary>
        public ActionCharacter GetClosestTarget(Vector2 position, bool enemy)
        {
            // Null when no living opponent exists; OrderBy is stable, so equal distances keep list
            // order.
            return Side(!enemy).Where(c => !c.Dead).OrderBy(c => (c.Character.Position - position).Length()).FirstOrDefault();
        }

        public virtual Vector2 MoveObject(Vector2 from, Vector2 to, float radius, ActionCharacter self = null)
        {
            // The pass map settles terrain first. The whole step is then refused if it ends
            // overlapping a living character other than self and closer to it, e.g. radii 10 and
            // 10, other at (30,0): moving from (0,0) to (15,0) gives 15 < 20 and 15 < 30, so (0,0)
            // is returned. Moving away from an overlapping character is allowed, so overlapped
            // characters can separate.
            var result = passMap.MoveObject(from, to, radius);
            if (characters.Any(c => c != self && !c.Dead
                && (result - c.Character.Position).Length() < radius + c.Radius
                && (result - c.Character.Position).Length() < (from - c.Character.Position).Length()))
                return from;
            return result;
        }

        public void MassDamage(Vector2 place, float radius, ActionCharacter maker, int damage)
        {
            // Loops over a copy, so changes to characters during damage do not break the loop; the
            // radius is inclusive.
            foreach (var character in characters.ToList())
                if (!character.Dead && (character.Character.Position - place).Length() <= radius)
                    character.DealDamage(damage, maker, game.time);
        }

        public void Fade(Action action)
        {
            // A running fade keeps its start time and only swaps the action; if it is already past
            // the black point, the new action runs on the next Update.
            if (fadeStart == null)
                fadeStart = game.time;
            fadeAction = action;
        }

        /// <summary>0 when the fade starts, 1 when the screen is black, 2 when it is clear again.</summary>
        double FadeProgress
        {
            // Only valid while fadeStart is set.
            get { return (game.time - fadeStart.Value).TotalSeconds / FadeSeconds; }
        }

        public void InvokeDropMessages()
        {
            if (DropMessages != null)
                DropMessages();
        }

        public virtual bool Update(GameTime gameTime)
        {
            // Game time advances only here, so it stands still while no map is updated.
            game.elapsedTime = gameTime.ElapsedGameTime;
            game.time += game.elapsedTime;
            interaction = null;
            justMoved = false;
            var fess = game.fess;
            if (!fess.Dead)
                MoveFess(fess);
            foreach (var character in characters.ToList())
                character.Update(game.time);
            // The i-- keeps the next activity from being skipped after a removal, and Count is
            // re-read so activities added this frame run at once.
            for (int i = 0; i < activities.Count; i++)
                if (!activities[i].Update(game.time))
                    activities.RemoveAt(i--);
            // Needs an object layer named "exits"; only its objects of type "exit" count.
            foreach (var exit in map.ObjectLayers["exits"].MapObjects.Where(o => o.Type == "exit"))
            {
                if (!exit.Polygon.RealIntersects(CharRect))
                    engagedExits.Remove(exit);
                else if (!engagedExits.Contains(exit) && ExitEngaged(exit))
                    engagedExits.Add(exit);
            }
            if (!game.IsInDialog)
                Interact(fess);
            if (fadeStart != null && FadeProgress >= 1 && fadeAction != null)
            {
                // Cleared before the call, so an action that calls Fade again sets a new action
                // for a later Update.
                var action = fadeAction;
                fadeAction = null;
                action();
            }
            if (fadeStart != null && FadeProgress >= 2)
                fadeStart = null;
            return true;
        }

        void MoveFess(Fess fess)
        {
            // A target that died or left the map is dropped, and fess falls back to walkTarget.
            if (strikeTarget != null && (strikeTarget.Dead || !characters.Contains(strikeTarget)))
                strikeTarget = null;
            if (strikeTarget != null && (strikeTarget.Character.Position - fess.Character.Position).Length() <= MeleeReach)
                fess.MeleeAttack(strikeTarget);
            else
            {
                var target = strikeTarget != null ? strikeTarget.Character.Position : walkTarget;
                if (target == null)
                    return;
                // Speed is per millisecond, e.g. 0.1 over 16 ms allows a step of at most 1.6.
                var step = (target.Value - fess.Character.Position).LimitLength((float)(fess.Speed * game.elapsedTime.TotalMilliseconds));
                justMoved = fess.Shift(step);
                // A blocked walk is given up, but a strike target is still chased.
                if (!justMoved)
                    walkTarget = null;
            }
        }

        void Interact(Fess fess)
        {
            // Nearby characters, nearest first; dead ones stay in this list so a body can be
            // raised.
            var near = characters.Where(c => c != fess && (c.Character.Position - fess.Character.Position).Length() < InteractionDistance)
                .OrderBy(c => (c.Character.Position - fess.Character.Position).Length()).ToList();
            // A living talker takes priority over a body. Skeletons count as talkers only with
            // turnUndead.
            var talker = near.FirstOrDefault(c => !c.Dead && c is ITalkingCharacter && (game.turnUndead || !(c is Skeleton)));
            var body = near.FirstOrDefault(c => c.Dead);
            if (talker != null)
            {
                interaction = "Поговорить";
                if (Misc.IsKeyJustPressed(Keys.E))
                    ((ITalkingCharacter)talker).Talk();
            }
            else if (game.turnUndead && body != null)
            {
                interaction = "Поднять мертвеца";
                if (!Misc.IsKeyJustPressed(Keys.E))
                    return;
                var skeleton = body.MakeUndead();
                // MakeUndead may give null, and then nothing happens; the raised skeleton joins
                // the friendly side.
                if (skeleton != null)
                {
                    AddCharacter(skeleton, skeleton.Character.Position, false, true);
                    skeleton.AddAI(new MeleeAI(skeleton, false));
                }
            }
        }

        public void Clicked(Vector2 point, bool left)
        {
            // the character's 32x32 frame, drawn around its feet as CharacterMovementSheet places it
            var clicked = characters.FirstOrDefault(c => c != game.fess && !c.Dead
                && new Rectangle((int)c.Character.Position.X - 16, (int)c.Character.Position.Y - 22, 32, 32).Contains(point));
            // Right click shoots an arrow when it lands on a living character other than fess, and
            // a fireball otherwise.
            if (!left)
            {
                if (clicked != null)
                    game.fess.FireArrow(point);
                else
                    game.fess.Fireball(point);
            }
            else if (clicked != null && !toShow.Contains(clicked))
            {
                strikeTarget = clicked;
                walkTarget = null;
            }
            else
            {
                walkTarget = point;
                strikeTarget = null;
            }
        }

        public void Draw()
        {
            // The batch and a 1x1 white texture are made on the first Draw and reused.
            if (batch == null)
            {
                batch = new SpriteBatch(game.GraphicsDevice);
                blank = new Texture2D(game.GraphicsDevice, 1, 1);
                blank.SetData(new[] { Color.White });
            }
            // BackToFront sorts by depth, so the order of the calls below does not decide what
            // covers what.
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (var layer in map.TileLayers)
                map.DrawLayer(batch, layer, mapView, layer.Name == "on the ground" ? VisResources.OnTheGroundDepth : VisResources.GroundDepth);
            if (drawObjects)
                foreach (var layer in map.ObjectLayers)
                    map.DrawObjects(batch, layer, mapView, VisResources.OnTheGroundDepth);
            foreach (var character in characters)
                character.Character.Draw(batch, mapView, game.time);
            for (int i = 0; i < drawables.Count; i++)
                if (!drawables[i].Draw(batch, mapView, game.time))
                    drawables.RemoveAt(i--);
            if (fadeStart != null)
            {
                // Rises from 0 to 1 and falls back to 0, e.g. progress 0.5 gives 0.5, 1 gives 1
                // and 1.5 gives 0.5. The overlay covers the viewport at depth 0, in front of
                // everything.
                var darkness = 1 - Math.Abs(1 - FadeProgress);
                batch.Draw(blank, game.GraphicsDevice.Viewport.Bounds, null, Color.Black * (float)darkness, 0, Vector2.Zero, SpriteEffects.None, 0);
            }
            batch.End();
        }
    }
}
