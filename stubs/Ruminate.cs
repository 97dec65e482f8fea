// Stand-in for Ruminate's XNA GUI library (Ruminate.GUI.Framework, Ruminate.GUI.Content), which no package
// registry serves: a small working replacement written from the game's own calls, with only the members
// that the game uses. Widgets are drawn with the rectangles of the skin's image map that Content/UI/Map.txt
// names ("name x y width height" a line), and text with the given SpriteFont.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ruminate.GUI.Content;

namespace Ruminate.GUI.Framework
{
    /// <summary>
    /// Keeps a list of top-level widgets, each a tree of children whose absolute rectangles come
    /// from their parents' during Layout, which Gui.AddWidget calls. Update counts a left-button
    /// press and its release as a click only when both happen over the same Button, the last one
    /// under the mouse in drawing order, and then calls that button's action. Skin draws named
    /// rectangles cut from one image map. Text measures and draws strings, and when the Gui has a
    /// Text, Label and Button resize to their text during layout.
    /// </summary>
    public class Gui
    {
        List<Widget> widgets = new List<Widget>();
        SpriteBatch batch;
        Skin skin;
        internal Text text;
        Button pressed;
        bool leftDown;

        public Gui(Game game, Skin skin, Text text, IDictionary<string, Skin> skins, IDictionary<string, Text> texts)
        {
            batch = new SpriteBatch(game.GraphicsDevice);
            this.skin = skin;
            this.text = text;
        }

        public void AddWidget(Widget widget)
        {
            if (!widgets.Contains(widget))
                widgets.Add(widget);
            widget.gui = this;
            widget.Layout();
        }

        public void RemoveWidget(Widget widget)
        {
            widgets.Remove(widget);
        }

        IEnumerable<Widget> Shown()
        {
            return widgets.Where(w => w.Visible).SelectMany(w => w.Shown());
        }

        List<Widget> UnderMouse()
        {
            var mouse = Mouse.GetState();
            return Shown().Where(w => w.AbsoluteArea.Contains(mouse.X, mouse.Y)).ToList();
        }

        public bool HasMouse
        {
            get { return UnderMouse().Count > 0; }
        }

        public void Update()
        {
            var button = UnderMouse().OfType<Button>().LastOrDefault();
            bool wasDown = leftDown;
            leftDown = Mouse.GetState().LeftButton == ButtonState.Pressed;
            if (leftDown && !wasDown)
                pressed = button;
            else if (!leftDown && wasDown)
            {
                if (pressed != null && pressed == button)
                    button.action(button);
                pressed = null;
            }
        }

        public void Draw()
        {
            batch.Begin();
            foreach (var widget in Shown())
                widget.Draw(batch, skin, text);
            batch.End();
        }
    }

    public class Skin
    {
        Texture2D imageMap;
        Dictionary<string, Rectangle> parts = new Dictionary<string, Rectangle>();

        public Skin(Texture2D imageMap, string map)
        {
            this.imageMap = imageMap;
            foreach (var line in map.Split('\n').Select(l => l.Split(' ')).Where(l => l.Length == 5))
                parts[line[0]] = new Rectangle(int.Parse(line[1]), int.Parse(line[2]), int.Parse(line[3]), int.Parse(line[4]));
        }

        internal void Draw(SpriteBatch batch, string part, Rectangle area)
        {
            batch.Draw(imageMap, area, parts[part], Color.White);
        }
    }

    public class Text
    {
        SpriteFont font;
        Color color;

        public Text(SpriteFont font, Color color)
        {
            this.font = font;
            this.color = color;
        }

        internal Point Measure(string value)
        {
            var size = font.MeasureString(value);
            return new Point((int)size.X, (int)size.Y);
        }

        internal void Draw(SpriteBatch batch, string value, Point place)
        {
            batch.DrawString(font, value, place.ToVector2(), color);
        }
    }

    public abstract class Widget
    {
        List<Widget> children = new List<Widget>();
        Widget parent;
        internal Gui gui;

        protected Widget(int x, int y, int width, int height)
        {
            Area = AbsoluteArea = new Rectangle(x, y, width, height);
            Visible = true;
        }

        public Rectangle Area { get; set; }
        public Rectangle AbsoluteArea { get; set; }
        public bool Visible { get; set; }

        public void AddWidget(Widget child)
        {
            child.parent = this;
            children.Add(child);
        }

        public void Layout()
        {
            var root = this;
            while (root.parent != null)
                root = root.parent;
            Layout(root.gui == null ? null : root.gui.text);
        }

        void Layout(Text text)
        {
            if (text != null)
                Area = new Rectangle(Area.Location, Fit(text));
            var origin = parent == null ? Point.Zero : parent.AbsoluteArea.Location;
            AbsoluteArea = new Rectangle(Area.Location + origin, Area.Size);
            foreach (var child in children)
                child.Layout(text);
        }

        protected virtual Point Fit(Text text)
        {
            return Area.Size;
        }

        internal IEnumerable<Widget> Shown()
        {
            return new[] { this }.Concat(children.Where(c => c.Visible).SelectMany(c => c.Shown()));
        }

        internal abstract void Draw(SpriteBatch batch, Skin skin, Text text);
    }
}

namespace Ruminate.GUI.Content
{
    using System;
    using Ruminate.GUI.Framework;

    public class Panel : Widget
    {
        public Panel(int x, int y, int width, int height) : base(x, y, width, height)
        {
        }

        internal override void Draw(SpriteBatch batch, Skin skin, Text text)
        {
            skin.Draw(batch, "panel", AbsoluteArea);
        }
    }

    public class Image : Widget
    {
        Texture2D texture;

        public Image(int x, int y, int width, int height, Texture2D texture) : base(x, y, width, height)
        {
            this.texture = texture;
        }

        internal override void Draw(SpriteBatch batch, Skin skin, Text text)
        {
            batch.Draw(texture, AbsoluteArea, Color.White);
        }
    }

    public class Label : Widget
    {
        public Label(int x, int y, string value) : base(x, y, 0, 0)
        {
            Value = value;
        }

        public string Value { get; set; }

        protected override Point Fit(Text text)
        {
            return text.Measure(Value);
        }

        internal override void Draw(SpriteBatch batch, Skin skin, Text text)
        {
            text.Draw(batch, Value, AbsoluteArea.Location);
        }
    }

    public class Button : Widget
    {
        const int Padding = 6;
        string caption;
        internal Action<Widget> action;

        public Button(int x, int y, int width, string caption, Action<Widget> action) : base(x, y, width, 24)
        {
            Width = width;
            this.caption = caption;
            this.action = action;
        }

        public int Width { get; set; }

        protected override Point Fit(Text text)
        {
            var size = text.Measure(caption);
            return new Point(Math.Max(Width, size.X + 2 * Padding), size.Y + Padding);
        }

        internal override void Draw(SpriteBatch batch, Skin skin, Text text)
        {
            skin.Draw(batch, "button", AbsoluteArea);
            text.Draw(batch, caption, AbsoluteArea.Location + new Point(Padding, Padding / 2));
        }
    }
}
