/*
 * Turns a texture laid out as a grid of equal cells into drawable frames and builds timed effects
 * on top of it. SpriteSheet maps a cell column and row to a source rectangle and draws it at a
 * world position shifted by the camera view. FXRes pairs a sheet with a playback duration and
 * turns a linear frame index into a column and row. FX and BloodSplatter are IDrawable effects
 * that compute a 0-to-1 progress from their start time and that duration: FX plays the frames
 * once, and BloodSplatter keeps one random frame that slides along a direction through the pass
 * map.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using fess.Maps;

namespace fess.Graphics
{
    class SpriteSheet
    {
        Texture2D sheet;
        Point spriteSize;
        /// <summary>
        /// Pivot in pixels within a single cell, used for both placement and rotation.
        /// </summary>
        Vector2 origin;
        /// <summary>
        /// Added to the caller's rotation on every draw.
        /// </summary>
        float sourceRotation = 0f;

        public SpriteSheet(Texture2D sheet, Point spriteSize, Vector2 origin, float rotation = 0f)
        {
            this.sheet = sheet;
            this.spriteSize = spriteSize;
            this.origin = origin;
            this.sourceRotation = rotation;
        }

        public int Width
        {
            get
            {
                // Number of cell columns; integer division drops any partial cell, so a
                // 100-pixel-wide texture with 32-pixel cells gives 3.
                return sheet.Width / spriteSize.X;
            }
        }

        public int Height
        {
            get
            {
                return sheet.Height / spriteSize.Y;
            }
        }

        public void Draw(SpriteBatch batch, int x, int y, Vector2 place, Rectangle view, float rotation, float depth, float scale, Color color)
        {
            // Screen position is the world position minus the view's top-left, truncated to whole
            // pixels; the source rectangle picks cell (x, y), e.g. x=2, y=1 with 32x32 cells reads
            // from (64, 32).
            batch.Draw(sheet, new Vector2((int) (place.X - view.X), (int) (place.Y - view.Y)),
                new Rectangle(spriteSize.X * x, spriteSize.Y * y, spriteSize.X, spriteSize.Y), color,
                rotation + this.sourceRotation, origin,
                scale, SpriteEffects.None, depth);
        }

        public Texture2D Texture
        {
            get { return sheet; }
        }

        public Point SpriteSize
        {
            get { return spriteSize; }
        }
    }

    class CharacterMovementSheet : SpriteSheet
    {
        /// <summary>
        /// 32x32 cells with the pivot at (16, 22), below the cell centre.
        /// </summary>
        public CharacterMovementSheet(Texture2D sheet) : base(sheet, new Point(32, 32), new Vector2(16, 22)) { }
    }

    class FXRes
    {
        SpriteSheet sheet;
        TimeSpan duration;

        public FXRes(SpriteSheet sheet, TimeSpan duration)
        {
            this.sheet = sheet;
            this.duration = duration;
        }

        public void Draw(SpriteBatch batch, Vector2 place, float angle, Rectangle view, int frame, Color color, float depth = 0f, float scale = 1f)
        {
            // Frames are numbered row by row: with a 4-column sheet, frame 6 is column 2, row 1.
            sheet.Draw(batch, frame % sheet.Width, frame / sheet.Width, place, view, angle, depth, scale, color);
        }

        public int Frames
        {
            get
            {
                // Total cell count, including any unused cells in the last row.
                return sheet.Width * sheet.Height;
            }
        }

        public double Duration
        {
            get { return duration.TotalSeconds; }
        }
    }

    class FX : IDrawable
    {
        FXRes fx;
        TimeSpan appear;
        Vector2 place;
        float angle;
        float scale;
        float depth;
        Color color = Color.White;

        public FX(FXRes fx, Vector2 place, float angle, float scale, TimeSpan appearTime)
        {
            this.fx = fx;
            this.appear = appearTime;
            this.place = place;
            this.angle = angle;
            this.scale = scale;
            this.depth = 0f; // gets on top
        }

        public FX(FXRes fx, Vector2 place, float angle, float scale, TimeSpan appear, Color color)
        {
            this.fx = fx;
            this.appear = appear;
            this.place = place;
            this.angle = angle;
            this.scale = scale;
            this.color = color;
            this.depth = 0f; // gets on top
        }

        #region IDrawable Members

        public bool Draw(SpriteBatch batch, Rectangle view, TimeSpan time)
        {
            // Fraction of the duration elapsed since the effect appeared; negative before
            // appearTime.
            float progress = (float) ((time - appear).TotalSeconds / fx.Duration);
            if (progress >= 0f && progress <= 1f)
            {
                // Clamped to the last frame because progress of exactly 1 would index one past the
                // end; e.g. 8 frames at progress 0.5 gives frame 4, and at progress 1 gives 7.
                int num = Math.Min(fx.Frames - 1, (int) Math.Floor(fx.Frames * progress));
                fx.Draw(batch, place, angle, view, num, this.color, depth, scale);
            }
            // False once the duration has passed, which marks the effect as finished; before it
            // appears nothing is drawn but true is returned.
            return progress < 1f;
        }

        #endregion
    }

    class BloodSplatter : IDrawable
    {
        FXRes fx;
        Vector2 currentPos;
        Vector2 initialPos;
        Vector2 direction;
        TimeSpan appear;
        PassMap map;
        int variant;
        float depth;
        float scale;
        float rotation;
        Color color;
        bool expand;

        public BloodSplatter(FXRes sheet, Vector2 flyFrom, Vector2 direction, TimeSpan time, PassMap map, Color color, bool expand, float scale = 0f)
        {
            this.fx = sheet;
            this.currentPos = flyFrom;
            this.initialPos = flyFrom;
            this.direction = direction;
            this.appear = time;
            this.map = map;
            this.color = color;
            this.expand = expand;
            // One random cell is chosen and kept for the splatter's whole life rather than
            // animated.
            this.variant = Misc.Rand.Next(sheet.Frames);
            // A tiny random offset below GroundMarksDepth, so overlapping splatters don't share
            // one depth value.
            this.depth = VisResources.GroundMarksDepth - (float) Misc.Rand.NextDouble() * 0.0001f;
            // A scale of 0 means pick a random one in [0.1, 0.6).
            this.scale = scale == 0f ? (float) Misc.Rand.NextDouble() * 0.5f + 0.1f : scale;
            this.rotation = (float) (2 * Math.PI * Misc.Rand.NextDouble());
        }

        #region IDrawable Members

        public bool Draw(SpriteBatch batch, Rectangle view, TimeSpan time)
        {
            float progress = (float) ((time - appear).TotalSeconds / fx.Duration);
            // Not yet appeared: stay alive without drawing.
            if (progress < 0f)
                return true;
            if (progress < 1f)
            {
                // While in flight, the target is the straight-line point initialPos + progress
                // times direction, but the move goes through the pass map with a 5-pixel radius so
                // obstacles can stop it; after progress reaches 1 the last position stays.
                this.currentPos = map.MoveObject(this.currentPos, this.initialPos + progress * direction, 5f);
            }
            // With expand, scale grows by progress/30 up to a 1.3x cap, reached at progress 9,
            // that is nine durations after appearing.
            fx.Draw(batch, currentPos, this.rotation, view, variant, color, depth, scale * (expand ? Math.Min(1.3f, 1f + progress/30f) : 1));
            // Always returns true, so it never reports itself finished.
            return true;
        }

        #endregion
    }
}
