/*
 * Loads, saves, caches and plays layered 2D sprites. A sprite is made of textured parts linked to
 * parents by index, plus named animations whose tracks hold curves for each part. GetCachedSprite
 * reads a template with Read, keeps it as the first entry of a per-file list in a static cache,
 * and hands out clones that either share or copy the template's animation data. The playback
 * methods choose an index into m_anims and pass that animation to m_curAnimInstance. AdvanceAnim
 * moves time forward and Render draws through the same instance. Render first loads a static
 * shader that every sprite shares. ReadCurve uses a static byte buffer that the constructor
 * allocates, so a Sprite must exist before any file is read.
 */
#region Using Statements
using System;
using System.ComponentModel;
using System.Security;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Common;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.Util;
#endregion

namespace AngelXNA.Actors
{
    /// <summary>
    /// An instance is either a cache template (the first entry of its cache list) or a clone of
    /// one. A clone made with bShareAnim holds the same SpriteAnimData objects as its template, so
    /// changing one clone's animation data affects all of them.
    /// </summary>
    public class Sprite
    {
#region MemberVariables
        /// <summary>
        /// Read rejects any file whose major version differs. Minor versions decide which fields
        /// Read expects, so a field added to Write needs a new minor value and a matching version
        /// check in Read.
        /// </summary>
        private static readonly int FILE_VERSION_MAJOR = 2;
        private static readonly int FILE_VERSION_MINOR = 14;

        /// <summary>
        /// Order matters. Write stores each parent as an index into this list and animation tracks
        /// refer to parts by index, so reordering parts changes what a saved file means.
        /// </summary>
        private List<SpritePart> m_parts = new List<SpritePart>();
        private List<SpriteAnimData> m_anims = new List<SpriteAnimData>();

        /// <summary>
        /// The player that holds the current pose. SetAnimInstance replaces it, and Clone gives
        /// each copy a fresh one.
        /// </summary>
        private SpriteAnim m_curAnimInstance;
        /// <summary>
        /// -1 means no animation is selected. Render, GetBB and DebugDisplay check for this before
        /// touching m_anims.
        /// </summary>
        private int m_curAnim = -1;
        private bool m_bPlaying;
        /// <summary>
        /// Accumulates unscaled dt, while AdvanceAnim passes dt times m_animTimeScale to the
        /// player. Example: dt 0.1 and scale 2 add 0.1 here but move the animation 0.2.
        /// </summary>
        private float m_playTime;
        private float m_animTimeScale = 1f;
        private SpriteCamera m_camera;

        private bool m_bBlendEnable = true;
        private bool m_bSpriteSheetEnable = true;
        /// <summary>
        /// Marks the sprite sheet as needing regeneration. The SpriteSheetDirty setter forces it to
        /// false while sheets are disabled.
        /// </summary>
        private bool m_bSpriteSheetDirty;
        /// <summary>
        /// Authored sheet size. Files from 2.14 on store it. SetPartRectangleForResolution compares
        /// it with the loaded texture size to rescale part rectangles; older files keep 1024.
        /// </summary>
        private int m_spriteSheetWidth = 1024;
        private int m_spriteSheetHeight = 1024;

        private Vector2 m_size = Vector2.One;
        /// <summary>
        /// Size as read from the file. Clone and cache reuse reset Size to it, so a previous user's
        /// resize does not carry over.
        /// </summary>
        private Vector2 m_origSize = Vector2.One;
        private Vector4 m_color = Vector4.One;

        /// <summary>
        /// Content slot used when textures are loaded. UnloadCachedSprites matches on it to drop a
        /// whole group of cached sprites.
        /// </summary>
        private int m_contentSlot;
        private float m_rot;
        internal Matrix m_renderXform = Matrix.Identity;
        private string m_fileName = "";

        /// <summary>
        /// Set from a 2.11 file or by the Collision setter. Read uses it to decide whether to move
        /// sprite-level collision onto the first animation.
        /// </summary>
        private bool m_hasCollision;
        private SpriteCollision m_collision = new SpriteCollision();

        /// <summary>
        /// AnimCurves and AnimObjects are single bits. All is int.MaxValue, which has every
        /// non-sign bit set.
        /// </summary>
        public enum DataSharing
        {
            None = 0,
            All = int.MaxValue,
            AnimCurves = (1 << 0),
            AnimObjects = (1 << 1),
            Collision = 3,
            Events = 4,
        }

        /// <summary>
        /// Stored as a byte so Write can save it in one byte and Read can cast that byte straight
        /// back.
        /// </summary>
        public enum ImageMipMapType : byte
        {
            Normal = 0,
            Gradient = 1,
            None = 2
        }
        /// <summary>
        /// Changing it through MipMapType marks the sheet dirty when sheets are enabled, since the
        /// sheet must be rebuilt with the new mip setting.
        /// </summary>
        private ImageMipMapType m_mipMapType = ImageMipMapType.Normal;

        //////////////////////////////////////////////////////////
        // Static members for rendering the object
        // Shader for rendering the parts
        public static Effect SpritePartPixelShader = null;
        /// <summary>
        /// Set by InitPixelShader, which looks these parameters up by name on the shared effect.
        /// They stay null until the first Render or an explicit InitPixelShader call.
        /// </summary>
        public static EffectParameter SpritePartClipAlpha = null;
        public static EffectParameter SpritePartShaderWorld = null;
        /// <summary>
        /// Render state that all sprites share, held in statics so it survives across separate
        /// Sprite instances.
        /// </summary>
        internal static Camera s_shaderParamsCamera = null;
        internal static DepthStencilState s_lastDepthStencilState = null;
        internal static Matrix s_lastXformMatrix = Matrix.Identity;

        internal static int s_SpriteEffectUploadCount = 0;

        /// <summary>
        /// Puts the two shared values back to their starting state: no camera and zero uploads.
        /// </summary>
        public static void DirtyShaderParams()
        {
            s_shaderParamsCamera = null;
            s_SpriteEffectUploadCount = 0;
        }


        //////////////////////////////////////////
        /// Sprite Library
        private static Dictionary<string, List<Sprite>> Cache = new Dictionary<string, List<Sprite>>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Uses content slot 0.
        /// </summary>
        public static Sprite GetCachedSprite(string fileName, bool bShareAnims)
        {
            return GetCachedSprite(fileName, bShareAnims, 0);
        }

        /// <summary>
        /// Removes only this instance from the list under its cached file name. If it was the
        /// template at index 0, the next entry becomes the template. Clones copy m_fileName, so
        /// they are found under the same key.
        /// </summary>
        public static void UnloadCachedSprite(Sprite s)
        {
            if (s == null)
                return;

            if (Cache.ContainsKey(s.m_fileName))
                Cache[s.m_fileName].Remove(s);
        }

