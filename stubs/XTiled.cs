// Stand-in for the XTiled library (FuncWorks.XNA.XTiled), which no package registry serves: a small working
// replacement written from the game's own calls, with only the members that the game uses. It reads Tiled's
// .tmx maps in their plainest form (embedded tilesets of one image each, csv layer data, rectangle, polygon
// and tile objects) through TmxContentManager, and draws their tile layers and tile objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FuncWorks.XNA.XTiled
{
    /// <summary>
    /// Builds a Map from a .tmx document. TmxContentManager opens the file and passes a loader for
    /// tileset images. Each tileset image is cut into tiles keyed by gid, counting up from its
    /// firstgid. Csv layer data becomes a column-major Tile grid, with null wherever the table has
    /// no tile for a gid, and object groups become MapObjects with bounds and a Polygon outline.
    /// DrawLayer and DrawObjects draw only what falls inside the view rectangle, shifted so the
    /// view's top-left corner lands at the origin.
    /// </summary>
    public class Map
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }
        public LayerList<TileLayer> TileLayers { get; private set; }
        public LayerList<ObjectLayer> ObjectLayers { get; private set; }

        internal static Map Read(XElement root, string directory, Func<string, Texture2D> loadTexture)
        {
            var map = new Map
            {
                Width = (int)root.Attribute("width"),
                Height = (int)root.Attribute("height"),
                TileWidth = (int)root.Attribute("tilewidth"),
                TileHeight = (int)root.Attribute("tileheight"),
                TileLayers = new LayerList<TileLayer>(),
                ObjectLayers = new LayerList<ObjectLayer>()
            };
            var tiles = new Dictionary<int, Tile>();
            foreach (var set in root.Elements("tileset"))
            {
                var image = set.Element("image");
                var texture = loadTexture(Path.ChangeExtension(Path.Combine(directory, (string)image.Attribute("source")), null));
                int width = (int)set.Attribute("tilewidth"), height = (int)set.Attribute("tileheight");
                int columns = texture.Width / width, count = columns * (texture.Height / height);
                for (int i = 0; i < count; i++)
                    tiles[(int)set.Attribute("firstgid") + i] = new Tile(texture, new Rectangle(i % columns * width, i / columns * height, width, height));
            }
            foreach (var element in root.Elements())
                if (element.Name == "layer")
                {
                    var gids = element.Element("data").Value.Split(',').Select(g => int.Parse(g.Trim())).ToArray();
                    var layer = new TileLayer((string)element.Attribute("name"), new Tile[map.Width][]);
                    for (int x = 0; x < map.Width; x++)
                    {
                        layer.Tiles[x] = new Tile[map.Height];
                        for (int y = 0; y < map.Height; y++)
                            tiles.TryGetValue(gids[y * map.Width + x], out layer.Tiles[x][y]);
                    }
                    map.TileLayers.Add(layer);
                }
                else if (element.Name == "objectgroup")
                    map.ObjectLayers.Add(new ObjectLayer((string)element.Attribute("name"),
                        element.Elements("object").Select(o => MapObject.Read(o, tiles)).ToList()));
            return map;
        }

        public void DrawLayer(SpriteBatch batch, TileLayer layer, Rectangle view, float depth)
        {
            for (int x = Math.Max(0, view.Left / TileWidth); x < Math.Min(Width, view.Right / TileWidth + 1); x++)
                for (int y = Math.Max(0, view.Top / TileHeight); y < Math.Min(Height, view.Bottom / TileHeight + 1); y++)
                    if (layer.Tiles[x][y] != null)
                        layer.Tiles[x][y].Draw(batch, new Rectangle(x * TileWidth - view.X, y * TileHeight - view.Y, TileWidth, TileHeight), depth);
        }

        public void DrawObjects(SpriteBatch batch, ObjectLayer layer, Rectangle view, float depth)
        {
            foreach (var mapObject in layer.MapObjects)
                if (mapObject.tile != null && mapObject.Bounds.Intersects(view))
                    mapObject.tile.Draw(batch, new Rectangle(mapObject.Bounds.Location - view.Location, mapObject.Bounds.Size), depth);
        }
    }

    public class LayerList<T> : List<T> where T : Layer
    {
        public T this[string name]
        {
            get { return Find(layer => layer.Name == name); }
        }
    }

    public abstract class Layer
    {
        protected Layer(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class TileLayer : Layer
    {
        internal TileLayer(string name, Tile[][] tiles) : base(name)
        {
            Tiles = tiles;
        }

        public Tile[][] Tiles { get; private set; }
    }

    public class ObjectLayer : Layer
    {
        internal ObjectLayer(string name, List<MapObject> mapObjects) : base(name)
        {
            MapObjects = mapObjects;
        }

        public List<MapObject> MapObjects { get; private set; }
    }

    public class Tile
    {
        Texture2D texture;
        Rectangle source;

        internal Tile(Texture2D texture, Rectangle source)
        {
            this.texture = texture;
            this.source = source;
        }

        internal void Draw(SpriteBatch batch, Rectangle place, float depth)
        {
            batch.Draw(texture, place, source, Color.White, 0, Vector2.Zero, SpriteEffects.None, depth);
        }
    }

    public class Property
    {
    }

    public class MapObject
    {
        internal Tile tile;

        public string Name { get; private set; }
        public string Type { get; private set; }
        public Rectangle Bounds { get; private set; }
        /// <summary>
        /// Always empty in this stub, and Property has no members, whereas XTiled fills an object's
        /// properties from the map file.
        /// </summary>
        public Dictionary<string, Property> Properties { get; private set; }
        public Polygon Polygon { get; private set; }

        internal static MapObject Read(XElement element, Dictionary<int, Tile> tiles)
        {
            float x = (float)element.Attribute("x"), y = (float)element.Attribute("y");
            float width = (float?)element.Attribute("width") ?? 0, height = (float?)element.Attribute("height") ?? 0;
            var gid = (int?)element.Attribute("gid");
            if (gid != null)
                y -= height; // a tile object stands on its bottom left corner
            var polygon = element.Element("polygon");
            var points = polygon == null
                ? new[] { new Vector2(x, y), new Vector2(x + width, y), new Vector2(x + width, y + height), new Vector2(x, y + height) }
                : ((string)polygon.Attribute("points")).Split(' ').Select(p => p.Split(','))
                    .Select(p => new Vector2(x + XmlConvert.ToSingle(p[0]), y + XmlConvert.ToSingle(p[1]))).ToArray();
            int left = (int)points.Min(p => p.X), top = (int)points.Min(p => p.Y);
            var result = new MapObject
            {
                Name = (string)element.Attribute("name") ?? "",
                Type = (string)element.Attribute("type") ?? "",
                Bounds = new Rectangle(left, top, (int)points.Max(p => p.X) - left, (int)points.Max(p => p.Y) - top),
                Properties = new Dictionary<string, Property>(),
                Polygon = new Polygon(points)
            };
            if (gid != null)
                tiles.TryGetValue(gid.Value, out result.tile);
            return result;
        }
    }

    public class Polygon
    {
        Vector2[] points;

        internal Polygon(Vector2[] points)
        {
            this.points = points;
        }

        static Vector2[] Corners(Rectangle r)
        {
            return new[] { new Vector2(r.Left, r.Top), new Vector2(r.Right, r.Top), new Vector2(r.Right, r.Bottom), new Vector2(r.Left, r.Bottom) };
        }

        bool Inside(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
                if ((points[i].Y > p.Y) != (points[j].Y > p.Y)
                    && p.X < (points[j].X - points[i].X) * (p.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X)
                    inside = !inside;
            return inside;
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        static bool Crosses(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            return Cross(c, d, a) * Cross(c, d, b) < 0 && Cross(a, b, c) * Cross(a, b, d) < 0;
        }

        /// <summary>The rectangle lies wholly inside the polygon.</summary>
        public bool Contains(Rectangle r)
        {
            var corners = Corners(r);
            return corners.All(Inside) && !Edges(corners).Any(e => Edges(points).Any(f => Crosses(e.Item1, e.Item2, f.Item1, f.Item2)));
        }

        /// <summary>The outline of the polygon and the rectangle overlap.</summary>
        public bool Intersects(Rectangle r)
        {
            var corners = Corners(r);
            return points.Any(p => r.Contains(p)) || corners.Any(Inside)
                || Edges(corners).Any(e => Edges(points).Any(f => Crosses(e.Item1, e.Item2, f.Item1, f.Item2)));
        }

        static IEnumerable<Tuple<Vector2, Vector2>> Edges(Vector2[] outline)
        {
            return outline.Select((p, i) => Tuple.Create(p, outline[(i + 1) % outline.Length]));
        }
    }

    /// <summary>Loads Map from Tiled's .tmx under the root directory and leaves every other type to MonoGame.</summary>
    public class TmxContentManager : ContentManager
    {
        public TmxContentManager(IServiceProvider services) : base(services)
        {
        }

        public override T Load<T>(string assetName)
        {
            if (typeof(T) != typeof(Map))
                return base.Load<T>(assetName);
            using (var stream = TitleContainer.OpenStream(Path.Combine(RootDirectory, assetName + ".tmx")))
                return (T)(object)Map.Read(XDocument.Load(stream).Root, Path.GetDirectoryName(assetName), Load<Texture2D>);
        }
    }
}
