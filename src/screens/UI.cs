/*
 * Builds the screen widgets that the activity loop drives: character status panels, timed speech
 * windows and reply windows, a StackPanel that lays these out in a column, and a Timed one-shot
 * callback. Each IUIActive exposes a widget and an Update that returns false when it should go.
 * StackPanel updates its children, drops finished ones from the GUI, and lays out the column again
 * when the set of children or their visibility changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Ruminate.GUI.Content;
using Ruminate.GUI.Framework;
using fess.RPG;

namespace fess.Screens
{
    class CharPic : IUIActive
    {
        ActionCharacter character;
        Panel panel;
        Image health, mana;
        Label header;
        /// <summary>
        /// Shows face, name and level, and health and mana bars that are 128 pixels wide when full.
        /// </summary>
        public CharPic(ActionCharacter character)
        {
            this.character = character;
            panel = new Panel(0, 0, 200, 48 + 8);
            panel.AddWidget(new Image(0, 0, 48, 48, character.FacePic));
            panel.AddWidget(header = new Label(60, 0, string.Format("{0} [{1}]", character.Name, character.Level)));
            panel.AddWidget(health = new Image(60, 16, 128, 16, UIResources.RedLine));
            panel.AddWidget(new Label(90, 16, "Здоровье"));
            panel.AddWidget(mana = new Image(60, 32, 128, 16, UIResources.BlueLine));
            panel.AddWidget(new Label(90, 32, "Сила духа"));
        }

        public bool Update(TimeSpan time)
        {
            // Returning false once the character dies lets StackPanel remove the panel.
            if (character.Dead)
                return false;
            var area = health.Area;
            // Bar width scales to 128 pixels, so 30 of 120 health gives 32; a zero maximum gives
            // an empty bar instead of dividing by zero.
            area.Width = character.MaxHealth == 0 ? 0 : (int) (128*character.Health/character.MaxHealth);
            health.Area = area;
            health.Layout();
            area = mana.Area;
            area.Width = character.MaxMana == 0 ? 0 : (int)(128 * character.Mana / character.MaxMana);
            mana.Area = area;
            mana.Layout();
            header.Value = string.Format("{0} [{1}]", character.Name, character.Level);
            return true;
        }
        
        public Widget Widget { get { return panel; } }
        public ActionCharacter Character { get { return character; } }
    }

    class MessageWindow : IUIActive
    {
        ActionCharacter character;
        Panel panel;
        TimeSpan appear;
        protected TimeSpan duration;
        public Widget Widget { get { return panel; } }

        public MessageWindow(ActionCharacter speaker, string message, TimeSpan appear, double duration = 10.0)
        {
            character = speaker;
            this.duration = TimeSpan.FromSeconds(duration);
            this.appear = appear;
            panel = new Panel(0, 0, 400, 80);
            panel.AddWidget(new Image(0, 0, 72, 72, character.FacePic));
            panel.AddWidget(new Label(85, 0, speaker.Name + ":"));
            panel.AddWidget(new Label(90, 16, "\"" + message + "\""));
            panel.Visible = false;
        }

        public MessageWindow(ActionCharacter speaker, string message, TimeSpan appear, Texture2D picture, double duration = 10.0)
        {
            character = speaker;
            this.duration = TimeSpan.FromSeconds(duration);
            this.appear = appear;
            panel = new Panel(0, 0, 400, 90 + 8);
            panel.AddWidget(new Image(0, 0, 90, 90, picture));
            panel.AddWidget(new Label(90 + 13, 0, speaker.Name + ":"));
            panel.AddWidget(new Label(90 + 13 + 5, 16, "\"" + message + "\""));
            panel.Visible = false;
        }

        public bool Update(TimeSpan time)
        {
            if (character.Dead)
                return false;
            // Hidden until its appear time, then removed once duration has passed after that.
            panel.Visible = time > appear;
            return time <= appear + duration;
        }
    }

    class AnswerWindow : MessageWindow
    {
        /// <summary>
        /// The 100000-second duration keeps the window up until a button sets duration to zero,
        /// after which its next Update returns false.
        /// </summary>
        public AnswerWindow(ActionCharacter speaker, string message, TimeSpan appear, params Answer[] answers)
            : base(speaker, message, appear, 100000)
        {
            // Buttons start at x 90, just right of the face, and are spaced 100 apart: 90, 190,
            // 290.
            int pos = 0 + 17 + 72 + 1;
            foreach (var ans in answers)
            {
                // A click closes this window, advances the dialog through SkipMessage and then
                // runs the chosen action; each button captures its own ans.
                var button = new Button(pos, 41, 100, ans.text, w =>
                               {
                                   duration = TimeSpan.Zero;
                                   speaker.Map.game.SkipMessage();
                                   ans.action();
                               });
                pos += 100;
                Widget.AddWidget(button);
                button.Width = 10;
            }
        }
    }

    /// <summary>
    /// Stacks child widgets in a column inside extents, downward from the top or, when reversed,
    /// upward from the bottom; children[0] sits at the starting edge.
    /// </summary>
    class StackPanel : IActive
    {
        public List<IUIActive> children = new List<IUIActive>();
        Gui gui;
        Rectangle extents;
        bool reverse;
        public StackPanel(Rectangle extents, Gui gui, bool reverse = false)
        {
            this.extents = extents;
            this.gui = gui;
            this.reverse = reverse;
        }
        public void Add(IUIActive child, bool inFront = false)
        {
            if (inFront)
                children.Insert(0, child);
            else
                children.Add(child);
            // UpdateLayout removes and re-adds every widget, so it decides whether this one stays
            // in the GUI.
            gui.AddWidget(child.Widget);
            UpdateLayout();
        }
        void UpdateLayout()
        {
            int pos = reverse ? extents.Bottom : extents.Top;
            bool hiddable = false;
            foreach (var child in children)
            {
                gui.RemoveWidget(child.Widget);
                // Invisible children take no room; once a child overflows extents, it and every
                // child after it stay out of the GUI.
                if (!child.Widget.Visible || hiddable)
                    continue;
                var area = child.Widget.Area;
                // Reversed, with bottom 600 and windows 80 high, the first child goes at y 520 and
                // the next at 440.
                area.Location = new Point(extents.X, reverse ? pos - area.Height : pos);
                if (!extents.Contains(area))
                {
                    hiddable = true;
                    continue;
                }
                gui.AddWidget(child.Widget);
                pos += area.Height * (reverse ? -1 : 1);
                child.Widget.Area = area;
                child.Widget.AbsoluteArea = area;
                child.Widget.Layout();
            }
        }

        

        public bool Update(TimeSpan time)
        {
            bool relayout = false;
            for (int i = 0; i < children.Count; i++)
            {
                bool vis = children[i].Widget.Visible;
                // The column is laid out again when a child is removed or its visibility changed
                // during its Update.
                if (!children[i].Update(time))
                {
                    relayout = true;
                    gui.RemoveWidget(children[i].Widget);
                    children.RemoveAt(i);
                    i--;
                }
                else
                    relayout |= vis != children[i].Widget.Visible;
            }
            if (relayout)
                UpdateLayout();
            // Always true, so the panel stays in the activity list.
            return true;
        }

        public void DropAll()
        {
            foreach (IUIActive child in children)
                gui.RemoveWidget(child.Widget);
            children.Clear();
        }

        public void Pop()
        {
            // Removes the first child without laying out again, so the gap closes only when a
            // later layout runs.
            if (children.Count > 0)
            {
                gui.RemoveWidget(children[0].Widget);
                children.RemoveAt(0);
            }
        }

        public void RemoveAt(int i)
        {
            gui.RemoveWidget(children[i].Widget);
            children.RemoveAt(i);
            UpdateLayout();
        }

        public int Count { get { return children.Count; } }
    }

    class Timed : IActive
    {
        TimeSpan when;
        Action what;
        public Timed(TimeSpan when, Action what)
        {
            this.what = what;
            this.when = when;
        }

        public bool Update(TimeSpan time)
        {
            // Runs the action once when game time reaches when and then returns false so it is
            // removed; a time already past fires on the first Update.
            if (time < when)
                return true;
            else
            {
                what();
                return false;
            }
        }
    }

    static class UIExts
    {
        /// <summary>
        /// Area and AbsoluteArea are set together, as StackPanel does for its children.
        /// </summary>
        public static void SetHeight(this Widget w, int height)
        {
            var area = w.Area;
            area.Height = height;
            w.Area = area;
            w.AbsoluteArea = area;
        }
        public static void SetWidth(this Widget w, int width)
        {
            var area = w.Area;
            area.Width = width;
            w.Area = area;
            w.AbsoluteArea = area;
        }
    }
}