        /// <summary>
        /// RemoveAt shifts later items down, so i-- makes the loop test the same index again.
        /// Example with slot 1 and list [A(1), B(1), C(0)]: A is removed and i goes back to 0, then
        /// B is removed, leaving [C]. Emptied lists stay under their keys; GetCachedSprite treats
        /// them as a miss and reuses them.
        /// </summary>
        public static void UnloadCachedSprites(int contentSlot)
        {
            foreach (KeyValuePair<string, List<Sprite>> kvp in Cache)
            {
                if (kvp.Value == null)
                    continue;

                for (int i = 0; i < kvp.Value.Count; ++i)
                {
                    if (kvp.Value[i] == null)
                        continue;

                    if (kvp.Value[i].m_contentSlot == contentSlot)
                    {
                        kvp.Value.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a sprite for the file, or null when reading it threw. The template at index 0 is
        /// never returned itself. The caller gets either a clone made now, or, when sharing
        /// animations, an earlier shared clone whose Actor is null.
        /// </summary>
        public static Sprite GetCachedSprite(string fileName, bool bShareAnims, int contentSlot)
        {
            List<Sprite> spriteList = null;
            Sprite cachedSprite = null;
            Sprite clonedSprite = null;
            // Unifying the separators means "a/b.spr" and "a\b.spr" map to one key. The dictionary
            // also ignores case.
            fileName = fileName.Replace('/', '\\');
            string cleanFileName = fileName;

            //CLean up the file name to the be the same as if the filename was already relative to the content path
            if (!fileName.Contains(Path.VolumeSeparatorChar.ToString()))//No drive specified
            {
                // A relative name keeps its relative form as the cache key, and the content
                // directory is added only to the path that gets read. Example: "Sprites/hero.spr"
                // has key "Sprites\hero.spr". An absolute path inside the content directory
                // instead has that directory and one separator removed to form its key.
                fileName = World.Instance.ContentDirectory + Path.DirectorySeparatorChar +
                    Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar + Path.GetFileName(fileName);
            }
            else if (fileName.StartsWith(World.Instance.ContentDirectory)) //This sprite is managed by the content pipeline and this is the relative path
                cleanFileName = fileName.Substring(World.Instance.ContentDirectory.Length + 1, fileName.Length - (World.Instance.ContentDirectory.Length + 1));

            // A key with a null or empty list counts as a miss, so the file is read again.
            bool cacheHit = Cache.ContainsKey(cleanFileName) && Cache[cleanFileName] != null && Cache[cleanFileName].Count > 0;
            if (cacheHit)
            {
                spriteList = Cache[cleanFileName];
            }
            else
            {
                //Create an empty sprite 
                //so that if the load fails, the sprite will still be in the cache and GetCachedSprite will not try to reload again
                Sprite emptyCacheSprite = null;
                // Read's boolean result is not checked. A file rejected for its major version
                // still adds an entry. A Read that throws adds nothing, is swallowed below, and
                // leads to a null return.
                try
                {
                    emptyCacheSprite = new Sprite();
                    emptyCacheSprite.Read(fileName, false, contentSlot);
                    // Read stored the full path. The cleaned key replaces it so that
                    // UnloadCachedSprite and clones look up the same cache entry.
                    emptyCacheSprite.m_fileName = cleanFileName;//For editor reloading

                    // The entry is checked again inside the lock. An existing list, possibly
                    // emptied by an unload, is reused instead of Add throwing on a duplicate key.
                    lock (Cache)
                    {
                        if (Cache.ContainsKey(cleanFileName) && Cache[cleanFileName] != null)//Sprite was not loaded but the dictionary entry exists
                            spriteList = Cache[cleanFileName];
                        else
                        {
                            spriteList = new List<Sprite>();
                            Cache.Add(cleanFileName, spriteList);
                        }

                        spriteList.Add(emptyCacheSprite);
                    }
                }
                catch (ThreadAbortException exTA)
                {
                    // Thread aborts are rethrown so the thread can still end. Every other failure
                    // is dropped here.
                    throw exTA;
                }
                catch
                {
                }
            }

            //Obtain a sprite from the cache
            if (spriteList != null && spriteList.Count > 0)
            {
                cachedSprite = spriteList[0];//First one is template
                if (bShareAnims)
                {
                    // Reuse happens only when animations are shared; non-sharing callers always
                    // get a new clone. An entry counts as free when its Actor is null, and its
                    // size is reset because the previous holder may have changed it.
                    for (int i = 1; i < spriteList.Count; ++i)
                    {
                        if (spriteList[i].Actor == null)//Use this one
                        {
                            clonedSprite = spriteList[i];
                            clonedSprite.Size = clonedSprite.m_origSize;
                            break;
                        }//Otherwise, clone the cached sprite below
                    }
                }
            }

            if (clonedSprite != null)
                return clonedSprite;

            //Clone a new one for this reference
            if (cachedSprite != null)
            {
                // The clone joins the list so it can be found later as a free shared entry or
                // removed by the unload methods.
                Sprite newSprite = cachedSprite.Clone(bShareAnims);
                lock (Cache)
                {
                    spriteList.Add(newSprite);
                }
                return newSprite;
            }
            return null;
        }
#endregion

#region Properties
        [Browsable(false)]
        public Actor Actor { get; set; }
        [Browsable(false)]
        public List<SpritePart> Parts { get { return m_parts; } }
        public List<SpriteAnimData> Anims { get { return m_anims; } }
        [Browsable(false)]
        public bool IsPlaying { get { return m_bPlaying; } }
        [Browsable(false)]
        public float PlayTime { get { return m_playTime; } }
        [Browsable(false)]
        public float AnimTimeScale { get { return m_animTimeScale; } set { m_animTimeScale = value; } }
        /// <summary>
        /// Changing rotation or size marks every part's transform dirty so it is rebuilt with the
        /// new values.
        /// </summary>
        public float Rotation { get { return m_rot; } set { m_rot = value; DirtyTransforms(); } }
        public Vector2 Size { get { return m_size; } set { m_size = value; DirtyTransforms(); } }
        public Vector2 OriginalSize { get { return m_origSize; } }
        /// <summary>
        /// Converts between Color and the stored Vector4. ColorVec reads and writes the raw vector.
        /// </summary>
        public Color Color { get { return new Color(m_color); } set { m_color = value.ToVector4(); } }
        public Vector4 ColorVec { get { return m_color; } set { m_color = value; } }
        [Browsable(false)]
        public bool BlendEnable { get { return m_bBlendEnable; } set { m_bBlendEnable = value; } }
        [Browsable(false)]
        public string FileName { get { return m_fileName; } }
        [Browsable(false)]
        public SpriteCollision Collision { get { return m_collision; } set { m_collision = value; m_hasCollision = (m_collision != null); } }
        [Browsable(false)]
        public SpriteCamera Camera
        {
            get { return m_camera; }
            set
            {
                // Links the camera back to this sprite. GetPartIndex reports the camera as -2, the
                // index that camera tracks use in files.
                m_camera = value;
                m_camera.Sprite = this;
                m_hasCollision = (m_camera != null);
            }
        }
        [Browsable(false)]
        public int CurrentAnimIndex { get { return m_curAnim; } }


        // Sprite Sheet Texture
        [Browsable(false)]
        public Texture2D SpriteSheetTexture { get; set; }
        /// <summary>
        /// Only a change from false to true marks the sheet dirty, and it writes the field directly
        /// rather than going through SpriteSheetDirty. Disabling also sets SpriteSheetFile to "",
        /// so Write then stores an empty sheet name.
        /// </summary>
        public bool SpriteSheetEnable 
        { 
            get { return m_bSpriteSheetEnable; } 
            set 
            {
                if (m_bSpriteSheetEnable != value)
                {
                    if (value == true)//Enabling, load the sprite sheet
                        m_bSpriteSheetDirty = true;
                }

                m_bSpriteSheetEnable = value;
                if (!m_bSpriteSheetEnable)
                    SpriteSheetFile = "";
            } 
        }
        /// <summary>
        /// A request for true is ignored while sheets are disabled, so the flag can never be set on
        /// a sprite without a sheet.
        /// </summary>
        public bool SpriteSheetDirty 
        {
            get { return m_bSpriteSheetDirty; }

            set 
            {
                if (m_bSpriteSheetEnable)
                    m_bSpriteSheetDirty = value;
                else
                    m_bSpriteSheetDirty = false;
            }
        }
        public string SpriteSheetFile { get; set; }
        [Browsable(false)]
        public int SpriteSheetWidth { get { return m_spriteSheetWidth; } set { m_spriteSheetWidth = value; } }
        [Browsable(false)]
        public int SpriteSheetHeight { get { return m_spriteSheetHeight; } set { m_spriteSheetHeight = value; } }

        /// <summary>
        /// A changed value marks the sheet for regeneration only if sheets are enabled. Setting the
        /// same value does nothing.
        /// </summary>
        public ImageMipMapType MipMapType 
        { 
            get 
            { 
                return m_mipMapType; 
            } 
            set 
            {
                if (m_mipMapType != value)
                {
                    m_mipMapType = value;
                    if(m_bSpriteSheetEnable)
                        m_bSpriteSheetDirty = true;
                }
            } 
        }
#endregion

#region Methods
        // Constructor
        public Sprite()
        {
            // Each sprite gets its own player. The static curve buffer is allocated once, on the
            // first construction, and ReadCurve depends on it being there.
            m_curAnimInstance = new SpriteAnim(this);
            if (s_curveBuffer == null)//Reading is not thread safe
                s_curveBuffer = new byte[2048];
        }

        public SpriteAnim GetCurrentAnim()
        {
            return m_curAnimInstance;
        }

        /// <summary>
        /// Replaces the player and initialises the new one at once. m_curAnim and the playing flag
        /// keep their values.
        /// </summary>
        public void SetAnimInstance(SpriteAnim animInstance)
        {
            m_curAnimInstance = animInstance;
            m_curAnimInstance.Init();
        }

        /// <summary>
        /// Case-insensitive match on each part's texture file name. The first match wins and null
        /// means none.
        /// </summary>
        public SpritePart FindPart(string fileName)
        {
            for (int i = 0; i < m_parts.Count; ++i)
            {
                if (string.Compare(m_parts[i].Data.FileName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    return m_parts[i];
            }
            return null;
        }

        /// <summary>
        /// Child parts of the removed part lose their parent. Its old index is recorded before
        /// removal so RemovePartAnimations can adjust tracks that referred to it. The player gets
        /// -1, and the sheet is marked dirty, which is ignored when sheets are off.
        /// </summary>
        public void RemovePart(SpritePart p, bool bRemoveFromAnim)
        {
            int oldIndex = -1;
            for (int singleIndexParent = 0; singleIndexParent < m_parts.Count; ++singleIndexParent)
            {
                if (m_parts[singleIndexParent].Parent == p)//A child part of the removed part being removed
                    m_parts[singleIndexParent].Parent = null;//Orphan the part
                else if (m_parts[singleIndexParent] == p)//Keep record of its index
                    oldIndex = singleIndexParent;
            }

            m_parts.Remove(p);
            RemovePartAnimations(p, bRemoveFromAnim, oldIndex);

            m_curAnimInstance.RemovePart(p, -1);//Just decrement the track indices
            this.SpriteSheetDirty = true;
        }

        /// <summary>
        /// Does nothing unless bRemoveFromAnim is set. Otherwise every animation drops the part's
        /// tracks, and the part's current track index is reset to -1.
        /// </summary>
        public void RemovePartAnimations(SpritePart p, bool bRemoveFromAnim, int oldPartIndex)
        {
            if (bRemoveFromAnim)
            {
                for (int i = 0; i < m_anims.Count; ++i)
                {
                    m_anims[i].RemovePart(p, oldPartIndex);
                }
                p.m_curAnimTrackIndex = -1;
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match, unlike HasAnim, GetAnimIndex, SetAnim and PlayAnim,
        /// which ignore case.
        /// </summary>
        public SpriteAnimData FindAnim(string animName)
        {
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (m_anims[i].Name == animName)
                    return m_anims[i];
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when no animation of that name exists (compared with case), so callers cannot
        /// tell a missing animation from an empty one.
        /// </summary>
        public float GetAnimDuration(string animName)
        {
            SpriteAnimData anim = FindAnim(animName);
            if (anim != null)
                return anim.GetDuration();
            else
                return 0;
        }

        /// <summary>
        /// Deselects the animation and stops playback, but leaves m_playTime and the player's state
        /// as they are. Render then draws nothing.
        /// </summary>
        public void ClearAnim()
        {
            m_curAnim = -1;
            m_bPlaying = false;
        }

        public bool HasAnim(string animName)
        {
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (string.Compare(m_anims[i].Name, animName, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        public int GetAnimIndex(string animName)
        {
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (string.Compare(m_anims[i].Name, animName, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Selects and poses an animation without playing it. m_bPlaying is untouched, with no
        /// blending and no looping. If no name matches, m_curAnim stays -1 and false is returned.
        /// </summary>
        public bool SetAnim(string animName)
        {
            m_curAnim = -1;
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (string.Compare(m_anims[i].Name, animName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    m_curAnim = i;
                    m_curAnimInstance.SetAnim(m_anims[m_curAnim], false, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An out-of-range index leaves no animation selected, so Render draws nothing.
        /// </summary>
        public void SetAnim(int index)
        {
            m_curAnim = -1;
            if (index >= 0 && index < m_anims.Count)
            {
                m_curAnim = index;
                m_curAnimInstance.SetAnim(m_anims[m_curAnim], false, false);
            }
        }

        /// <summary>
        /// The first animation whose name matches, ignoring case, is played through PlayAnim(int,
        /// bool).
        /// </summary>
        public bool PlayAnim(string animName, bool bLoop)
        {
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (string.Compare(m_anims[i].Name, animName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    PlayAnim(i, bLoop);
                    return true;
                }
            }
            return false;
        }

        public bool PlayAnimNoBlend(string animName, bool bLoop)
        {
            for (int i = 0; i < m_anims.Count; ++i)
            {
                if (string.Compare(m_anims[i].Name, animName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    PlayAnimNoBlend(i, bLoop);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blends only when some animation was already selected. Example: right after ClearAnim
        /// m_curAnim is -1, so the new animation starts unblended. PlayTime restarts at 0.
        /// </summary>
        public void PlayAnim(int index, bool bLoop)
        {
            if (index >= 0 && index < m_anims.Count)
            {
                bool useBlending = (m_curAnim != -1);
                m_bPlaying = true;
                m_playTime = 0;
                m_curAnim = index;
                m_curAnimInstance.SetAnim(m_anims[m_curAnim], useBlending, bLoop);
            }
            else
                m_curAnim = -1;
        }

        /// <summary>
        /// Same as PlayAnim but never blends, and it reports whether the index was valid.
        /// </summary>
        public bool PlayAnimNoBlend(int index, bool bLoop)
        {
            if (index >= 0 && index < m_anims.Count)
            {
                m_bPlaying = true;
                m_playTime = 0;
                m_curAnim = index;
                m_curAnimInstance.SetAnim(m_anims[m_curAnim], false, bLoop);
                return true;
            }
            else
            {
                m_curAnim = -1;
                return false;
            }
        }

        /// <summary>
        /// Advances only while playing a valid animation. Playback stops when the player's
        /// AdvanceTime returns false. PlayTime still gains the unscaled dt of that last step.
        /// </summary>
        public void AdvanceAnim(float dt)
        {
            if (m_bPlaying && m_curAnim >= 0 && m_curAnim < m_anims.Count)
            {
                m_playTime += dt;
                if (!m_curAnimInstance.AdvanceTime(dt * m_animTimeScale))
                    m_bPlaying = false;
            }
        }

        /// <summary>
        /// Keeps the selected animation, so Render still draws its current pose.
        /// </summary>
        public void Stop()
        {
            m_bPlaying = false;
            m_playTime = 0;
        }

        /// <summary>
        /// The field order must match Read exactly. The header holds version, size, the sheet flag
        /// and name, the mip byte, and the sheet size (only when enabled). Parts follow, then
        /// animations with events, tracks and collision. Sprite-level collision is not written;
        /// collision is saved per animation.
        /// </summary>
        [SecuritySafeCritical]
        public void Write(string writePath)
        {
            // FileMode.Create replaces any existing file at writePath.
            BinaryWriter b = new BinaryWriter(File.Open(writePath, FileMode.Create));

            // File version
            b.Write(FILE_VERSION_MAJOR);
            b.Write(FILE_VERSION_MINOR);
            b.Write(m_size.X);
            b.Write(m_size.Y);
            b.Write(SpriteSheetEnable);
            if (SpriteSheetFile == null)
                b.Write("");
            else
                b.Write(this.SpriteSheetFile);
            b.Write((byte)this.MipMapType);
            if (SpriteSheetEnable)
            {
                b.Write(this.m_spriteSheetWidth);
                b.Write(this.m_spriteSheetHeight);
            }

            // Sprite Parts
            b.Write(m_parts.Count);
            for (int i = 0; i < m_parts.Count; ++i)
            {
                b.Write(m_parts[i].Data.FileName);
                // Parents are saved by index. A part with no parent gets -1, or -2 when no camera
                // is set, as GetPartIndex explains; Read treats any negative value as no parent.
                b.Write(GetPartIndex(m_parts[i].Parent));
                b.Write(m_parts[i].Data.ParentBaseScale.X);
                b.Write(m_parts[i].Data.ParentBaseScale.Y);
                b.Write(m_parts[i].Data.PivotOffset.X);
                b.Write(m_parts[i].Data.PivotOffset.Y);
                b.Write((byte)m_parts[i].Data.PivotSpace);
                b.Write(m_parts[i].Data.ToolLocked);
                b.Write(m_parts[i].Visible);
                b.Write(m_parts[i].Data.ToolGroupColor.R);
                b.Write(m_parts[i].Data.ToolGroupColor.G);
                b.Write(m_parts[i].Data.ToolGroupColor.B);
                b.Write((byte)m_parts[i].Data.ColorBlend);
                // The sheet rectangle follows only when the flag is true, and Read applies the
                // same condition.
                b.Write(m_parts[i].Data.SpriteSheetInclude);
                if (m_parts[i].Data.SpriteSheetInclude)
                {
                    b.Write(m_parts[i].Data.SpriteSheetRectangle.X);
                    b.Write(m_parts[i].Data.SpriteSheetRectangle.Y);
                    b.Write(m_parts[i].Data.SpriteSheetRectangle.Width);
                    b.Write(m_parts[i].Data.SpriteSheetRectangle.Height);
                }
            }

            // Sprite Anims
            b.Write(m_anims.Count);
            for (int a = 0; a < m_anims.Count; ++a)
            {
                SpriteAnimData anim = m_anims[a];
                // A null name is saved as "" because BinaryWriter cannot write a null string.
                b.Write(anim.Name != null ? anim.Name : "");
                b.Write(anim.NumFrames);
                b.Write(anim.FPS);
                b.Write(anim.Events.Count);
                foreach (SpriteEvent s in anim.Events)
                    s.Write(b);

                // The count includes camera tracks, whose part index is -2. The ten curves follow
                // in a fixed order that Read expects.
                b.Write(anim.Tracks.Length);
                foreach (SpriteAnimData.TrackData td in anim.Tracks)
		        {
			        b.Write(td.m_partIndex);
                    WriteCurve(b, td.m_posXCurve);
                    WriteCurve(b, td.m_posYCurve);
                    WriteCurve(b, td.m_rotCurve);
                    WriteCurve(b, td.m_scaleXCurve);
                    WriteCurve(b, td.m_scaleYCurve);
                    WriteCurve(b, td.m_colorRCurve);
                    WriteCurve(b, td.m_colorGCurve);
                    WriteCurve(b, td.m_colorBCurve);
                    WriteCurve(b, td.m_colorACurve);
                    WriteCurve(b, td.m_drawDepthCurve);
		        }

                //Per animation collisions
                bool hasCollision = anim.Collision != null ? anim.Collision.Shapes.Count > 0 : false;
                b.Write(hasCollision);
                if (hasCollision)
                    anim.Collision.Write(b);
            }

            b.Close();
            b.Dispose();
        }

        /// <summary>
        /// With bAdd set, the file's parts and animations are appended to this sprite and its
        /// header values are skipped. Otherwise the sprite is replaced by the file. Returns false
        /// only on a major-version mismatch. Every other failure is logged, the reader is closed,
        /// and the exception is thrown again.
        /// </summary>
        public bool Read(string readPath, bool bAdd, int contentSlot)
        {
            // Stores the path as given. GetCachedSprite afterwards replaces it with the cleaned
            // cache key.
            m_fileName = readPath;
            BinaryReader b = null;
            try
            {
                Stream stream = FileUtil.OpenStream(readPath);
                b = new BinaryReader(stream);

                m_contentSlot = contentSlot;
                int versionMajor = b.ReadInt32();
                int versionMinor = b.ReadInt32();
                // The minor version is not compared with FILE_VERSION_MINOR. Every check below has
                // the form "major above 2, or major 2 with minor at least N", meaning the file is
                // version 2.N or later.
                if (versionMajor != FILE_VERSION_MAJOR) //Invalid File
                    return false;

                // The header still has to be consumed field by field, in the order Write used, so
                // that the part data lines up.
                if (bAdd)
                {
                    //Changes to the spritesheet will require regeneration
                    if (SpriteSheetEnable)
                        SpriteSheetDirty = true;

                    b.ReadSingle(); //discard
                    b.ReadSingle();

                    bool loadSpriteSheet = false;
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 8))
                    {
                        loadSpriteSheet = b.ReadBoolean();
                        b.ReadString();
                    }
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 10))
                    {
                        b.ReadByte();
                    }
                    // Only files of exactly version 2.11 carry this sprite-level collision flag.
                    // It is read and dropped here without reading any shape data after it.
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor == 11))
                    {
                        b.ReadBoolean();
                    }

                    if (loadSpriteSheet && (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 14)))
                    {
                        //Needed for proper sprite sheet coordinates
                        b.ReadInt32();
                        b.ReadInt32();
                    }
                }
                else
                {
                    // Replace mode starts from empty lists so parts and animations from an earlier
                    // read do not remain.
                    m_parts.Clear();
                    m_anims.Clear();

                    // Both the current and the original size take the file's value, so later
                    // resets go back to it.
                    m_origSize = m_size = new Vector2(b.ReadSingle(), b.ReadSingle());
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 8))
                    {
                        this.SpriteSheetEnable = b.ReadBoolean();
                        this.SpriteSheetFile = b.ReadString();
                        if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 10))
                        {
                            // The MipMapType setter would mark the sheet dirty. Saving and
                            // restoring the flag keeps loading from counting as a change.
                            bool isDirty = SpriteSheetDirty;
                            this.MipMapType = (ImageMipMapType)b.ReadByte();
                            SpriteSheetDirty = isDirty;
                        }
                        if (versionMajor > 2 || (versionMajor == 2 && versionMinor == 11))
                        {
                            // Exact 2.11 files store collision at sprite level. The shapes are
                            // cleaned here and may be moved to the first animation near the end of
                            // Read.
                            m_hasCollision = b.ReadBoolean();
                            if (m_hasCollision)
                            {
                                this.Collision.Read(b);
                                List<Vertices> cleanedShapes = this.Collision.Shapes;
                                PhysicsUtil.CleanupShapes(ref cleanedShapes);
                            }
                        }

                        if (this.SpriteSheetEnable)
                        {
                            //Needed for proper sprite sheet coordinates
                            if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 14))
                            {
                                // The sheet size must be known before parts are read, because
                                // SetPartRectangleForResolution compares it with the loaded
                                // texture.
                                m_spriteSheetWidth = b.ReadInt32();
                                m_spriteSheetHeight = b.ReadInt32();
                            }

                            // Gives the editor a chance to prepare the sheet texture. The path it
                            // returns is not used here.
                            if (World.Instance.IsEditor)
                            {
                                string testLoadFilePath = "";
                                World.Instance.EditorPreLoadContent(this, this.SpriteSheetFile, EditorContentType.Texture, out testLoadFilePath);
                            }
                            // The sheet is loaded before any part so that part rectangles can be
                            // rescaled against its real size.
                            this.SpriteSheetTexture = World.Instance.LoadContent<Texture2D>(this.SpriteSheetFile, contentSlot, true);
                        }
                    }
                    else
                        this.SpriteSheetEnable = false;
                }


                // Parent and track indices in an added file count from zero, so they are shifted
                // by the number of parts already present. Example: with 3 existing parts, an added
                // part whose ParentIndex is 1 becomes 4.
                int addOffsetIndex = m_parts.Count;
                int numParts = b.ReadInt32();
                // Capacity only grows here, which avoids repeated resizing while parts are added.
                if (numParts > m_parts.Capacity)
                    m_parts.Capacity = numParts;

                for (int i = 0; i < numParts; ++i)
                {
                    SpritePart p = new SpritePart();
                    p.Sprite = this;
                    p.Data.FileName = b.ReadString();
                    //Remove the project name from the name if it is an absolute path
                    if (p.Data.FileName.Length > 1 && p.Data.FileName[1] == Path.VolumeSeparatorChar)
                    {
                        // For an absolute name such as "C:\Proj\Content\Parts\arm.png", everything
                        // up to and including "Content" and the character after it (7 + 1 = 8) is
                        // cut, leaving "Parts\arm.png". IndexOf matches case and finds the first
                        // occurrence.
                        int contentDirIndex = p.Data.FileName.IndexOf("Content");
                        if (contentDirIndex >= 0)
                            p.Data.FileName = p.Data.FileName.Substring(contentDirIndex + 8);
                    }
                    // -1 means no parent, so only non-negative indices are shifted in add mode.
                    p.Data.ParentIndex = b.ReadInt32();
                    if (bAdd && p.Data.ParentIndex >= 0)
                        p.Data.ParentIndex += addOffsetIndex;

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 5)) //Version 2.5 added parent scale 
                    {
                        p.Data.ParentBaseScale = new Vector2(b.ReadSingle(), b.ReadSingle());
                    }
                    p.Data.PivotOffset = new Vector2(b.ReadSingle(), b.ReadSingle());
                    p.Data.PivotSpace = (SpritePart.PivotSpaceType)b.ReadByte();
                    // Files before 2.7 have one more byte at this point, which is skipped.
                    if (versionMajor < 2 || (versionMajor == 2 && versionMinor < 7))
                        b.ReadByte(); 
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor > 0))
                    {
                        p.Data.ToolLocked = b.ReadBoolean();
                    }

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 4))
                    {
                        p.Visible = b.ReadBoolean();
                    }

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 13))
                    {
                        p.Data.ToolGroupColor = new Color(b.ReadByte(), b.ReadByte(), b.ReadByte());
                    }

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 3)) //Version 2.3 added color blend
                    {
                        p.Data.ColorBlend = (SpritePart.ColorBlendMode)b.ReadByte();
                    }

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 8)) //Version 2.8 added sprite sheet part coordinates
                    {
                        p.Data.SpriteSheetInclude = b.ReadBoolean();
                        if (p.Data.SpriteSheetInclude)
                        {
                            p.Data.SpriteSheetRectangle = new Rectangle(b.ReadInt32(), b.ReadInt32(), b.ReadInt32(), b.ReadInt32());
                            // Scales the stored rectangle when the sheet was loaded at a lower
                            // resolution than it was authored at.
                            SetPartRectangleForResolution(p);

                            // Parts brought in by an add-mode read keep their own texture instead
                            // of sampling this sprite's sheet.
                            if (bAdd)
                                p.Data.SpriteSheetEnable = false; //Disable this on request for editor since we are bringing over the part data to the spritesheet
                        }
                    }

                    // A part gets its own texture in the sprite editor, when sheets are off, or
                    // when it is not in the sheet. A load failure is logged and the part is kept
                    // with no texture.
                    if (World.Instance.IsSpriteEditor || !SpriteSheetEnable || !p.Data.SpriteSheetInclude)
                    {
                        try
                        {
                            string testLoadFilePath = "";
                            if (World.Instance.EditorPreLoadContent(this, p.Data.FileName, EditorContentType.Texture, out testLoadFilePath))
                            {
                                // The editor may redirect the texture to another path, which then
                                // becomes the part's file name.
                                p.Data.FileName = testLoadFilePath;
                            }
                            p.Data.Texture = World.Instance.LoadContent<Texture2D>(p.Data.FileName, contentSlot, true);
                        }
                        catch (ThreadAbortException exTA)
                        {
                            throw exTA;
                        }
                        catch (Exception e)
                        {
                            Log.Instance.Log("[Sprite} Exception loading file " + readPath + " part texture" + p.Data.FileName + ": " + e.Message);
                        }
                    }


                    // The index inside the file being read. In add mode it is not shifted the way
                    // ParentIndex is.
                    p.Data.SpriteIndex = i;
                    m_parts.Add(p);
                }


