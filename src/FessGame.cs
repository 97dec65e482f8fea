/*
 * Runs the game loop. Content loading fills static resource holders and the GUI. Each frame then
 * polls input, advances the shared activity list, and updates and draws only the screen at the
 * front of the screen queue. The front screen is dropped when its Update returns false or after
 * SwitchScreen, so the next queued screen takes over, and an empty queue ends the game. Activities
 * such as dialogs and timers run against the game-wide time value rather than the frame's
 * GameTime. Misc holds shared random, vector, dice and input helpers, and its just-pressed checks
 * depend on UpdateInput running once per frame first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using fess.Maps;
using fess.RPG;
using fess.Screens;
using Ruminate.GUI.Framework;
using Microsoft.Xna.Framework.Media;
using FuncWorks.XNA.XTiled;
using fess.Graphics;

namespace fess
{
    class FessGame : Game
    {
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Queue of screens; only index 0 is updated and drawn, and the others wait their turn.
        /// </summary>
        public List<IScreen> screens = new List<IScreen>();
        public Fess fess;
        public ActionCharacter daenur;
        public Home home;
        public Cemetery cemetery;
        public Tavern tavern;
        public CaveOut caveOut;
        Screens.Adventure adventure;
        /// <summary>
        /// Set by SwitchScreen so that Update drops the current front screen even when that
        /// screen's own Update still returns true.
        /// </summary>
        bool screenSwitch;
        /// <summary>
        /// Stages of the cemetery quest in order; Unknown is the starting value of CemeteryQuest.
        /// </summary>
        public enum CemeteryQuestStatus
        {
            Unknown, Began, Undeads, Done, Reported     
        }
        public CemeteryQuestStatus CemeteryQuest = CemeteryQuestStatus.Unknown;
        /// <summary>
        /// Stages of the cave quest in order; Unknown is the starting value of CaveQuest.
        /// </summary>
        public enum CaveQuestStatus
        {
            Unknown, Began, Fighting, Done, Reported
        }
        public CaveQuestStatus CaveQuest = CaveQuestStatus.Unknown;
        public const double FireballCost = 10, FireArrowCost = 5, TurnUndeadCost = 7;
        public bool turnUndead, fireBonus, undeadBonus;
        public int rank;

        public Gui gui;

        public FessGame()
        {
            graphics = new GraphicsDeviceManager(this);
            // Content is replaced by the XTiled TmxContentManager before anything is loaded, so
            // RootDirectory has to be set on this instance.
            Content = new TmxContentManager(Services);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Fills the static resource holders that characters, effects and widgets read later,
            // so this has to run before any screen or character is built.
            UIResources.RedLine = Content.Load<Texture2D>("UI/RedLine");
            UIResources.BlueLine = Content.Load<Texture2D>("UI/BlueLine");
            FXResources.smallHit1 = new FXRes(new SpriteSheet(Content.Load<Texture2D>("FX/smallHit1"), new Point(9, 14), new Vector2(9, 7)), TimeSpan.FromSeconds(0.2));
            FXResources.smallHit2 = new FXRes(new SpriteSheet(Content.Load<Texture2D>("FX/smallHit2"), new Point(17, 15), new Vector2(8, 7), (float)Math.PI), TimeSpan.FromSeconds(0.2));
            FXResources.blood = new FXRes(new SpriteSheet(Content.Load<Texture2D>("FX/blood"), new Point(32, 32), new Vector2(16, 16)), TimeSpan.FromSeconds(0.1));
            FXResources.fire1 = new FXRes(new SpriteSheet(Content.Load<Texture2D>("FX/explosion_4"), new Point(128, 128), new Vector2(64, 64)), TimeSpan.FromSeconds(0.5));
            FXResources.fire2 = new FXRes(new SpriteSheet(Content.Load<Texture2D>("FX/explosion1"), new Point(256, 256), new Vector2(128, 128)), TimeSpan.FromSeconds(0.20));
            RPGResources.SkeletonFace = Content.Load<Texture2D>("chars/skeleton-face");
            RPGResources.SkeletonWalk = new SpriteSheet(Content.Load<Texture2D>("chars/skel1"), new Point(32, 32), new Vector2(16, 22));
            RPGResources.BloodySkeletonWalk = new SpriteSheet(Content.Load<Texture2D>("chars/skel2"), new Point(32, 32), new Vector2(16, 22));
            var spriteFont = Content.Load<SpriteFont>("Basic");
            // The skin map is read straight from disk rather than through the content manager, so
            // this path is relative to the working directory.
            var map = File.ReadAllText("Content/UI/Map.txt");
            var tex = Content.Load<Texture2D>("UI/ImageMap");
            gui = new Gui(this, new Skin(tex, map), new Text(spriteFont, Color.White), null, null);
            // The splash screen is the only queued screen at start.
            screens.Add(new Splash(this));
        }

        public void NewGame()
        {
            // Resets the clock and drops leftover activities so a repeated NewGame starts clean;
            // the old characters and maps are simply replaced.
            time = TimeSpan.Zero;
            elapsedTime = TimeSpan.Zero;
            activities.Clear();
            fess = new Fess(this);
            daenur = new Daenur(this);
            home = new Home(this);
            cemetery = new Cemetery(this);
            tavern = new Tavern(this);
            caveOut = new CaveOut(this);
            // The adventure screen is appended, not switched to, so it becomes active once the
            // screens ahead of it leave the queue.
            screens.Add(adventure = new Screens.Adventure(this));
            foreach (var map in new GenericMap[] { home, cemetery, tavern, caveOut })
            {
                // Each handler captures its own map, since a foreach variable is fresh per
                // iteration in C# 5 and later.
                map.OnActivate += () => adventure.SwitchMap(map);
            }
            // The handlers are attached before this call, so an OnActivate raised here already
            // reaches the adventure screen.
            home.Activate();
        }

        protected override void UnloadContent()
        {
        }

        public TimeSpan time = TimeSpan.Zero;
        public TimeSpan elapsedTime = TimeSpan.Zero;
        /// <summary>
        /// Running activities; any whose Update returns false is removed.
        /// </summary>
        List<IActive> activities = new List<IActive>();
        protected override void Update(GameTime gameTime)
        {
            Misc.UpdateInput();
            // Count is re-read on every pass, so activities added during the loop are updated this
            // same frame; i-- keeps the next item from being skipped after a removal.
            for (int i = 0; i < activities.Count; i++)
                if (!activities[i].Update(time))
                {
                    activities.RemoveAt(i);
                    i--;
                }
            // Space skips only the first dialog found in the list.
            if (IsInDialog && Misc.IsKeyJustPressed(Keys.Space))
                SkipMessage();
            if (screens.Count == 0)
                Exit();
            else if (!screens[0].Update(gameTime) || screenSwitch)
            {
                screenSwitch = false;
                screens.RemoveAt(0);
            }
            
            base.Update(gameTime);
        }

        public void SkipMessage()
        {
            // Only the first Dialog found is skipped; any later ones keep running.
            foreach (var act in activities)
            {
                Dialog dial = act as Dialog;
                if (dial != null)
                {
                    dial.Skip();
                    break;
                }
            }
        }

        public void CancelDialog()
        {
            // Same search as SkipMessage, but it stops the first dialog outright through Cancel.
            foreach (var act in activities)
            {
                Dialog dial = act as Dialog;
                if (dial != null)
                {
                    dial.Cancel();
                    break;
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // Nothing is cleared or drawn once the queue is empty; Update exits the game in that
            // case.
            if (screens.Count > 0)
            {
                GraphicsDevice.Clear(Color.CornflowerBlue);
                screens[0].Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        public void AddActivity(IActive activity)
        {
            activities.Add(activity);
        }

        public bool IsInDialog
        {
            get { return activities.Any(a => a is Dialog); }
        }

        /// <summary>
        /// The new screen goes to the end of the queue, so any screens already queued behind the
        /// current one become active first.
        /// </summary>
        public void SwitchScreen(IScreen newScreen)
        {
            screens.Add(newScreen);
            screenSwitch = true;
        }
    }

    static class Misc
    {
        public static Random Rand = new Random();
        public static float RandAngle()
        {
            return (float)(Rand.NextDouble()*2*Math.PI);
        }

        /// <summary>
        /// Turns polar form into a vector, with module as the length and argument as the angle in
        /// radians; for example 2f.ModArg(MathHelper.PiOver2) is about (0, 2).
        /// </summary>
        public static Vector2 ModArg(this float module, float argument)
        {
            return new Vector2((float) Math.Cos(argument), (float) Math.Sin(argument))*module;
        }

        public static Vector2 RandVector(float maxRadius, float minRadius = 0)
        {
            // The length is uniform between minRadius and maxRadius and the angle uniform over a
            // full turn, so by area the points bunch toward the inner radius.
            return ModArg((float)Rand.NextDouble()*(maxRadius - minRadius) + minRadius, RandAngle());
        }

        public static Vector2 LimitLength(this Vector2 vec, float maxLength)
        {
            var len = vec.Length();
            // A zero vector is returned as is, which avoids dividing by zero; otherwise (6, 8)
            // with maxLength 5 becomes (3, 4).
            if (len == 0 || len <= maxLength)
                return vec;
            return vec * maxLength / vec.Length();
        }

        /// <summary>
        /// Sums number rolls of 1 to max, so Dice(2, 6) gives 2 to 12; max 0, or number 0 or less,
        /// gives 0.
        /// </summary>
        public static int Dice(int number, int max)
        {
            if (max == 0)
                return 0;
            int ret = 0;
            for (int i = 0; i < number; i++)
                ret += Rand.Next(max) + 1;
            return ret;
        }

        public static Vector2 ToVector2(this Point pt)
        {
            return new Vector2(pt.X, pt.Y);
        }

        public static Point ToPoint(this Vector2 pt)
        {
            // The cast truncates toward zero, so (-0.5, 1.9) becomes (0, 1), unlike the flooring
            // in PassMap.GetTile.
            return new Point((int) pt.X, (int) pt.Y);
        }

        static KeyboardState previousKeyboardState, currentKeyboardState;
        static MouseState previousMouseState, currentMouseState;
        /// <summary>
        /// Calling this twice in one frame makes both states equal and hides every press.
        /// </summary>
        public static void UpdateInput()
        {
            previousKeyboardState = currentKeyboardState;
            previousMouseState = currentMouseState;
            currentKeyboardState = Keyboard.GetState();
            currentMouseState = Mouse.GetState();
        }

        public static bool IsKeyJustPressed(Keys key)
        {
            return currentKeyboardState.IsKeyDown(key)
                && previousKeyboardState.IsKeyUp(key);
        }

        public static bool IsMouseButtonJustClicked(bool leftButton)
        {
            return (leftButton ? currentMouseState.LeftButton : currentMouseState.RightButton) == ButtonState.Pressed
                 && (leftButton ? previousMouseState.LeftButton : previousMouseState.RightButton) == ButtonState.Released;
        }

        public static bool IsAnyKeyJustPressed()
        {
            // True when any key is down now that was not down last frame, or when either mouse
            // button was just clicked.
            return currentKeyboardState.GetPressedKeys().Except(previousKeyboardState.GetPressedKeys()).Count() > 0 || IsMouseButtonJustClicked(true) || IsMouseButtonJustClicked(false);
        }

        public static bool RealIntersects(this Polygon p, Rectangle r)
        {
            // Either XTiled test counts as a hit, so a rectangle that Contains accepts without
            // Intersects is still caught.
            return p.Intersects(r) || p.Contains(r);
        }
    }
}
