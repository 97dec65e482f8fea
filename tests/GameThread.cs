/*
 * Runs every test on one background thread. That thread creates a single TestGame, runs one frame,
 * then works through the queued test bodies in order, so all tests share that game and its
 * graphics device. A failure is captured on that thread and rethrown on the calling test's thread.
 * TestGame adds helpers that run Update with a fixed frame length, fake key presses, reset to a
 * new game, and find or click buttons through their non-public fields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using fess.Screens;
using Ruminate.GUI.Content;
using Ruminate.GUI.Framework;

namespace fess.Tests
{
    /// <summary>One game for the whole run, on the one thread that owns its graphics device.</summary>
    static class GameThread
    {
        static BlockingCollection<Action> work = new BlockingCollection<Action>();
        static TestGame game;
        public static List<IScreen> firstScreens;

        static GameThread()
        {
            // Background, so the thread left waiting on the queue does not keep the test process
            // alive.
            new Thread(() =>
            {
                game = new TestGame();
                game.RunOneFrame();
                // Recorded before any test runs, so StartTests can still see the screen the first
                // frame left, even after other tests have cleared the list.
                firstScreens = game.screens.ToList();
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true }.Start();
        }

        public static void Run(Action<TestGame> test)
        {
            // Set on the game thread and read here only after done.Wait returns.
            // ExceptionDispatchInfo keeps the original stack trace when it is rethrown.
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { test(game); }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                // Blocks until the test body has finished, so a body that never returns holds up
                // this test and every one queued after it.
                done.Wait();
            }
            if (failure != null)
                failure.Throw();
        }
    }

    class TestGame : FessGame
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>Frames of the given length through the game's own Update: dialogs, then the screen on top.</summary>
        public void Step(int frames = 1, double milliseconds = 16)
        {
            // Each frame reports a fixed elapsed time at the game's own time field, so Step(70)
            // stands for 70 × 16 ms = 1.12 s.
            for (int i = 0; i < frames; i++)
                Update(new GameTime(time, TimeSpan.FromMilliseconds(milliseconds)));
        }

        /// <summary>A key held for one frame, as the keyboard gives it.</summary>
        public void Press(Keys key)
        {
            // Reaches MonoGame's non-public static Keyboard.SetKeys to set the keyboard state. One
            // frame runs with the key down and one with nothing pressed, so the game sees a press
            // followed by a release.
            var setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);
            setKeys.Invoke(null, new object[] { new List<Keys> { key } });
            Step();
            setKeys.Invoke(null, new object[] { new List<Keys>() });
            Step();
        }

        /// <summary>A new game as the splash starts it: Adventure alone on top, Фесс at home.</summary>
        public void Start()
        {
            // The game object outlives each test, so widgets, screens, quest states, bonuses and
            // rank left by earlier tests are cleared before NewGame.
            Widgets(gui).Clear();
            screens.Clear();
            CemeteryQuest = CemeteryQuestStatus.Unknown;
            CaveQuest = CaveQuestStatus.Unknown;
            turnUndead = fireBonus = undeadBonus = false;
            rank = 0;
            NewGame();
        }

        /// <summary>A click on the shown answer button with this caption.</summary>
        public void Answer(string caption)
        {
            // Calls the button's non-public action directly and skips the mouse. Last throws
            // InvalidOperationException when no shown button has this caption.
            var button = Buttons(caption).Last();
            ((Action<Widget>)typeof(Button).GetField("action", Hidden).GetValue(button))(button);
        }

        public List<Button> Buttons(string caption)
        {
            // Reads each button's non-public caption field and compares it with the caption given.
            return Shown(Widgets(gui)).OfType<Button>()
                .Where(b => (string)typeof(Button).GetField("caption", Hidden).GetValue(b) == caption).ToList();
        }

        static List<Widget> Widgets(object owner)
        {
            // A Gui gives its top-level widgets list, and any other owner is taken as a Widget and
            // gives its children.
            var field = owner is Gui ? typeof(Gui).GetField("widgets", Hidden) : typeof(Widget).GetField("children", Hidden);
            return (List<Widget>)field.GetValue(owner);
        }

        static IEnumerable<Widget> Shown(IEnumerable<Widget> widgets)
        {
            // A hidden widget hides its whole subtree, the same walk Gui uses to choose what to
            // draw.
            return widgets.Where(w => w.Visible).SelectMany(w => new[] { w }.Concat(Shown(Widgets(w))));
        }
    }
}