                // Parents are linked only after all parts exist, because a parent can come later
                // in the file. The loop covers every part, including parts present before an
                // add-mode read.
                foreach (SpritePart p in m_parts)
                {
                    if (p.Data.ParentIndex >= 0 && p.Data.ParentIndex < m_parts.Count)
                    {
                        p.InitParent(m_parts[p.Data.ParentIndex]);
                    }
                }

                int numAnims = b.ReadInt32();
                if (numAnims > m_anims.Capacity)
                    m_anims.Capacity = numAnims;
                for (int a = 0; a < numAnims; ++a)
                {
                    SpriteAnimData anim = new SpriteAnimData();
                    anim.Name = b.ReadString();
                    // Files before 2.7 stored a looping flag per animation. It is dropped, since
                    // looping is now chosen in PlayAnim.
                    if (versionMajor < 2 || (versionMajor == 2 && versionMinor < 7))
                        b.ReadBoolean(); //Looping
                    anim.NumFrames = b.ReadInt32();
                    anim.FPS = b.ReadInt32();
                    m_anims.Add(anim);

                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 2))
                    {
                        int numEvents = b.ReadInt32();
                        for (int e = 0; e < numEvents; ++e)
                        {
                            // Events that ReadEvent returns as null are not added.
                            SpriteEvent reloadingEvent = SpriteEvent.ReadEvent(b, versionMajor, versionMinor);
                            if (reloadingEvent != null)
                                anim.Events.Add(reloadingEvent);
                        }
                    }

