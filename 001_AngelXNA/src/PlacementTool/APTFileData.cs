using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA.Actors;

namespace AngelXNA.PlacementTool
{
    /// <summary>
    /// The contents of a placement tool (.apt) file: levels, the world map and saved games. It is
    /// written and read whole through FileUtil's serializer, which stores public properties, so
    /// every piece is a public property with a setter.
    /// </summary>
    public class APTFileData
    {
        /// <summary>
        /// One render layer of the file: the World layer named Name, drawn in DrawOrder.
        /// </summary>
        public class LayerData
        {
            public string Name { get; set; }
            public int DrawOrder { get; set; }
        }

        /// <summary>
        /// Every placed actor; each one names its layer through its LayerName.
        /// </summary>
        public List<Actor> Actors { get; set; }

        public List<LayerData> Layers { get; set; }

        /// <summary>
        /// Static collision outlines, one list of points per shape, paired by index with
        /// CollisionFlags.
        /// </summary>
        public List<List<Vector2>> CollisionShapes { get; set; }

        public List<int> CollisionFlags { get; set; }

        public APTFileData()
        {
            Actors = new List<Actor>();
            Layers = new List<LayerData>();
            CollisionShapes = new List<List<Vector2>>();
            CollisionFlags = new List<int>();
        }
    }
}
