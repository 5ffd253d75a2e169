/*
 * Exposes the vertex editor shapes as a settable list of Vector2 lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AngelXNA.PlacementTool
{
    public interface IUsesVertexEditor
    {
        List<List<Vector2>> VertexEditorShapes { get; set; }
    }
}