                    int numTracks = b.ReadInt32();
                    // The array is sized to the count in the file. A track that is skipped by the
                    // continue below leaves its slot null.
                    anim.InitTrackArray(numTracks);
                    for (int t = 0; t < numTracks; ++t)
                    {
                        int tracPartIndex = b.ReadInt32();
                        SpriteAnimData.TrackData trackData = null;
                        // The range check uses the part count after this read, which in add mode
                        // includes existing parts. The offset is applied only after the check
                        // passes.
                        if (tracPartIndex >= 0 && tracPartIndex < this.Parts.Count)
                        {
                            if (bAdd)
                                tracPartIndex += addOffsetIndex;
                            trackData = new SpriteAnimData.TrackData(true, false);
                            trackData.m_partIndex = tracPartIndex;
                        }
                        else if (tracPartIndex != -2)//Not a camera track
                            continue;
                        else
                        {
                            // Index -2 marks the camera track, which gets the camera track type
                            // instead of a part track.
                            trackData = new SpriteAnimData.CameraTrack(true, false);
                            trackData.m_partIndex = -2;
                        }

                        //Read in curve segments
                        try
                        {
                            // Curves are read in the order WriteCurve wrote them. A curve that
                            // turns out constant may fill only the matching constant field (see
                            // ReadCurve). An out-of-range error is logged and the track keeps
                            // whatever was read so far.
                            ReadCurve(b, ref trackData.m_posXCurve, ref trackData.m_posXConstant);
                            ReadCurve(b, ref trackData.m_posYCurve, ref trackData.m_posYConstant);
                            ReadCurve(b, ref trackData.m_rotCurve, ref trackData.m_rotConstant);
                            ReadCurve(b, ref trackData.m_scaleXCurve, ref trackData.m_scaleXConstant);
                            ReadCurve(b, ref trackData.m_scaleYCurve, ref trackData.m_scaleYConstant);
                            ReadCurve(b, ref trackData.m_colorRCurve, ref trackData.m_colorRConstant); //Color was changed to R G B A in 1.3
                            ReadCurve(b, ref trackData.m_colorGCurve, ref trackData.m_colorGConstant);
                            ReadCurve(b, ref trackData.m_colorBCurve, ref trackData.m_colorBConstant);
                            ReadCurve(b, ref trackData.m_colorACurve, ref trackData.m_colorAConstant);
                            // Files before 2.6 have no depth curve, so depth defaults to the part
                            // index. Example: the track for part 2 draws at depth 2.0. In add mode
                            // the shifted index is used.
                            if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 6))
                            {
                                ReadCurve(b, ref trackData.m_drawDepthCurve, ref trackData.m_drawDepthConstant);
                            }
                            else
                            {
                                //For backwards compatability, add a constant depth curve using the part index
                                trackData.m_drawDepthCurve.Keys.Add(new CurveKey(0, (float)tracPartIndex));
                            }
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            Log.Instance.Log("[Sprite} Exception loading " + readPath + ": " + e.Message);
                        }

			            // The tracks are sorted with SpriteAnim.CompareTrack once every slot of
			            // this animation is filled.
			            anim.Tracks[t] = trackData;
		            }

                    //Sort the tracks
                    SortUtil.InsertionSort<SpriteAnimData.TrackData>(anim.Tracks, new Comparison<SpriteAnimData.TrackData>(SpriteAnim.CompareTrack));

                    //Per animation collisions
                    if (versionMajor > 2 || (versionMajor == 2 && versionMinor >= 12))
                    {
                        // From 2.12 on, each animation stores a flag and then, only when true, its
                        // collision data.
                        bool hasCollision = b.ReadBoolean();
                        if (hasCollision)
                            Anims[a].ReadCollision(b);
                    }
                }

                // Initialised only after all parts and animations exist, so the player sees the
                // complete data.
                m_curAnimInstance.Init();
                // Files before 2.4 had no stored parent scale. Each part takes its parent's scale
                // from the first animation's opening pose instead.
                if (versionMajor < 2 || (versionMajor == 2 && versionMinor < 4))
                {
                    if (Anims.Count > 0)//Scale by parents following the old method
                    {
                        m_curAnimInstance.SetAnim(Anims[0], false, false);

                        foreach (SpritePart p in m_parts)
                        {
                            if (p.Parent != null)
                                p.Data.ParentBaseScale = p.Parent.Scale;
                        }
                    }
                }

                // Applies only to exact 2.11 files, and only when the first animation has no
                // shapes of its own, so collision authored per animation is never overwritten.
                if (versionMajor > 2 || (versionMajor == 2 && versionMinor == 11))
                {
                    //Move non annimated collision to the base animation
                    if (m_hasCollision && Anims.Count > 0)
                    {
                        if (Anims[0].Collision == null || Anims[0].Collision.Shapes.Count == 0)
                        {
                            Anims[0].SetCollision(this.Collision);
                            this.Collision.Shapes.Clear();
                        }
                    }
                }


                // Closed here on success. The catch below closes it when an exception is thrown.
                b.Close();
                b.Dispose();

                return true;
            }
            catch (ThreadAbortException exTA)
            {
                throw exTA;
            }
            catch (Exception e)
            {
                Log.Instance.Log("[Sprite} Exception loading " + readPath + ": " + e.Message);
                if (b != null)
                {
                    b.Close();
                    b.Dispose();
                }
                // Thrown again after logging, which is how GetCachedSprite learns that the read
                // failed.
                throw e;
            }
        }

        /// <summary>
        /// Returns the key count when every key after the first has the first key's value (within
        /// 1e-6) and flat tangents in and out. Otherwise, or when there are no keys, it returns -1.
        /// The first key's tangents are not checked. Example: values 5, 5, 5 with zero tangents
        /// return 3; a single key returns 1.
        /// </summary>
        private int KeysRedundant(ref Curve c)
        {
            if (c.Keys.Count == 0)
                return -1;

            float origValue = c.Keys[0].Value;
            for (int i = 1; i < c.Keys.Count; ++i)
            {
                if (Math.Abs(origValue - c.Keys[i].Value) > 1e-06f || //Different Value
                    Math.Abs(c.Keys[i].TangentIn) > 1e-06f || //Not flat curve at this point in
                    Math.Abs(c.Keys[i].TangentOut) > 1e-06f)//Not flat curve at this point out
                    return -1;
            }

            return c.Keys.Count;
        }

        /// <summary>
        /// Collapses the curve to its first key only when more than one redundant key was found. A
        /// result of -1 or 1 leaves the curve unchanged.
        /// </summary>
        private void RemoveRedundantCurveKeys(int numKeys, ref Curve c)
        {
            if (numKeys > 1 && c.Keys.Count > 1)
            {
                CurveKey keepKey = c.Keys[0];
                c.Keys.Clear();
                c.Keys.Add(keepKey);
            }
        }

        /// <summary>
        /// Appends the key count followed by ", " when it is above 1, and "0, " otherwise, so -1
        /// and 1 both show as 0.
        /// </summary>
        private void AppendKeyInfo(int numKeys, ref StringBuilder sb)
        {
            if (numKeys > 1)
            {
                sb.Append(numKeys);
                sb.Append(", ");
            }
            else
                sb.Append("0, ");
        }

        /// <summary>
        /// Changes the curves in place. For clones that share animations, every sprite using that
        /// SpriteAnimData sees the shorter curves.
        /// </summary>
        public void RemoveRedundantKeys()
        {
            //Process all animation data looking for tracks that have redundant keys
            for (int animNum = 0; animNum < m_anims.Count; ++animNum)
            {
                SpriteAnimData anim = m_anims[animNum];
                for (int trackNum = 0; trackNum < anim.Tracks.Length; ++trackNum)
                {
                    SpriteAnimData.TrackData trackData = anim.Tracks[trackNum];
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_posXCurve), ref trackData.m_posXCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_posYCurve), ref trackData.m_posYCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_rotCurve), ref trackData.m_rotCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_scaleXCurve), ref trackData.m_scaleXCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_scaleYCurve), ref trackData.m_scaleYCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_colorACurve), ref trackData.m_colorACurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_colorRCurve), ref trackData.m_colorRCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_colorGCurve), ref trackData.m_colorGCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_colorBCurve), ref trackData.m_colorBCurve);
                    RemoveRedundantCurveKeys(KeysRedundant(ref trackData.m_drawDepthCurve), ref trackData.m_drawDepthCurve);
                }
            }
        }

        /// <summary>
        /// Writes a 6-byte header (two loop bytes and an Int32 count), then 17 bytes per key: four
        /// floats and a continuity byte. ReadCurve parses exactly this layout.
        /// </summary>
        private void WriteCurve(BinaryWriter b, Curve c)
        {
            b.Write((byte)c.PreLoop);
            b.Write((byte)c.PostLoop);
            b.Write(c.Keys.Count);
            foreach (CurveKey ck in c.Keys)
            {
                b.Write(ck.Position);
                b.Write(ck.Value);
                b.Write(ck.TangentIn);
                b.Write(ck.TangentOut);
                b.Write((byte)ck.Continuity);
            }
        }

        /// <summary>
        /// Copies four bytes into a shared scratch array before converting, so concurrent calls
        /// would overwrite each other's bytes.
        /// </summary>
        static byte[] s_readFloatBuf = new byte[sizeof(float)];
        private static float ConvertToFloat(byte[] buff, int bufIndex)
        {
            s_readFloatBuf[0] = buff[bufIndex];
            s_readFloatBuf[1] = buff[bufIndex + 1];
            s_readFloatBuf[2] = buff[bufIndex + 2];
            s_readFloatBuf[3] = buff[bufIndex + 3];
            return BitConverter.ToSingle(s_readFloatBuf, 0);
        }

        //Header format: [CurvePreLoop,CurvePostLoop,numKeys portable.Int32] (2+4)
        //Key format: [Pos,Value,TangentIn,TangentOut,Type enum] (float x 4, byte) (4*4+1) = (17)
        static byte[] s_curveBuffer;
        /// <summary>
        /// Two loop-type bytes plus a four-byte key count.
        /// </summary>
        private const int CURVE_HEADER_SIZE = 6;
        /// <summary>
        /// Reads a whole curve as raw bytes in two reads, without per-field reader calls. The count
        /// is built low byte first, matching BinaryWriter. Example: count bytes 3, 0, 0, 0 give 3
        /// keys, read as 51 bytes.
        /// </summary>
        private void ReadCurve(BinaryReader b, ref Curve resultCurve, ref float constVal)
        {
            //Read the curve header data first
            b.Read(s_curveBuffer, 0, CURVE_HEADER_SIZE);
            int numKeys = (int)s_curveBuffer[2] | ((int)s_curveBuffer[3] << 8) | ((int)s_curveBuffer[4] << 16) | ((int)s_curveBuffer[5] << 24);
            // The header has been consumed, but both outputs are left untouched, so the track
            // keeps its defaults.
            if (numKeys <= 0)
                return; //Curve didn't exist, keep default of Curve.Empty

            Curve c = new Curve();
            c.PreLoop = (CurveLoopType)s_curveBuffer[0];
            c.PostLoop = (CurveLoopType)s_curveBuffer[1];

            int keyFloatSizeBytes = sizeof(float);
            int keyBytes = (keyFloatSizeBytes * 4) + 1;
            // The shared buffer grows when a curve needs more than it holds and never shrinks.
            // Example: 200 keys need 3400 bytes, more than the first 2048.
            if (s_curveBuffer.Length < numKeys * keyBytes)
                s_curveBuffer = new byte[numKeys * keyBytes];
            b.Read(s_curveBuffer, 0, numKeys * keyBytes);
            int byteIndex = 0;
            for (int i = 0; i < numKeys; ++i)
            {
                float pos = BitConverter.ToSingle(s_curveBuffer, byteIndex);
                byteIndex += keyFloatSizeBytes;
                float value = BitConverter.ToSingle(s_curveBuffer, byteIndex);
                byteIndex += keyFloatSizeBytes;
                CurveKey key = new CurveKey(pos, value);
                key.TangentIn = BitConverter.ToSingle(s_curveBuffer, byteIndex);
                byteIndex += keyFloatSizeBytes;
                key.TangentOut = BitConverter.ToSingle(s_curveBuffer, byteIndex);
                byteIndex += keyFloatSizeBytes;
                key.Continuity = (CurveContinuity)s_curveBuffer[byteIndex];
                byteIndex += 1;
                c.Keys.Add(key);
            }

            // Outside the sprite editor, a constant curve is stored only as its value at time 0,
            // and resultCurve is not assigned. The editor keeps the full curve so it can be
            // edited.
            if (!c.IsConstant || World.Instance.IsSpriteEditor)
                resultCurve = c;
            else
                constVal = c.Evaluate(0);
        }

        // Render
        public void Render(Camera aCamera, GraphicsDevice aDevice, Vector2 loc)
        {
            Render(aCamera, aDevice, loc, Vector2.One);
        }

        /// <summary>
        /// Loads the shared shader on first use, then draws only when an animation is selected.
        /// customScale and loc are passed on to the player.
        /// </summary>
        public void Render(Camera aCamera, GraphicsDevice aDevice, Vector2 loc, Vector2 customScale)
        {
            if (SpritePartPixelShader == null)
                InitPixelShader();

            //Render the current anim
            if (m_curAnim >= 0 && m_anims[m_curAnim] != null)
            {
                m_curAnimInstance.Render(aCamera, aDevice, loc, customScale);
            }
        }

        /// <summary>
        /// Returns null for any index outside the list rather than throwing.
        /// </summary>
        public SpritePart GetPartByIndex(int index)
        {
            if (index >= 0 && index < m_parts.Count)
                return m_parts[index];
            else
                return null;
        }

        /// <summary>
        /// Compares by reference. Returns -2 for the camera and -1 for anything not found. A null
        /// argument returns -2 when no camera is set, since null equals the unset m_camera.
        /// </summary>
        public int GetPartIndex(SpritePart part)
        {
            for (int i = 0; i < m_parts.Count; ++i)
            {
                if (part == m_parts[i])
                    return i;
            }
            if (part == this.m_camera)
                return -2;
            else
                return -1;
        }

        /// <summary>
        /// Loads through the default content slot and takes the part out of sheet sampling. The
        /// part changes only when a texture is returned, and in the editor textureAsset may be
        /// replaced by the preload path.
        /// </summary>
        public void ReplacePartTexture(SpritePart oldPart, string textureAsset)
        {
            int index = GetPartIndex(oldPart);
            if (index >= 0 && index < m_parts.Count)
            {
                if (World.Instance.IsEditor)
                {
                    World.Instance.EditorPreLoadContent(this, textureAsset, EditorContentType.Texture, out textureAsset);
                }
                Texture2D newTexture = World.Instance.LoadContent<Texture2D>(textureAsset);
                if (newTexture != null)
                {
                    m_parts[index].Data.Texture = newTexture;
                    m_parts[index].Data.SpriteSheetEnable = false;
                    m_parts[index].Data.FileName = textureAsset;
                }
            }
        }

        /// <summary>
        /// Picks the shader according to whether the performance settings require a single shader,
        /// and sets SpriteAnim's overlay flag to match. It then caches the two named parameters and
        /// sets WVP to identity.
        /// </summary>
        public static void InitPixelShader()
        {
            if (PerformanceManager.Instance.Requires(RenderReqs.SINGLE_SHADER))
            {
                SpritePartPixelShader = World.Instance.LoadContent<Effect>("Shaders/SimpleSprite");
                SpriteAnim.s_bUseOverlayValue = false;
            }
            else
            {
                SpritePartPixelShader = World.Instance.LoadContent<Effect>("Shaders/SpritePartColorTint");
                SpriteAnim.s_bUseOverlayValue = true;
            }

            if (SpritePartPixelShader != null)
            {
                SpritePartClipAlpha = SpritePartPixelShader.Parameters["ClipAlpha"];
                SpritePartShaderWorld = SpritePartPixelShader.Parameters["WVP"];
                SpritePartShaderWorld.SetValue(Matrix.Identity);
            }
        }

        /// <summary>
        /// Set from outside to read pixels from textures that are not in Color format. When it is
        /// null, such textures are never hit by PickPartByPixel.
        /// </summary>
        public delegate Color GetPixelColor(int x, int y, Microsoft.Xna.Framework.Graphics.Texture2D texture);
        public static GetPixelColor GetCompressedPixelColor;
        public SpritePart PickPartByPixel(int x, int y)
        {
            return PickPartByPixel(x, y, Vector2.Zero);
        }
        
        /// <summary>
        /// Returns the part whose visible pixel lies under screen point (x, y). The test point is
        /// in world space relative to spriteLoc. Parts are checked from the end of PartCache
        /// backward, so the last match in the cache wins. In the editor, locked or hidden parts are
        /// skipped.
        /// </summary>
        public SpritePart PickPartByPixel(int x, int y, Vector2 spriteLoc)
        {
            Color[] pixelColors = new Color[1];
            Vector2 testPoint = World.Instance.Camera.ScreenToWorld(x, y) - spriteLoc;

            int numParts = m_curAnimInstance.PartCache.Count;
            for (int i = numParts - 1; i >= 0; --i)
            {
                SpritePart p = m_curAnimInstance.PartCache[i];
                if (p == null)
                    continue;

                if (World.Instance.IsEditor && (p.Data.ToolLocked || !p.Visible))
                    continue;
                OrientedBoundingBox2D partBox = p.GetCurrentOBB();

                if (!partBox.Contains(testPoint))
                    continue;

                //Point is within the oriented space of the part
                //Test the value of the texture at that pixel

                Vector2 corner3;
                Vector2 corner0;
                Vector2 corner1;
                // Chooses which box corners act as the origin (corner3) and as the width (corner0
                // to corner1) and height (corner0 to corner3) edges, according to the sign of each
                // scale axis.
                if (p.Scale.X >= 0 && p.Scale.Y >= 0)//1st quadrant, AKA no negative
                {
                    corner3 = partBox.Corner3;
                    corner0 = partBox.Corner0;
                    corner1 = partBox.Corner1;
                }
                else if (p.Scale.X < 0 && p.Scale.Y < 0)//3rd quadrant, AKA both signs neative
                {
                    corner3 = partBox.Corner1;
                    corner0 = partBox.Corner2;
                    corner1 = partBox.Corner3;
                }
                else if (p.Scale.X <= 0)
                {
                    corner3 = partBox.Corner2;
                    corner0 = partBox.Corner1;
                    corner1 = partBox.Corner0;
                }
                else
                {
                    corner3 = partBox.Corner0;
                    corner0 = partBox.Corner3;
                    corner1 = partBox.Corner2;
                }

                // The offset from corner3 is rotated back by the part's rotation, then divided by
                // the width and by minus the height to get texture-space coordinates. Example: an
                // unrotated part 10 wide and 20 tall, with offset (5, -10), gives (0.5, 0.5).
                Vector2 uv = testPoint - corner3;
                float dist = uv.Length();
                if (dist > 0)
                {
                    uv /= dist;
                    float angle = (float)Math.Atan2(uv.Y, uv.X) - MathHelper.ToRadians(p.Rotation);
                    uv = new Vector2(dist * (float)Math.Cos(angle), dist * (float)Math.Sin(angle));
                }
                uv.X = uv.X / (corner1 - corner0).Length();
                uv.Y = uv.Y / (-1 * (corner3 - corner0).Length());

                // A mirrored axis reverses texture space, so that coordinate is flipped.
                if (p.Scale.X <= 0)
                    uv.X = 1 - uv.X;
                if (p.Scale.Y <= 0)
                    uv.Y = 1 - uv.Y;

                //Clip if fully transparent

                pixelColors[0].A = (byte)0;

                // Alpha was set to 0 just before this block, so any failure here, whose exception
                // is swallowed, counts as a transparent pixel and the search moves on.
                try
                {
                    Texture2D texture = null;
                    Rectangle textureRect = Rectangle.Empty;
                    if (p.Data.Texture != null)
                    {
                        // The containment test runs on the normalised coordinates, before they are
                        // scaled to pixels.
                        if (p.Data.Texture.Bounds.Contains((int)uv.X, (int)uv.Y))
                        {
                            texture = p.Data.Texture;
                            uv.X = uv.X * p.Data.Texture.Width;
                            uv.Y = uv.Y * p.Data.Texture.Height;
                            textureRect = new Rectangle((int)uv.X, (int)uv.Y, 1, 1);
                        }
                    }
                    else if (SpriteSheetEnable && p.Data.SpriteSheetEnable && SpriteSheetTexture != null)
                    {
                        // Sheet parts sample inside their own rectangle, so the pixel position is
                        // offset by the rectangle's origin.
                        texture = SpriteSheetTexture;
                        uv.X = uv.X * p.Data.SpriteSheetRectangle.Width;
                        uv.Y = uv.Y * p.Data.SpriteSheetRectangle.Height;
                        textureRect = new Rectangle(p.Data.SpriteSheetRectangle.X + (int)uv.X, p.Data.SpriteSheetRectangle.Y + (int)uv.Y, 1, 1);
                        uv.X = uv.X + p.Data.SpriteSheetRectangle.X;
                        uv.Y = uv.Y + p.Data.SpriteSheetRectangle.Y;
                    }
                    if (texture != null)
                    {
                        // Color-format textures are read directly as one pixel. Other formats go
                        // through the delegate with absolute pixel coordinates.
                        if (texture.Format == SurfaceFormat.Color)
                        {
                            texture.GetData<Color>(0, textureRect, pixelColors, 0, 1);
                        }
                        else if (GetCompressedPixelColor != null)
                        {
                            pixelColors[0] = GetCompressedPixelColor((int)uv.X, (int)uv.Y, texture);
                        }
                    }
                }
                catch
                {
                }

                // Alpha 0 or 1 counts as transparent, so only pixels with alpha of 2 or more pick
                // the part.
                if (pixelColors[0].A > 1)
                    return p;
            }

            return null;
        }

        //Can only be called on a animation run
        public BoundingBox2D? GetBB()
        {
            // Returns null when no animation is selected or no part is cached. Otherwise it merges
            // the axis-aligned bounds of each part's oriented box, stopping at the first null
            // entry.
            BoundingBox2D? result = null;
            if (m_curAnim < 0)
                return result;

            int numParts = m_curAnimInstance.PartCache.Count;
            for (int i = 0; i < numParts; ++i)
            {
                SpritePart p = m_curAnimInstance.PartCache[i];
                if (p == null)//Remaining parts are null due to rendering optimization
                    break;

                BoundingBox2D partBox = BoundingBox2D.CreateFromOBB(p.GetCurrentOBB());
                if (!result.HasValue)
                    result = partBox;
                else
                    result = BoundingBox2D.CreateMerged(result.Value, partBox);
            }

            return result;
        }

        /// <summary>
        /// Scale is the loaded sheet's larger side divided by the larger authored side, using the
        /// height when the two are equal. Example: authored 1024x1024 and loaded 512x512 give 0.5,
        /// so (100, 40, 64, 32) becomes (50, 20, 32, 16).
        /// </summary>
        private void SetPartRectangleForResolution(SpritePart p)
        {
            if (World.Instance.TextureResolution == TextureResolution.High)//No need to change since we are not reading this texture in low resolution
                return;
            if (p == null || SpriteSheetTexture == null)
                return;

            float scale;
            float max = Math.Max(SpriteSheetTexture.Width, SpriteSheetTexture.Height);

            if (m_spriteSheetWidth > m_spriteSheetHeight)
                scale = max / (float)m_spriteSheetWidth;
            else
                scale = max / (float)m_spriteSheetHeight;

            p.Data.SpriteSheetRectangle = new Rectangle(
                MathUtil.Round((float)p.Data.SpriteSheetRectangle.X * scale),
                MathUtil.Round((float)p.Data.SpriteSheetRectangle.Y * scale),
                MathUtil.Round((float)p.Data.SpriteSheetRectangle.Width * scale),
                MathUtil.Round((float)p.Data.SpriteSheetRectangle.Height * scale));

        }

        /// <summary>
        /// Marks every part's transform dirty, then reads each part's position, rotation and scale.
        /// The values read are not kept here.
        /// </summary>
        public void UpdateTransforms()
        {
            DirtyTransforms();
            for (int i = 0; i < m_parts.Count; ++i)
            {
                Vector2 position = m_parts[i].Position;
                float rot = m_parts[i].Rotation;
                Vector2 scale = m_parts[i].Scale;
            }
        }

        /// <summary>
        /// Passed on to each part. Rotation and Size call this whenever they change.
        /// </summary>
        public void DirtyTransforms()
        {
            for (int i = 0; i < m_parts.Count; ++i)
            {
                m_parts[i].DirtyTransforms();
            }
        }

        /// <summary>
        /// Draws the animation name and, one unit lower, its time, or "null" when no animation is
        /// selected.
        /// </summary>
        public void DebugDisplay(Vector2 pos)
        {
            if (m_curAnim >= 0)
            {
                Overlay.Instance.DrawText2D(Overlay.Channel.ANIM, pos, m_curAnimInstance.Name, Color.White, "ConsoleSmall");
                pos.Y -= 1;
                Overlay.Instance.DrawText2D(Overlay.Channel.ANIM, pos, m_curAnimInstance.GetTime().ToString(), Color.White, "ConsoleSmall");
            }
            else
            {
                Overlay.Instance.DrawText2D(Overlay.Channel.ANIM, pos, "null", Color.White, "ConsoleSmall");
            }
        }


        /// <summary>
        /// The copy starts at the original size with no animation selected, so it draws nothing
        /// until one is chosen. Sheet dimensions, sprite-level collision and camera keep their
        /// defaults.
        /// </summary>
        public Sprite Clone(bool bShareAnim)
        {
            Sprite sprite = new Sprite();
            sprite.m_contentSlot = m_contentSlot;
            sprite.Size = m_origSize;
            sprite.m_origSize = m_origSize;
            sprite.BlendEnable = BlendEnable;
            sprite.m_fileName = m_fileName;
            sprite.SpriteSheetTexture = SpriteSheetTexture;
            sprite.SpriteSheetEnable = SpriteSheetEnable;
            // Set after SpriteSheetEnable, so turning sheets off, which empties the file name,
            // cannot wipe the copied name.
            sprite.SpriteSheetFile = SpriteSheetFile;
            sprite.m_mipMapType = m_mipMapType;
            for (int i = 0; i < m_parts.Count; ++i)
                sprite.m_parts.Add(Parts[i].Clone(sprite));

            // Parents are linked only after every part has been cloned, using the stored indices
            // to point at the clone's own parts rather than the template's.
            for (int i = 0; i < m_parts.Count; ++i)
            {
                if (sprite.m_parts[i].Data.ParentIndex >= 0 && sprite.m_parts[i].Data.ParentIndex < sprite.m_parts.Count)
                {
                    SpritePart parent = sprite.m_parts[sprite.m_parts[i].Data.ParentIndex];
                    sprite.m_parts[i].InitParent(parent);
                }
            }

            for (int i = 0; i < Anims.Count; ++i)
            {
                SpriteAnimData animData = null;
                // Sharing reuses the template's animation objects; otherwise each animation is
                // deep copied with Clone(0).
                if (bShareAnim)
                    animData = Anims[i];
                else
                    animData = Anims[i].Clone(0);
                sprite.Anims.Add(animData);
            }

            sprite.GetCurrentAnim().Init();

            return sprite;
        }

        /// <summary>
        /// Reloads the sheet and part textures into the given slot. Unlike Read, which tests the
        /// sprite editor, this loads a part's own texture in any editor, even when the part is in
        /// the sheet.
        /// </summary>
        public void ReloadContent(int contentSlot)
        {
            if (m_bSpriteSheetEnable)
            {
                if (World.Instance.IsEditor)
                {
                    string testLoadFilePath = "";
                    World.Instance.EditorPreLoadContent(this, this.SpriteSheetFile, EditorContentType.Texture, out testLoadFilePath);
                }
                this.SpriteSheetTexture = World.Instance.LoadContent<Texture2D>(this.SpriteSheetFile, contentSlot, true);
            }

            for (int i = 0; i < this.m_parts.Count; ++i)
            {
                SpritePart p = this.m_parts[i];
                if (p != null)
                {
                    if (World.Instance.IsEditor)
                    {
                        string testLoadFilePath = "";
                        World.Instance.EditorPreLoadContent(this, p.Data.FileName, EditorContentType.Texture, out testLoadFilePath);
                    }
                    if (World.Instance.IsEditor || !m_bSpriteSheetEnable || !p.Data.SpriteSheetInclude)
                        p.Data.Texture = World.Instance.LoadContent<Texture2D>(p.Data.FileName, contentSlot, true);
                }
            }
        }

        //Copies the anim data transforms of the given sprite to this one
        //Part counts must match, pose type can be any kind but all parts to be transfered must be visible in this sprite
        public void TransferAnimPose(Sprite s)
        {
            // Copies pose offsets, colour and depth part by part, pairing parts by index up to the
            // smaller count. Target parts that are not visible keep their current pose.
            for (int i = 0; i < s.m_parts.Count && i < m_parts.Count; ++i)
            {
                if (m_parts[i].Visible)
                {
                    m_parts[i].PositionOffset = s.m_parts[i].PositionOffset;
                    m_parts[i].RotationOffset = s.m_parts[i].RotationOffset;
                    m_parts[i].ScaleOffset = s.m_parts[i].ScaleOffset;
                    m_parts[i].Color = s.m_parts[i].Color;
                    m_parts[i].DrawDepth = s.m_parts[i].DrawDepth;
                }
            }
        }
#endregion
    }
}
