/*
 * Handles collision for movement on a tile map. The constructor marks an edge between two
 * neighbouring cells of the ground layer as passable only when both cells are empty. MoveObject
 * shortens a round object's step so its edge stops at the first blocked crossing. To do this it
 * walks the tiles under the straight path given by BresenhamLine and, for each one, tests the
 * crossing ahead in x and in y, including the neighbouring rows or columns the object's radius
 * overlaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FuncWorks.XNA.XTiled;
using Microsoft.Xna.Framework;

namespace fess
{
    /// <summary>
    /// Horizontal and vertical tile crossings
    /// i,j is on T-crossing of tiles[i-1,j] and tiles[i,j]
    /// </summary>
    class PassMap
    {
        /// <summary>
        /// passHoriz[i, j] is the edge between cells (i-1, j) and (i, j), and passVert[i, j] the
        /// edge between (i, j-1) and (i, j); index 0 and the last index are map borders that stay
        /// false and always block.
        /// </summary>
        bool[,] passHoriz, passVert;
        Point size, tileSize;
        public PassMap(Map map)
        {
            size = new Point(map.Width, map.Height);
            tileSize = new Point(map.TileWidth, map.TileHeight);
            passHoriz = new bool[map.Width + 1, map.Height];
            passVert = new bool[map.Width, map.Height + 1];
            var ground = map.TileLayers["on the ground"];
            for (int u = 0; u < size.X; u++)
                for (int v = 0; v < size.Y; v++)
                {
                    // A null tile on the ground layer means the cell is free.
                    bool passable = ground.Tiles[u][v] == null;
                    passHoriz[u, v] = passable && u > 0 && ground.Tiles[u-1][v] == null;
                    passVert[u, v] = passable && v > 0 && ground.Tiles[u][v-1] == null;
                }
        }

        public Vector2 MoveObject(Vector2 position, Vector2 destination, float objectRadius)
        {
            Vector2 direction = destination - position;
            var from = GetTile(position);
            var to = GetTile(destination);
            float frac = 1;
            bool isRightCrossing = direction.X > 0;
            bool isDownCrossing = direction.Y > 0;
            foreach (var t in BresenhamLine(from, to))
            {
                if (direction.X != 0)
                {
                    int crossx = t.X + (isRightCrossing ? 1 : 0);
                    // This is where the centre sits when the object's leading edge touches the
                    // crossing: with 32-pixel tiles, X 40, radius 8 and a move of +40, crossx is
                    // 2, crosspos 56 and addFrac (56-40)/40 = 0.4, so a blocked crossing stops the
                    // object at X 56.
                    float crosspos = crossx*tileSize.X + objectRadius*-Math.Sign(direction.X);
                    var addFrac = (crosspos - position.X)*Math.Sign(direction.X)/Math.Abs(direction.X);
                    if (!passHoriz[crossx, t.Y])
                        frac = Math.Min(frac, addFrac);
                    // The object's vertical span at the moment it reaches the crossing picks the
                    // rows it overlaps; only the rows directly above and below t are tested.
                    var midY = position.Y + direction.Y*Math.Max(0, addFrac);
                    var tileyb = Math.Min(size.Y - 1, (int)Math.Ceiling((midY + objectRadius)/tileSize.Y) - 1);
                    var tileya = Math.Max(0, (int)Math.Floor((midY - objectRadius)/tileSize.Y));
                    if ((tileyb > t.Y && !passHoriz[crossx, t.Y + 1]) || (tileya < t.Y && !passHoriz[crossx, t.Y - 1]))
                        frac = Math.Min(frac, addFrac);
                }
                if (direction.Y != 0)
                {
                    int crossy = t.Y + (isDownCrossing ? 1 : 0);
                    float crosspos = crossy * tileSize.Y + objectRadius * -Math.Sign(direction.Y);
                    var addFrac = (crosspos - position.Y) * Math.Sign(direction.Y) / Math.Abs(direction.Y);
                    // Same overlap test across columns for a vertical crossing, again limited to
                    // the columns beside t.
                    var midX = position.X + direction.X*Math.Max(0, addFrac);
                    var tilexb = Math.Min(size.X - 1, (int)Math.Ceiling((midX + objectRadius)/tileSize.X) - 1);
                    var tilexa = Math.Max(0, (int)Math.Floor((midX - objectRadius)/tileSize.X));
                    if (!passVert[t.X, crossy] || ((tilexb > t.X && !passVert[t.X + 1, crossy]) || (tilexa < t.X && !passVert[t.X - 1, crossy])))
                        frac = Math.Min(frac, addFrac);
                }
                // The walk ends at the first tile whose crossing blocks, since tiles beyond it
                // cannot be reached.
                if (frac != 1)
                    break;
                from = t;
            }
            // frac is never above 1, and clamping at 0 keeps an object already inside the stopping
            // distance from being moved backwards.
            return position + direction * Math.Max(0, frac);
        }

        /// <summary>
        /// Yields every cell of the integer line from from to to, both ends included; both axes can
        /// step in one pass, so (0,0) to (2,1) yields (0,0), (1,0), (2,1).
        /// </summary>
        IEnumerable<Point> BresenhamLine(Point from, Point to)
        {
            var dx = Math.Abs(to.X - from.X);
            var dy = Math.Abs(to.Y - from.Y);
            var sx = from.X < to.X ? 1 : -1;
            var sy = from.Y < to.Y ? 1 : -1;
            var err = dx - dy;
         
            while (true)
            {
                yield return from;
                if (from.X == to.X && from.Y == to.Y)
                    break;
                var e2 = 2 * err;
                if (e2 > -dy)
                {
                    err -= dy;
                    from.X += sx;
                }
                if (e2 < dx)
                {
                    err += dx;
                    from.Y += sy;
                }
            }
        }

        Point GetTile(Vector2 position)
        {
            // Floor sends negative coordinates to tile -1 rather than 0.
            return new Point((int) Math.Floor(position.X/tileSize.X), (int) Math.Floor(position.Y/tileSize.Y));
        }
    }
}
