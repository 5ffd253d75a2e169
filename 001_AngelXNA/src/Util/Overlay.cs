/*
 * Keeps three queues (lines, boxes, text), each guarded by a lock on its own list so draw calls
 * from any thread can add to them. Render takes a snapshot of each queue and clears it under that
 * lock. It then projects every world point through the camera and draws in screen space with the
 * shared white texture: boxes as stretched quads, lines as thin rotated strips, and text through
 * FontCache. The channel overloads only filter calls through IsChannelEnabled before reaching the
 * plain queuing methods. The immediate methods use a separate path: PrepareEffect flushes any open
 * sprite batch, then a BasicEffect set from the camera draws raw world-space vertices on the given
 * device.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;

namespace AngelXNA.Util
{
    /// <summary>
    /// Lines, boxes and text drawn over the game at world positions. The Draw calls without a
    /// camera may come from any Update or Render: they are queued and drawn once, on top of
    /// everything, by the next Render (called by World at the end of each frame), which then
    /// empties the queue. A call that names a Channel is dropped unless that channel is enabled.
    /// DrawTexturedQuad and DrawEllipse take the camera and device and draw at once.
    /// </summary>
    public class Overlay
    {
        /// <summary>
        /// Debug categories a caller can tag a draw with; a tagged draw is queued only while its
        /// member is in the enabled set.
        /// </summary>
        public enum Channel
        {
            Default,
            ANIM,
            FRONT,
            Labels,
            Logic,
            NET,
            Objects,
            RENDER_INFLUENCE_MAP,
            RENDER_NAV_QUAD_TREE,
            SOUND,
            STEERING_FORCE
        }

        public const Channel Channel_Default = Channel.Default;

        /// <summary>
        /// Font name looked up in FontCache by the text overloads that take no font.
        /// </summary>
        private const string DEFAULT_FONT = "ConsoleSmall";
        /// <summary>
        /// Circles and ellipses are drawn as 24 straight pieces, 15 degrees each.
        /// </summary>
        private const int CIRCLE_SEGMENTS = 24;

        /// <summary>
        /// Points are kept in world space and projected only in Render, so the camera passed to
        /// that Render decides where they land.
        /// </summary>
        private struct LineItem
        {
            public Vector2 m_from;
            public Vector2 m_to;
            public Color m_color;
        }

        private struct BoxItem
        {
            public Vector2 m_min;
            public Vector2 m_max;
            public Color m_color;
        }

        private struct TextItem
        {
            public Vector2 m_pos;
            public string m_text;
            public Color m_color;
            public string m_fontName;
        }

        /// <summary>
        /// The single shared overlay; the constructor is private, so all drawing goes through this
        /// instance.
        /// </summary>
        private static Overlay s_instance = new Overlay();
        public static Overlay Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Read through IsChannelEnabled under a lock on the set itself, because tagged draw calls
        /// may run on several threads.
        /// </summary>
        private HashSet<Channel> m_enabledChannels = new HashSet<Channel>();
        private List<LineItem> m_lines = new List<LineItem>();
        private List<BoxItem> m_boxes = new List<BoxItem>();
        private List<TextItem> m_texts = new List<TextItem>();
        /// <summary>
        /// Created lazily by PrepareEffect and rebuilt when a different device is passed in.
        /// </summary>
        private BasicEffect m_effect;

        private Overlay()
        {
        }

        public bool IsChannelEnabled(Channel channel)
        {
            lock (m_enabledChannels)
            {
                return m_enabledChannels.Contains(channel);
            }
        }

        #region Queued drawing

        public void DrawLine(Vector2 from, Vector2 to, Color color)
        {
            LineItem item;
            item.m_from = from;
            item.m_to = to;
            item.m_color = color;
            // Render takes this same lock to copy and clear the list, so an add lands either
            // wholly in this frame's snapshot or in the next one.
            lock (m_lines)
            {
                m_lines.Add(item);
            }
        }

        public void DrawLine(Channel channel, Vector2 from, Vector2 to, Color color)
        {
            if (IsChannelEnabled(channel))
                DrawLine(from, to, color);
        }

        /// <summary>
        /// A line with a two-stroke head at the to end, a quarter of its length (at most 1 unit).
        /// </summary>
        public void DrawArrow(Vector2 from, Vector2 to, Color color)
        {
            DrawLine(from, to, color);

            // back runs from the tip to the tail. It is scaled to min(0.25, 1/length) of itself,
            // so a line of length 2 gets strokes of 0.5 and a line of length 8 gets strokes of 1.
            // A zero-length line stops here, before the division.
            Vector2 back = from - to;
            float length = back.Length();
            if (length <= 0)
                return;
            back *= Math.Min(0.25f, 1.0f / length);
            // Each stroke is back turned by pi/8 (22.5 degrees), one each way; the inverse of a
            // rotation is the opposite rotation.
            Matrix turn = Matrix.CreateRotationZ(MathHelper.PiOver4 * 0.5f);
            DrawLine(to, to + Vector2.Transform(back, turn), color);
            DrawLine(to, to + Vector2.Transform(back, Matrix.Invert(turn)), color);
        }

        public void DrawCircle(Channel channel, Vector2 center, float radius, Color color)
        {
            if (!IsChannelEnabled(channel))
                return;

            // Starts at angle 0. The loop runs i from 1 to 24, so the last point is at 2*pi and
            // closes the ring. The channel is checked once here, so the 24 segments are queued
            // through the untagged DrawLine.
            Vector2 prev = center + new Vector2(radius, 0);
            for (int i = 1; i <= CIRCLE_SEGMENTS; ++i)
            {
                float angle = MathHelper.TwoPi * i / CIRCLE_SEGMENTS;
                Vector2 next = center + radius * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                DrawLine(prev, next, color);
                prev = next;
            }
        }

        /// <summary>
        /// A filled box.
        /// </summary>
        public void DrawBox2D(Vector2 min, Vector2 max, Color color)
        {
            BoxItem item;
            item.m_min = min;
            item.m_max = max;
            item.m_color = color;
            lock (m_boxes)
            {
                m_boxes.Add(item);
            }
        }

        public void DrawBox2D(Channel channel, Vector2 min, Vector2 max, Color color)
        {
            if (IsChannelEnabled(channel))
                DrawBox2D(min, max, color);
        }

        /// <summary>
        /// The outline of a box.
        /// </summary>
        public void DrawBox2DLines(Channel channel, Vector2 min, Vector2 max, Color color)
        {
            if (!IsChannelEnabled(channel))
                return;

            // Four edges, walked corner to corner around the box.
            DrawLine(min, new Vector2(max.X, min.Y), color);
            DrawLine(new Vector2(max.X, min.Y), max, color);
            DrawLine(max, new Vector2(min.X, max.Y), color);
            DrawLine(new Vector2(min.X, max.Y), min, color);
        }

        /// <summary>
        /// Text whose top-left corner sits at the world position, in the given font.
        /// </summary>
        public void DrawText2D(Vector2 pos, string text, Color color, string fontName)
        {
            TextItem item;
            item.m_pos = pos;
            item.m_text = text;
            item.m_color = color;
            item.m_fontName = fontName;
            lock (m_texts)
            {
                m_texts.Add(item);
            }
        }

        public void DrawText2D(Vector2 pos, string text, Color color)
        {
            DrawText2D(pos, text, color, DEFAULT_FONT);
        }

        public void DrawText2D(Channel channel, Vector2 pos, string text, Color color)
        {
            if (IsChannelEnabled(channel))
                DrawText2D(pos, text, color, DEFAULT_FONT);
        }

        public void DrawText2D(Channel channel, Vector2 pos, string text, Color color, string fontName)
        {
            if (IsChannelEnabled(channel))
                DrawText2D(pos, text, color, fontName);
        }

        /// <summary>
        /// Draws everything queued since the last call, in screen space over what is already
        /// drawn (boxes, then lines, then text), and empties the queue.
        /// </summary>
        public void Render(Camera aCamera)
        {
            LineItem[] lines;
            BoxItem[] boxes;
            TextItem[] texts;
            // The copy and clear happen before the checks below, so items queued for a Render that
            // returns early are discarded, not carried over. Anything queued while this Render
            // draws waits for the next one.
            lock (m_lines)
            {
                lines = m_lines.ToArray();
                m_lines.Clear();
            }
            lock (m_boxes)
            {
                boxes = m_boxes.ToArray();
                m_boxes.Clear();
            }
            lock (m_texts)
            {
                texts = m_texts.ToArray();
                m_texts.Clear();
            }

            // Every box and line is this one texture, tinted and stretched.
            Texture2D white = Actor.GetDefaultTexture();
            RenderStateManager rsm = World.Instance.RenderStateManager;
            if (aCamera == null || white == null || rsm == null)
                return;
            // An empty frame opens no batch at all.
            if (lines.Length == 0 && boxes.Length == 0 && texts.Length == 0)
                return;

            // Positions below are already screen coordinates from WorldToScreen.
            rsm.Begin(ObjectSpace.SCREEN_SPACE);

            for (int i = 0; i < boxes.Length; ++i)
            {
                Vector2 a = aCamera.WorldToScreen(boxes[i].m_min);
                Vector2 b = aCamera.WorldToScreen(boxes[i].m_max);
                // The corners are reordered after projection so the size stays positive in
                // whatever direction the camera maps each axis. For example, screen points
                // (100,300) and (200,100) give top-left (100,100) and size (100,200).
                Vector2 topLeft = Vector2.Min(a, b);
                Vector2 size = Vector2.Max(a, b) - topLeft;
                rsm.Draw(white, topLeft, null, boxes[i].m_color, 0, Vector2.Zero, size);
            }

            for (int i = 0; i < lines.Length; ++i)
            {
                Vector2 a = aCamera.WorldToScreen(lines[i].m_from);
                Vector2 b = aCamera.WorldToScreen(lines[i].m_to);
                Vector2 d = b - a;
                // The strip is scaled to the segment's screen length along x and 1 across, then
                // rotated about the middle of its left edge. For example, (0,0) to (30,40) gives
                // length 50 and an angle of about 0.927 radians.
                float angle = (float)Math.Atan2(d.Y, d.X);
                rsm.Draw(white, a, null, lines[i].m_color, angle, new Vector2(0, 0.5f), new Vector2(d.Length(), 1));
            }

            for (int i = 0; i < texts.Length; ++i)
            {
                SpriteFont font = FontCache.Instance[texts[i].m_fontName];
                // Text is skipped when its font is not in FontCache or the string is null.
                if (font == null || texts[i].m_text == null)
                    continue;
                float scale = FontCache.Instance.GetScale(texts[i].m_fontName);
                rsm.DrawString(font, texts[i].m_text, aCamera.WorldToScreen(texts[i].m_pos), texts[i].m_color,
                    0, Vector2.Zero, scale, SpriteEffects.None, 0);
            }

            // Ends the screen-space batch so the overlay is on screen before anything drawn after
            // it.
            rsm.FlushState();
        }

        #endregion

        #region Immediate drawing

        /// <summary>
        /// Draws the texture stretched over the quad with the given world corners, tinted by
        /// color, now.
        /// </summary>
        public void DrawTexturedQuad(Camera aCamera, GraphicsDevice aDevice, Texture2D texture, Vector2 topLeft, Vector2 topRight, Vector2 bottomRight, Vector2 bottomLeft, Color color)
        {
            if (aCamera == null || aDevice == null || texture == null)
                return;

            // Two triangles share the diagonal from topLeft to bottomRight. The texture
            // coordinates pin each texture corner to the matching quad corner, so a quad that is
            // not a rectangle warps the texture.
            VertexPositionColorTexture[] verts = new VertexPositionColorTexture[6];
            verts[0] = new VertexPositionColorTexture(new Vector3(topLeft, 0), color, new Vector2(0, 0));
            verts[1] = new VertexPositionColorTexture(new Vector3(topRight, 0), color, new Vector2(1, 0));
            verts[2] = new VertexPositionColorTexture(new Vector3(bottomRight, 0), color, new Vector2(1, 1));
            verts[3] = verts[0];
            verts[4] = verts[2];
            verts[5] = new VertexPositionColorTexture(new Vector3(bottomLeft, 0), color, new Vector2(0, 1));

            BasicEffect effect = PrepareEffect(aCamera, aDevice);
            effect.TextureEnabled = true;
            effect.Texture = texture;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Two primitives from the six vertices, that is, two triangles.
                aDevice.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, 2);
            }
        }

        /// <summary>
        /// Draws the outline of an ellipse with the given radii, turned by rotation (radians),
        /// now.
        /// </summary>
        public void DrawEllipse(Camera aCamera, GraphicsDevice aDevice, Vector2 center, float radiusX, float radiusY, float rotation, Color color)
        {
            if (aCamera == null || aDevice == null)
                return;

            // Each point on the ellipse's axes is rotated about center by the standard 2D
            // rotation.
            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            // 25 vertices where the last repeats the first (angle 2*pi), so a 24-segment line
            // strip closes the outline.
            VertexPositionColor[] verts = new VertexPositionColor[CIRCLE_SEGMENTS + 1];
            for (int i = 0; i <= CIRCLE_SEGMENTS; ++i)
            {
                float angle = MathHelper.TwoPi * i / CIRCLE_SEGMENTS;
                float x = radiusX * (float)Math.Cos(angle);
                float y = radiusY * (float)Math.Sin(angle);
                Vector2 p = center + new Vector2(x * cos - y * sin, x * sin + y * cos);
                verts[i] = new VertexPositionColor(new Vector3(p, 0), color);
            }

            BasicEffect effect = PrepareEffect(aCamera, aDevice);
            // Only vertex colours show; the effect is shared with DrawTexturedQuad, so texturing
            // must be turned off here.
            effect.TextureEnabled = false;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                aDevice.DrawUserPrimitives(PrimitiveType.LineStrip, verts, 0, CIRCLE_SEGMENTS);
            }
        }

        /// <summary>
        /// Ends any open sprite batch (so what it holds is drawn first) and sets up the world
        /// space effect for the camera.
        /// </summary>
        private BasicEffect PrepareEffect(Camera aCamera, GraphicsDevice aDevice)
        {
            RenderStateManager rsm = World.Instance.RenderStateManager;
            if (rsm != null)
                rsm.FlushState();

            // An effect belongs to one device, so a new device needs a new effect.
            if (m_effect == null || m_effect.GraphicsDevice != aDevice)
            {
                m_effect = new BasicEffect(aDevice);
                m_effect.VertexColorEnabled = true;
            }
            m_effect.World = Matrix.Identity;
            m_effect.View = aCamera.View;
            m_effect.Projection = aCamera.Projection;

            // Alpha blending, no depth test, no culling (winding order does not matter) and linear
            // clamped sampling. These device states are left set after the call.
            aDevice.BlendState = BlendState.AlphaBlend;
            aDevice.DepthStencilState = DepthStencilState.None;
            aDevice.RasterizerState = RasterizerState.CullNone;
            aDevice.SamplerStates[0] = SamplerState.LinearClamp;
            return m_effect;
        }

        #endregion
    }
}
