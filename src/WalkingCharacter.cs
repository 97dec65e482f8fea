/*
 * Draws a character from a sprite sheet in one of three states: walking, a short attack lunge, or
 * lying dead. The Position setter records the movement direction and moves the drawn point,
 * lastStepPos, only once the character has gone a step threshold past it, so walking drawings jump
 * in step-sized hops and cycle through the frames. Draw resets to the standing frame when the
 * position has not changed since the last draw. During an attack, Draw moves lastStepPos toward
 * the target and back over two timed phases. Once Remove is called, Draw returns false and draws
 * nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FuncWorks.XNA.XTiled;
using fess.Maps;
using fess.Graphics;

namespace fess.Graphics
{
    class WalkingCharacter : IDrawable
    {
        private SpriteSheet sheet;
        private int step;
        private enum State {
            Walking,
            Fighting,
            Dead
        }
        private State currentState = State.Walking;
        private bool deadRight;
        private float deadDepth;
        public virtual Vector2 Position {
            get { return position; }
            set {
                // Setting the same value counts as standing still and resets the step.
                if (value != position) {
                    direction = value - position;
                    int dir = GetDirection() ;
                    position = value;
                    double stepThr;
                    // Directions 0 and 2 are right and left; e.g. moving right by 1 per set, the
                    // fourth set puts the position 4 away, which is past the threshold of 3, so
                    // the frame advances.
                    switch (dir) {
                    case 0:
                    case 2:
                         stepThr = stepSizeHoriz;
                        break;
                    default:
                        stepThr = stepSizeVert;
                        break;
                    }
                    if ((lastStepPos - position).Length() > stepThr) {
                        // The step wraps over the four entries of steps, giving frames 1, 2, 1, 0.
                        step = (step + 1) % steps.Length;
                        lastStepPos = position;
                    }
                } else {
                    Stop();
                }
            }
        }
        private void Stop() {
            step = 0;
            lastStepPos = position;
        }
        protected Vector2 position = Vector2.Zero;
        protected Vector2 direction = Vector2.UnitX;
        private double stepSizeHoriz = 3;
        private double stepSizeVert = 2;
        protected Vector2 lastStepPos = Vector2.Zero;
        protected Vector2 lastDrawn = Vector2.Zero;
        /// <summary>
        /// Maps GetDirection's right, down, left and up (0 to 3) to sheet directions 2, 0, 1 and 3.
        /// </summary>
        private int[] sides = new[] {2, 0, 1, 3};
        private int[] steps = new[] {1, 2, 1, 0};
        private int frameToShow = 1;
        private const double attackTime = 0.1;
        private TimeSpan lastFrame = TimeSpan.Zero;
        private bool remove;

        public WalkingCharacter(SpriteSheet sheet)
        {
            this.sheet = sheet;
            // Corpses sit between 0.9889 and 0.989, just in front of ground marks, with a small
            // random part so overlapping bodies get different depths.
            deadDepth = VisResources.GroundMarksDepth - 0.0001f * (float)Misc.Rand.NextDouble() - 0.001f;
        }

        public bool Draw(SpriteBatch batch, Rectangle view, TimeSpan time)
        {
            if (remove) {
                return false;
            }
            switch (currentState) {
            case State.Walking:
                // No movement since the previous draw means the character stopped, so it shows
                // steps[0], the standing frame 1.
                if (lastDrawn == position) {
                    Stop();
                }
                DrawAnimationFrame(batch, view, steps[step]);
                lastDrawn = position;
                break;
            case State.Fighting:
                // done is the fraction of the 0.1 second phase that has passed since lastFrame;
                // each of the two phases lasts that long.
                double done = (time - lastFrame).TotalSeconds / attackTime;
                DrawAnimationFrame(batch, view, frameToShow);
                // Frame 1 is the return phase: the drawn point slides from half the direction
                // vector back toward the position, and then the state goes back to walking.
                if (frameToShow == 1) {
                    if (done >= 1) {
                        currentState = State.Walking;
                    } else {
                        float progress = (float) (1 - done);
                        lastStepPos = position + direction * progress / 2;
                    }
                } else {
                    if (done >= 1) {
                        frameToShow = 1;
                        lastFrame = time;
                    } else {
                        // Strike phase: the drawn point moves toward half the vector to the
                        // target, with an upward arc of 20(p - p²) that peaks at 5 pixels when p
                        // is 0.5; a target 40 pixels to the right gives a 20 pixel lunge.
                        float progress = (float) done;
                        lastStepPos = position + direction * progress / 2 - Vector2.UnitY * 4 * (progress - progress * progress) * 5;
                    }
                }
                break;
            case State.Dead:
                // The body is a slice 0.6 sprite widths wide, starting 1 or 1.4 widths into the
                // sheet and frameToShow heights down, rotated a quarter turn to one side, with the
                // origin on the matching edge.
                batch.Draw(sheet.Texture,
                    new Vector2((int) (lastStepPos.X - view.X), (int) (lastStepPos.Y - view.Y)),
                    new Rectangle((int) (sheet.SpriteSize.X * (deadRight ? 1.4 : 1)), sheet.SpriteSize.Y * frameToShow,
                        (int) (sheet.SpriteSize.X * 0.6), sheet.SpriteSize.Y), Color.White,
                    (float) (Math.PI / 2 * (deadRight ? -1 : 1)),
                    new Vector2(deadRight ? 0 : (int) (sheet.SpriteSize.X * 0.6), sheet.SpriteSize.Y / 2),
                    1, SpriteEffects.None, deadDepth);
                break;
            }
            return true;
        }

        protected void DrawAnimationFrame(SpriteBatch batch, Rectangle view, int frame)
        {
            int currentDirection = GetDirection();
            int sheetDirection = sides[currentDirection];
            sheet.Draw(batch, frame, sheetDirection, lastStepPos,
                view, 0, GetDepth(view), 1, Color.White);
        }

        private float GetDepth(Rectangle view)
        {
            // Characters lower in the view get a slightly smaller depth around CharDepth; e.g. 300
            // pixels down in a 600 pixel view gives 0.5 - 0.0005 = 0.4995, which stays between the
            // ground values and AboveGroundDepth.
            return -(lastStepPos.Y - view.Y) / view.Height / 1000f + VisResources.CharDepth;
        }

        private int GetDirection()
        {
            // Atan2 of a zero vector is 0, so no direction counts as facing right.
            var angle = Math.Atan2(direction.Y, direction.X);
            if (angle < 0)
                angle += Math.PI * 2;
            // Exact diagonals are nudged so they always resolve to a horizontal side: π/4 - 0.005
            // floors to 0 (right), 3π/4 + 0.005 gives 2 (left), and 7π/4 + 0.005 gives 4, which
            // wraps to 0.
            if (Math.Abs(angle - Math.PI / 4) < 0.001 || Math.Abs(angle - Math.PI * 5 / 4) < 0.001) {
                angle -= 0.005;
            } else if (Math.Abs(angle - Math.PI * 3 / 4) < 0.001 || Math.Abs(angle - Math.PI * 7 / 4) < 0.001) {
                angle += 0.005;
            }
            // Each quarter-turn sector centred on an axis maps to one index, for example π/2,
            // which points down on screen, gives floor(1.5) = 1.
            var current = (int)Math.Floor((angle  + Math.PI / 4) / Math.PI * 2) % 4;
            return current;
        }

        public void Attack(Vector2 what, TimeSpan when)
        {
            // The direction is the full vector to the target, which the strike phase in Draw
            // halves for the lunge.
            direction = what - position;
            frameToShow = Misc.Rand.Next(2) == 0? 0 : 2;
            currentState = State.Fighting;
            lastFrame = when;
        }

        public void Die()
        {
            currentState = State.Dead;
            // sides[0] is 2, which the dead drawing uses as its vertical offset in sprite heights.
            frameToShow = sides[0];
            deadRight = Misc.Rand.Next(2) == 0;
        }

        public void Rise()
        {
            currentState = State.Walking;
        }

        public Vector2 Direction {
            get { return direction; }
            set { direction = value; }
        }

        public void Remove() {
            // From now on Draw returns false without drawing anything.
            remove = true;
        }
    }
}
