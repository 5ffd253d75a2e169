/*
 * Plays one SpriteAnimData on a Sprite: it maps the animation's tracks onto the sprite's parts,
 * samples the track curves at a time to set each part's offsets, colour and draw depth, and draws
 * the parts. m_partCache is the shared working list. SyncPartCache fills it in track order and
 * records each part's track in m_curAnimTrackIndex, a null entry marks where the live entries end,
 * and Render later re-sorts it by draw depth. The usual order is Init once, then SetAnim to pick a
 * clip, then AdvanceTime or SetTime each frame. Rendering goes through SetupEffect and either an
 * already open render batch or one begun here.
 */
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace AngelXNA.Actors {
  public class SpriteAnim {
    /// <summary>
    /// Set once a looping clip wraps. TriggerEvents then skips events whose TriggerOnLoop is false,
    /// and SetAnim clears it.
    /// </summary>
    private bool m_bHasLooped;

    /// <summary>
    /// True only while a crossfade from the pose captured by InitBlendPose is wanted; SetAnim
    /// decides it.
    /// </summary>
    private bool m_bBlendEnable;
    public float BlendTime {
      get { return m_blendTime; }
      set { m_blendTime = value; }
    }
    public bool BlendEnable {
      get { return m_bBlendEnable; }
      set { m_bBlendEnable = value; }
    }
    /// <summary>
    /// Crossfade length in seconds; the renderers divide the sprite's PlayTime by it to get the
    /// blend factor.
    /// </summary>
    private float m_blendTime = 0.2f;

    private bool m_bLoop;
    public bool Looping {
      get { return m_bLoop; }
      set { m_bLoop = value; }
    }
    /// <summary>
    /// Forces Render to re-sort m_partCache by draw depth. It is set by SetAnim and whenever a
    /// part's draw depth moves by more than 0.01.
    /// </summary>
    private bool m_bSortNextFrame = true;
    protected Sprite m_sprite;
    public string Name { get { return m_animData.Name; } }
    public Sprite Sprite {
      get { return m_sprite; }
    }
    /// <summary>
    /// When true, each part whose ColorBlend is Overlay is drawn with an overlay value of 1 instead
    /// of 0.
    /// </summary>
    internal static bool s_bUseOverlayValue = false;
    /// <summary>
    /// Set by Init so that the next SetAnim re-syncs the cache even when the same clip is passed
    /// again.
    /// </summary>
    protected bool m_bNeedSync;
    /// <summary>
    /// Parts in track order after SyncPartCache and in draw-depth order after a sort. Live entries
    /// come first and render loops stop at the first null.
    /// </summary>
    protected List<SpritePart> m_partCache = new List<SpritePart>();
    public List<SpritePart> PartCache {
      get { return m_partCache; }
    }
    public SpriteAnimData Data {
      get { return m_animData; }
    }
    protected SpriteAnimData m_animData;
    /// <summary>
    /// Current clip time; it is multiplied by the clip's FPS to get a frame.
    /// </summary>
    private float m_timer; //in seconds
    /// <summary>
    /// Render states shared by all instances and created by the first constructor call; a non-null
    /// s_customDepthStencilState switches drawing to the no-colour-write blend state.
    /// </summary>
    public static SamplerState s_mipFilterSamplerState = null;
    public static DepthStencilState s_customDepthStencilState = null;
    public static BlendState s_noColorBlendState = null;
    /// <summary>
    /// Creates the shared sampler and blend states only on the first construction, so every
    /// instance uses the same objects.
    /// </summary>
    public SpriteAnim( Sprite m_owner ) {
      m_sprite = m_owner;
      if( s_mipFilterSamplerState==null ) {
        s_mipFilterSamplerState = new SamplerState();
        s_mipFilterSamplerState.Filter = TextureFilter.Linear;
        // A negative mip bias makes the sampler prefer the sharper mip levels.
        s_mipFilterSamplerState.MipMapLevelOfDetailBias = -0.2f;
        s_mipFilterSamplerState.AddressU = TextureAddressMode.Clamp;
        s_mipFilterSamplerState.AddressV = TextureAddressMode.Clamp;
      }
      // A blend state that writes no colour channels, so draws made with it can only change depth
      // and stencil.
      if( s_noColorBlendState == null ) {
        s_noColorBlendState = new BlendState();
        s_noColorBlendState.ColorWriteChannels = ColorWriteChannels.None;
        s_noColorBlendState.ColorWriteChannels1 = ColorWriteChannels.None;
        s_noColorBlendState.ColorWriteChannels2 = ColorWriteChannels.None;
        s_noColorBlendState.ColorWriteChannels3 = ColorWriteChannels.None;
      }
    }

    /// <summary>
    /// Rebuilds the cache from the sprite's parts in their list order. It appends the sprite
    /// camera, creating a default one if needed, when any of the sprite's clips has a camera track.
    /// </summary>
    public void Init() {
      
      m_partCache.Clear();
      int i;
      for( i = 0; i<m_sprite.Parts.Count; i++ ) {
        m_partCache.Add( m_sprite.Parts[i] );
      }
      int unused;
      for( int iAnim=0; iAnim<m_sprite.Anims.Count; iAnim++ ) {
        SpriteAnimData.CameraTrack track = m_sprite.Anims[iAnim].GetCameraTrack( out unused );
        if( track != null ) {
          if( m_sprite.Camera == null ) {
            SpriteCamera cam = new SpriteCamera();
            cam.Data.FileName = "Camera";
            cam.ScaleOffset = new Vector2( 100.0f, 75.0f );
            m_sprite.Camera = cam;
          }
          m_partCache.Add( m_sprite.Camera );
          // One camera entry is enough, so the search stops at the first clip that has a camera
          // track.
          break;
        }
      }
      // Index order now matches the sprite's parts, not any clip's tracks, so the next SetAnim
      // must re-sync.
      m_bNeedSync = true;
    }

    /// <summary>
    /// Needs a current clip (m_animData set by SetAnim). The part is registered with the clip and
    /// its track looked up or made, then the part takes the values sampled at the current time so
    /// it does not jump.
    /// </summary>
    public void AddPart( SpritePart part ) {
      if( part==null ) {
        return;
      }
      m_animData.AddPart( part );
      m_animData.GetTrack( part, true );
      part.PositionOffset = m_animData.GetPositionOffset( part, m_timer );
      part.RotationOffset = m_animData.GetRotationOffset( part, m_timer );
      part.ScaleOffset = m_animData.GetScaleOffset( part, m_timer );
      part.Color = m_animData.GetColor( part, m_timer );
      part.DrawDepth = m_animData.GetDrawDepth( part, m_timer );
      // Reuses the first slot freed by RemovePart before growing the list, because SyncPartCache
      // only fills slots that already exist.
      bool bInsert = false;
      for( int i=0; i<m_partCache.Count; i++ ) {
        if( m_partCache[i]==null ) {
          bInsert = true;
          m_partCache[i] = part;
          break;
        }
      }
      if( !bInsert ) {
        m_partCache.Add( part );
      }
      // Re-maps the cache and every part's track index now that the clip has another track.
      SyncPartCache( m_animData );
    }

    /// <summary>
    /// Init makes sure the sprite camera exists and sits in the cache. The camera's track index is
    /// then read from GetCameraTrack's out value.
    /// </summary>
    public void AddCameraTrack() {
      m_animData.AddCameraTrack();
      Init();
      int unused;
      m_animData.GetCameraTrack( out unused );
      m_sprite.Camera.m_curAnimTrackIndex = unused;
    }

    /// <summary>
    /// Nulls every cache slot holding the part, then lets the clip drop its track and re-syncs, so
    /// indices shift for the parts after it.
    /// </summary>
    public void RemovePart( SpritePart part, int oldPartIndex ) {
      if( part==null ) {
        return;
        }
      for( int i=0; i<m_partCache.Count; i++ ) {
        if( part==m_partCache[i] ) {
          m_partCache[i] = null;
        }
      }
      if( m_animData!=null ) {
        m_animData.RemovePart( part, oldPartIndex );
        // -1 marks the part as having no track; SetTime and InitConstants stop at such a part.
        part.m_curAnimTrackIndex = -1;
        SyncPartCache( m_animData );
      }
    }

    /// <summary>
    /// Only parts before the first null slot are tinted.
    /// </summary>
    public void SetPartsTintColor( Color newTint ) {
      for( int i = 0; i < PartCache.Count; i++ ) {
        if( PartCache[i] == null ) {
          break;
        }
        PartCache[i].Tint = newTint;
      }
    }

    /// <summary>
    /// Orders tracks by part index. Any null argument gives 1, and equal indices give 0.
    /// </summary>
    public static int CompareTrack( SpriteAnimData.TrackData a, SpriteAnimData.TrackData b ) {
      if( a != null && b != null ) {
        if( a.m_partIndex < b.m_partIndex ) {
          return -1;
        } else if( a.m_partIndex == b.m_partIndex ) {
          return 0;
        }
      }
      return 1;
    }

    public float GetTime() {
      return m_timer;
    }

    /// <summary>
    /// Samples the clip at animTime. Frame = time × FPS, e.g. 0.5 s at 24 FPS is frame 12.0, and
    /// curves are evaluated at that fractional frame. Channels without a curve keep what
    /// InitConstants set, except colour, which is rebuilt from constants here every call.
    /// </summary>
    public void SetTime( float animTime ) {
      m_timer = animTime;
      float frame = 0;
      if( m_animData != null ) {
        frame = m_timer * m_animData.FPS;
      }
      // Each part finds its track through m_curAnimTrackIndex, not through its cache position,
      // because the cache may have been re-sorted by depth.
      for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
        if( m_partCache[iIndex] == null ) {
          break;
        }
        // The whole pass ends at the first part without a track, so parts after it are not
        // updated.
        if( m_partCache[iIndex].m_curAnimTrackIndex < 0 ) {
          return;
        }
        SpriteAnimData.TrackData trackData = m_animData.Tracks[m_partCache[iIndex].m_curAnimTrackIndex];
        SpritePart part = m_partCache[iIndex];

        //Eval Track
        if( trackData.m_posXCurve != null ) {
          part.m_posOffset.X = trackData.m_posXCurve.Evaluate( frame );
        }
        if( trackData.m_posYCurve != null ) {
          part.m_posOffset.Y = trackData.m_posYCurve.Evaluate( frame );
        }
        if( trackData.m_rotCurve != null ) {
          part.m_rotOffset = trackData.m_rotCurve.Evaluate( frame );
        }
        if( trackData.m_scaleXCurve != null ) {
          part.m_scaleOffset.X = trackData.m_scaleXCurve.Evaluate( frame );
        }
        if( trackData.m_scaleYCurve != null ) {
          part.m_scaleOffset.Y = trackData.m_scaleYCurve.Evaluate( frame );
        }
        // Colour is stored premultiplied: RGB is scaled by alpha, e.g. alpha 0.5 with red 1 gives
        // X = 0.5 and W = 0.5.
        float a;
        if( trackData.m_colorACurve != null ) {
          a = trackData.m_colorACurve.Evaluate( frame );
        } else {
          a = trackData.m_colorAConstant;
        }
        if( trackData.m_colorRCurve != null ) {
          part.m_color.X = a * trackData.m_colorRCurve.Evaluate( frame );
        } else {
          part.m_color.X = a * trackData.m_colorRConstant;
        }
        if( trackData.m_colorGCurve != null ) {
          part.m_color.Y = a * trackData.m_colorGCurve.Evaluate( frame );
        } else {
          part.m_color.Y = a * trackData.m_colorGConstant;
        }
        if( trackData.m_colorBCurve != null ) {
          part.m_color.Z = a * trackData.m_colorBCurve.Evaluate( frame );
        } else {
          part.m_color.Z = a * trackData.m_colorBConstant;
        }
        part.m_color.W = a;
        if( trackData.m_drawDepthCurve != null ) {
          float prevDepth = part.m_drawDepth;
          part.m_drawDepth = trackData.m_drawDepthCurve.Evaluate( frame );
          // A depth change above 0.01 requests a re-sort before the next draw; smaller changes
          // keep the current order.
          if (!m_bSortNextFrame && Math.Abs(prevDepth - part.m_drawDepth) > 0.01f) {
            m_bSortNextFrame = true;
          }
        }
        // Marks the cached transforms stale so the part recomputes them from the new offsets.
        part.m_bPosDirty = true;
        part.m_bRotDirty = true;
        part.m_bScaleDirty = true;
      }
    }

    /// <summary>
    /// Changes only the clock; parts keep their old offsets until SetTime or AdvanceTime runs.
    /// </summary>
    public void SetTimeNoUpdate( float animTime ) {
      m_timer = animTime;
    }

    /// <summary>
    /// Truncates to a whole frame, and gives 0 when there is no clip.
    /// </summary>
    public int GetFrame() {
      return (int)(m_timer * (m_animData != null ? m_animData.FPS : 0.0f));
    }
    public float GetDuration() {
      if( m_animData==null ) {
        return 0.0f;
      }
      return m_animData.GetDuration();
    }

    /// <summary>
    /// With no clip the duration is 0, so this is true at any non-negative time.
    /// </summary>
    public bool IsFinished() {
      return m_timer >= GetDuration();
    }

    /// <summary>
    /// Snapshots each live part's current world pose and colour as the starting point of a
    /// crossfade. It must run before the new clip changes the offsets.
    /// </summary>
    public void InitBlendPose() {
      for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
        SpritePart part = m_partCache[iIndex];
        if( part == null ) {
          break;
        }
        part.m_blendPos = part.Position;
        part.m_blendRot = part.Rotation;
        part.m_blendScale = part.Scale;

        part.m_blendColor = part.m_color;
      }
    }

    /// <summary>
    /// Resets every sprite part to no track, then makes cache slot N hold the part that track N
    /// animates, setting that part's track index to N. Example: tracks for parts 2, 0 and -2 give
    /// [Parts[2], Parts[0], Camera].
    /// </summary>
    protected virtual void SyncPartCache( SpriteAnimData anim ) {
      int count = m_sprite.Parts.Count;
      for( int i = 0; i < count; i++ ) {
        m_sprite.Parts[i].m_curAnimTrackIndex = -1;
      }
      m_animData = anim;
      SpritePart parts;
      int numTracks = m_animData.Tracks.Length;
      // Only existing slots are filled, so a clip with more tracks than cache entries leaves its
      // extra tracks without a part.
      for( int itrack = 0; itrack < numTracks && itrack<m_partCache.Count; itrack++ ) {
        int curPartInd = m_animData.Tracks[itrack].m_partIndex;
        if( curPartInd>=0 && curPartInd < count ) {
          parts = m_sprite.Parts[curPartInd];
          m_partCache[itrack] = m_sprite.Parts[curPartInd];
        } else if( curPartInd==-2 ) {
          parts = m_sprite.Camera;
          m_partCache[itrack] = m_sprite.Camera;
        } else {
          // An out-of-range part index leaves that slot with whatever it held before.
          continue;
        }
        parts.m_curAnimTrackIndex = itrack;
        
        // A parent with no track in this clip would keep a stale rotation offset from a previous
        // clip, so it is zeroed.
        if( parts.Parent != null ) {
          SpriteAnimData.TrackData track = m_animData.GetTrack( parts.Parent );
          if( track==null ) {
            parts.Parent.RotationOffset = 0;
          }
        }
      }
      // Slots past the last track are cleared so loops stop there.
      for( int itrack = numTracks; itrack < m_partCache.Count; itrack++ ) {
        m_partCache[itrack] = null;
      }
      m_bNeedSync = false;
    }

    /// <summary>
    /// Switches to a clip. The order matters: capture the blend pose, re-sync if needed, set
    /// constant channels, sample frame 0, then fire the frame-0 events.
    /// </summary>
    public void SetAnim( SpriteAnimData anim, bool bBlend, bool bLoop ) {
      // A zero blend time would make the PlayTime / m_blendTime factor meaningless, so blending is
      // off unless it is positive.
      m_bBlendEnable = bBlend && m_blendTime>0;
      m_bSortNextFrame = true;
      if( m_bBlendEnable ) {
        InitBlendPose();
      }
      if( m_animData!=anim || m_bNeedSync ) {
        SyncPartCache( anim );
      }
      m_bLoop = bLoop;
      m_bHasLooped = false;
      InitConstants();
      SetTime( 0 );
      TriggerEvents( -1, 0 );
    }
    
    /// <summary>
    /// Writes the constant value for every channel that has no curve; SetTime later overwrites only
    /// the curve channels. It stops at the same null slot and untracked part as SetTime.
    /// </summary>
    public void InitConstants() {
      for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
        if( m_partCache[iIndex] == null ) {
          break;
        }
        if( m_partCache[iIndex].m_curAnimTrackIndex < 0 ) {
          return;
        }
        SpriteAnimData.TrackData trackData = m_animData.Tracks[m_partCache[iIndex].m_curAnimTrackIndex];
        SpritePart part = m_partCache[iIndex];

        if( trackData.m_posXCurve == null ) {
          part.m_posOffset.X = trackData.m_posXConstant;
        }
        if( trackData.m_posYCurve == null ) {
          part.m_posOffset.Y = trackData.m_posYConstant;
        }
        if( trackData.m_rotCurve == null ) {
          part.m_rotOffset = trackData.m_rotConstant;
        }
        if( trackData.m_scaleXCurve == null ) {
          part.m_scaleOffset.X = trackData.m_scaleXConstant;
        }
        if( trackData.m_scaleYCurve == null ) {
          part.m_scaleOffset.Y = trackData.m_scaleYConstant;
        }
        // When alpha is animated, its frame-0 value premultiplies the constant RGB channels.
        float a;
        if( trackData.m_colorACurve == null ) {
          a = trackData.m_colorAConstant;
        } else {
          a = trackData.m_colorACurve.Evaluate( 0 );
        }
        if( trackData.m_colorRCurve == null ) {
          part.m_color.X = a * trackData.m_colorRConstant;
        }
        if( trackData.m_colorGCurve == null ) {
          part.m_color.Y = a * trackData.m_colorGConstant;
        }
        if( trackData.m_colorBCurve == null ) {
          part.m_color.Z = a * trackData.m_colorBConstant;
        }
        part.m_color.W = a;
        if( trackData.m_drawDepthCurve == null ) {
          float prevDepth = part.m_drawDepth;
          part.m_drawDepth = trackData.m_drawDepthConstant;
          if( !m_bSortNextFrame && Math.Abs( prevDepth - part.m_drawDepth ) > 0.01f ) {
            m_bSortNextFrame = true;
          }
        }
        part.m_bPosDirty = true;
        part.m_bRotDirty = true;
        part.m_bScaleDirty = true;
      }
    }
    /// <summary>
    /// Advances the clock by dt and fires the events for frames crossed. Past the end, a looping
    /// clip wraps and a non-looping one clamps to its duration and returns false. Example: duration
    /// 2, time 1.95, dt 0.1 gives 2.05, which wraps to 0.05 when looping or clamps to 2.0
    /// otherwise.
    /// </summary>
    public bool AdvanceTime( float dt ) {
      bool ret = true;
      int oldFrame = GetFrame();
      m_timer += dt;
      int newFrame = GetFrame();
      // Events are fired from the unwrapped time, so frames up to the overshoot are covered before
      // the wrap.
      if( oldFrame != newFrame ) {
        TriggerEvents( oldFrame, newFrame );
      }
      float duration = m_animData != null ? m_animData.GetDuration() : 0.0f;
      if( m_timer > duration ) {
        if( m_bLoop ) {
          m_bHasLooped = true;
          // Keeps the overshoot rather than resetting to 0, so the playback rate stays steady
          // across the wrap.
          m_timer = m_timer - duration;
          // Treats the wrap as a fresh start at frame 0; the events at frame 0 fire again unless
          // TriggerOnLoop is false.
          TriggerEvents( -1, 0 );
        } else {
          m_timer = duration;
          // Samples the final frame so the clip rests on its last pose.
          SetTime( m_timer );
          ret = false;
        }
      }
      if( ret ) {
        SetTime( m_timer );
      }
      return ret;
    }

    public void UpdateTransforms() {
      for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
        SpritePart part = m_partCache[iIndex];
        if( part == null ) {
          break;
        }
        if( !part.Visible ) {
          continue;
        }
        Vector2  loc = part.Position;
        Vector2 customScale = part.Scale;
        float rot = part.Rotation;
      }
    }

    private static SortTrackComparer s_sortTrackComparer = new SortTrackComparer();
    /// <summary>
    /// Sorts by ascending draw depth with nulls last, which keeps the null-terminated layout of the
    /// cache after sorting. It never returns 0; equal depths compare as 1.
    /// </summary>
    private class SortTrackComparer : IComparer<SpritePart> {
      public int Compare( SpritePart a, SpritePart b ) {
        if( a == null ) {
          return 1;
        } else if( b == null ) {
          return -1;
        } else if( a.DrawDepth < b.DrawDepth ) {
          return -1;
        } else {
          return 1;
        }
      }
    }

    /// <summary>
    /// Opens a render batch with the same shader, sampler and state choice that Render uses, so
    /// later Render calls can draw with RenderDrawOnly while World reports a batch as active.
    /// </summary>
    public void StartBatch( Camera aCamera ) {
      Effect curEffect = Sprite.SpritePartPixelShader;
      bool bUseMipFilter = s_mipFilterSamplerState != null;
      SamplerState filterMode = null;
      if( bUseMipFilter ) {
        filterMode = s_mipFilterSamplerState;
      }
      SetupEffect( curEffect, aCamera, false, Matrix.Identity );
      if( s_customDepthStencilState == null ) {
        World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, filterMode, DepthStencilState.None, RasterizerState.CullNone, curEffect );
      } else {
        World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, SpriteAnim.s_noColorBlendState, filterMode, s_customDepthStencilState, RasterizerState.CullNone, curEffect );
      }
    }

    /// <summary>
    /// Pushes camera and transform parameters into the effect only when they differ from those
    /// recorded in Sprite's statics. Each change flushes pending state first so draws already
    /// queued keep the old values. forceEffectUpdate re-sends the camera even if it is unchanged.
    /// </summary>
    public static void SetupEffect( Effect curEffect, Camera aCamera, bool forceEffectUpdate, Matrix mat ) {
      if( curEffect == null ) {
        return;
      }
      AlphaTestEffect ate = curEffect as AlphaTestEffect;
      if( ate != null ) {
        if( forceEffectUpdate || Sprite.s_shaderParamsCamera != aCamera ) {
          World.Instance.RenderStateManager.FlushState();
          Sprite.s_shaderParamsCamera = aCamera;
          ate.View = aCamera.View;
          ate.Projection = aCamera.Projection;
        }
        if( Sprite.s_lastXformMatrix != mat ) {
          World.Instance.RenderStateManager.FlushState();
          Sprite.s_lastXformMatrix = mat;
          ate.World = mat;
        }
        // The alpha-test reference rises from 3 to 50 when a custom depth-stencil state is active.
        if( Sprite.s_lastDepthStencilState != s_customDepthStencilState ) {
          World.Instance.RenderStateManager.FlushState();
          Sprite.s_lastDepthStencilState = s_customDepthStencilState;
          if( s_customDepthStencilState == null ) {
            ate.ReferenceAlpha = 3;
          } else {
            ate.ReferenceAlpha = 50;
          }
        }
      } else if( Sprite.SpritePartPixelShader == curEffect ) {
        if( forceEffectUpdate || Sprite.s_shaderParamsCamera != aCamera || Sprite.s_lastXformMatrix != mat ) {
          World.Instance.RenderStateManager.FlushState();
          Sprite.s_shaderParamsCamera = aCamera;
          Sprite.SpritePartShaderWorld.SetValue( mat * aCamera.View * aCamera.Projection );
          Sprite.s_lastXformMatrix = mat;
        }
        // The clip threshold rises from 0.01 to 0.2 when a custom depth-stencil state is active.
        if( Sprite.s_lastDepthStencilState != s_customDepthStencilState ) {
          World.Instance.RenderStateManager.FlushState();
          Sprite.s_lastDepthStencilState = s_customDepthStencilState;
          if( s_customDepthStencilState == null ) {
            Sprite.SpritePartClipAlpha.SetValue( 0.01f );
          } else {
            Sprite.SpritePartClipAlpha.SetValue( 0.2f );
          }
        }
      }
    }

    /// <summary>
    /// Draws at loc with customScale added on top of each part's own transform, either into the
    /// open batch or into a batch begun here.
    /// </summary>
    public void Render( Camera aCamera, GraphicsDevice aDevice, Vector2 loc, Vector2 customScale ) {
      if( m_partCache.Count == 0 ) {
        return;
      }
      // Sorting happens only when a depth change asked for it, except in the sprite editor, where
      // the flag stays set and the cache is re-sorted every frame.
      if( m_bSortNextFrame ) {
        SortUtil.InsertionSort<SpritePart>( m_partCache, s_sortTrackComparer );
        m_bSortNextFrame = World.Instance.IsSpriteEditor;
      }

      if( World.Instance.IsRenderBatchActive ) {
        RenderDrawOnly( aCamera, aDevice, loc, customScale );
      } else {
        Effect curEffect = Sprite.SpritePartPixelShader;
        bool bUseMipFilter = s_mipFilterSamplerState != null;
        SamplerState filterMode = null;
        if( bUseMipFilter ) {
          filterMode = s_mipFilterSamplerState;
          }
        SetupEffect( curEffect, aCamera, false, Matrix.Identity );
        if( s_customDepthStencilState == null ) {
          World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, filterMode, DepthStencilState.None, RasterizerState.CullNone, curEffect );
        } else {
          World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, SpriteAnim.s_noColorBlendState, filterMode, s_customDepthStencilState, RasterizerState.CullNone, curEffect );
        }
        RenderDrawOnly( aCamera, aDevice, loc, customScale );
      }
    }

    /// <summary>
    /// Matrix variant. With a batch already open, only the translation (M41, M42) and the diagonal
    /// scale (M11, M22) are used, so any rotation in worldXform is dropped. Otherwise the whole
    /// matrix goes to the effect and parts draw at their own positions.
    /// </summary>
    public void Render( Camera aCamera, GraphicsDevice aDevice, ref Matrix worldXform ) {
      if( Sprite.SpritePartPixelShader == null ) {
        // The shader is created on first use, and before the cache check.
        Sprite.InitPixelShader();
      }
      if( m_partCache.Count == 0 ) {
        return;
      }
      if( m_bSortNextFrame ) {
        SortUtil.InsertionSort<SpritePart>( m_partCache, s_sortTrackComparer );
        m_bSortNextFrame = World.Instance.IsSpriteEditor;
      }

      if( World.Instance.IsRenderBatchActive ) {
        RenderDrawOnly( aCamera, aDevice, new Vector2( worldXform.M41, worldXform.M42 ), new Vector2( worldXform.M11, worldXform.M22 ) );
      } else {
      
        Vector2 loc0;
        float rot;
        Vector2 scale;

        Vector4 myColor = m_sprite.ColorVec;
        Vector4 color;

        // Blend factor: PlayTime 0.1 with blend time 0.2 gives 0.5, halfway from the captured
        // pose; at 1 or more blending stops.
        float blendTime = (m_sprite.PlayTime / m_blendTime);
        Color tintVector = Color.White;
        // Crossfades are skipped in the editor.
        bool bBlend = m_sprite.IsPlaying && m_bBlendEnable && !World.Instance.IsEditor && blendTime < 1.0f;
        float overlayMix = 0.0f;
        Texture2D spriteSheetTexture = m_sprite.SpriteSheetTexture;
        bool bUseSpriteSheet = m_sprite.SpriteSheetEnable && m_sprite.SpriteSheetTexture != null;

        Effect curEffect = Sprite.SpritePartPixelShader;
        bool bUseMipFilter = s_mipFilterSamplerState != null;
        SamplerState filterMode = null;
        if( bUseMipFilter ) {
          filterMode = s_mipFilterSamplerState;
          }
        // Forced so the camera and this sprite's matrix are sent even if the cached values match.
        SetupEffect( curEffect, aCamera, true, worldXform );
        if( s_customDepthStencilState == null ) {
          World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, filterMode, DepthStencilState.None, RasterizerState.CullNone, curEffect );
        } else {
          World.Instance.RenderStateManager.Begin( SpriteSortMode.Deferred, SpriteAnim.s_noColorBlendState, filterMode, s_customDepthStencilState, RasterizerState.CullNone, curEffect );
        }

        for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
          SpritePart part = m_partCache[iIndex];
          if( part == null ) {
            break;
          }
          if( !part.Visible ) {
            continue;
          }
          if (s_bUseOverlayValue) {
            overlayMix = part.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay ? 1.0f : 0.0f;
          }

          color = part.m_color;
          color.W *= myColor.W;
          // Parts that are almost fully transparent after the sprite's alpha is applied are not
          // drawn.
          if( color.W < 0.01f ) {
            continue;
          }
          color.X *= myColor.X;
          color.Y *= myColor.Y;
          color.Z *= myColor.Z;
          loc0 = part.Position;
          rot = part.Rotation;
          scale = part.Scale;

          if( bBlend && part.Sprite.BlendEnable ) {
            Vector2.Lerp( ref part.m_blendPos, ref loc0, blendTime, out loc0 );
            rot = MathHelper.Lerp( part.m_blendRot, rot, blendTime );
            Vector2.Lerp( ref part.m_blendScale, ref scale, blendTime, out scale );
            float newColorW = part.m_blendColor.W;
            // The snapshot colour is premultiplied by its own alpha and the sprite colour,
            // matching the current colour, before the two are mixed.
            color = Vector4.Lerp( new Vector4( part.m_blendColor.X*myColor.X*newColorW, part.m_blendColor.Y*myColor.Y*newColorW, part.m_blendColor.Z*myColor.Z*newColorW, part.m_blendColor.W*myColor.W ), color, blendTime );
          }
          // Track rotation is in degrees, while the draw call takes radians.
          rot *= MathHelper.Pi / 180.0f;

          if( part.m_bUseTint ) {
            color.X *= part.m_tint.X;
            color.Y *= part.m_tint.Y;
            color.Z *= part.m_tint.Z;
            color.W *= part.m_tint.W;
          }

          // Clamped to 0..1 so the byte conversion below cannot wrap, e.g. 0.5 becomes 127.
          if( color.X < 0 ) {
            color.X = 0;
          }
          if( color.Y < 0 ) {
            color.Y = 0;
          }
          if( color.Z < 0 ) {
            color.Z = 0;
          }
          if( color.W < 0 ) {
            color.W = 0;
          }
          if( color.X > 1 ) {
            color.X = 1;
          }
          if( color.Y > 1 ) {
            color.Y = 1;
          }
          if( color.Z > 1 ) {
            color.Z = 1;
          }
          if( color.W > 1 ) {
            color.W = 1;
          }
          tintVector.R = (byte)(255 * color.X);
          tintVector.G = (byte)(255 * color.Y);
          tintVector.B = (byte)(255 * color.Z);
          tintVector.A = (byte)(255 * color.W);
          // A sprite-sheet part needs both the sprite's sheet texture and the part's sheet flag;
          // otherwise the part's own texture is drawn, and a part with neither is skipped.
          if( bUseSpriteSheet && part.Data.SpriteSheetEnable ) {
            Rectangle sourceRect = part.Data.SpriteSheetRectangle;
            Vector2 scale0;
            scale0.X = scale.X / sourceRect.Width;
            // Dividing by the source size turns a world-unit size into a texture scale; the
            // negative Y scale flips the image vertically.
            scale0.Y = -(scale.Y / sourceRect.Height);
            World.Instance.RenderStateManager.Draw( spriteSheetTexture, loc0, sourceRect, tintVector, rot, part.Data.m_spriteSheetRectOrigin, scale0, SpriteEffects.None, overlayMix );
          } else if( part.Data.Texture != null ) {
            Texture2D tex = part.Data.Texture;
            float texWidth = tex.Width;
            float texHeight = tex.Height;
            Vector2 scale0;
            scale0.X = scale.X / texWidth;
            scale0.Y = -(scale.Y / texHeight);
            Vector2 origin;
            // Rotates and scales about the texture centre.
            origin.X = 0.5f * texWidth;
            origin.Y = 0.5f * texHeight;
            World.Instance.RenderStateManager.Draw( tex, loc0, null, tintVector, rot, origin, scale0, SpriteEffects.None, overlayMix );
          }
        }
      }
    }

    /// <summary>
    /// Draws each live, visible part at its position plus loc and its scale times customScale. It
    /// assumes a render batch is already open.
    /// </summary>
    public void RenderDrawOnly( Camera aCamera, GraphicsDevice aDevice, Vector2 loc, Vector2 customScale ) {
      Vector2 loc0;
      float rot;
      Vector2 scale;

      Vector4 myColor = m_sprite.ColorVec;
      Vector4 color;

      float blendTime = (m_sprite.PlayTime / m_blendTime);
      Color tintVector = Color.White;
      bool bBlend = m_sprite.IsPlaying && m_bBlendEnable && !World.Instance.IsEditor && blendTime < 1.0f;
      float overlayMix = 0.0f;
      Texture2D spriteSheetTexture = m_sprite.SpriteSheetTexture;
      bool bUseSpriteSheet = m_sprite.SpriteSheetEnable && m_sprite.SpriteSheetTexture != null;

      for( int i = m_partCache.Count, iIndex = 0; iIndex < i; iIndex++ ) {
        SpritePart part = m_partCache[iIndex];
        if( part == null ) {
          break;
        }
        if( !part.Visible ) {
          continue;
        }
        if (s_bUseOverlayValue) {
          overlayMix = part.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay ? 1.0f : 0.0f;
        }

        color = part.m_color;
        color.W *= myColor.W;
        if( color.W < 0.01f ) {
          continue;
        }
        color.X *= myColor.X;
        color.Y *= myColor.Y;
        color.Z *= myColor.Z;
        loc0 = part.Position;
        rot = part.Rotation;
        scale = part.Scale;
        // customScale is applied before blending, so the snapshot is mixed with the already scaled
        // size.
        scale.X *= customScale.X;
        scale.Y *= customScale.Y;

        if( bBlend && part.Sprite.BlendEnable ) {
          Vector2.Lerp( ref part.m_blendPos, ref loc0, blendTime, out loc0 );
          rot = MathHelper.Lerp( part.m_blendRot, rot, blendTime );
          Vector2.Lerp( ref part.m_blendScale, ref scale, blendTime, out scale );
          float newColorW = part.m_blendColor.W;
          color = Vector4.Lerp( new Vector4( part.m_blendColor.X*myColor.X*newColorW, part.m_blendColor.Y*myColor.Y*newColorW, part.m_blendColor.Z*myColor.Z*newColorW, part.m_blendColor.W*myColor.W ), color, blendTime );
        }
        rot *= MathHelper.Pi / 180.0f;

        if( part.m_bUseTint ) {
          color.X *= part.m_tint.X;
          color.Y *= part.m_tint.Y;
          color.Z *= part.m_tint.Z;
          color.W *= part.m_tint.W;
        }

        if( color.X < 0 ) {
          color.X = 0;
        }
        if( color.Y < 0 ) {
          color.Y = 0;
        }
        if( color.Z < 0 ) {
          color.Z = 0;
        }
        if( color.W < 0 ) {
          color.W = 0;
        }
        if( color.X > 1 ) {
          color.X = 1;
        }
        if( color.Y > 1 ) {
          color.Y = 1;
        }
        if( color.Z > 1 ) {
          color.Z = 1;
        }
        if( color.W > 1 ) {
          color.W = 1;
        }
        tintVector.R = (byte)(255 * color.X);
        tintVector.G = (byte)(255 * color.Y);
        tintVector.B = (byte)(255 * color.Z);
        tintVector.A = (byte)(255 * color.W);
        if( bUseSpriteSheet && part.Data.SpriteSheetEnable ) {
          Rectangle sourceRect = part.Data.SpriteSheetRectangle;
          Vector2 scale0;
          scale0.X = scale.X / sourceRect.Width;
          scale0.Y = -(scale.Y / sourceRect.Height);
          World.Instance.RenderStateManager.Draw( spriteSheetTexture, loc0 + loc, sourceRect, tintVector, rot, part.Data.m_spriteSheetRectOrigin, scale0, SpriteEffects.None, overlayMix );
        } else if( part.Data.Texture != null ) {
          Texture2D tex = part.Data.Texture;
          float texWidth = tex.Width;
          float texHeight = tex.Height;
          Vector2 scale0;
          scale0.X = scale.X / texWidth;
          scale0.Y = -(scale.Y / texHeight);
          Vector2 origin;
          origin.X = 0.5f * texWidth;
          origin.Y = 0.5f * texHeight;
          World.Instance.RenderStateManager.Draw( tex, loc0 + loc, null, tintVector, rot, origin, scale0, SpriteEffects.None, overlayMix );
        }
      }
    }

    /// <summary>
    /// Draws the single cache slot at partIndex with the same colour, blend and texture rules as
    /// RenderDrawOnly. The index is the part's position in the possibly depth-sorted cache, not its
    /// track index.
    /// </summary>
    public void RenderPartOnly( Camera aCamera, GraphicsDevice aDevice, Vector2 loc, Vector2 customScale, int partIndex ) {
      if( m_partCache.Count == 0 || partIndex < 0 || partIndex >= m_partCache.Count ) {
        return;
      }

      Vector2 loc0;
      float rot;
      Vector2 scale;

      Vector4 myColor = m_sprite.ColorVec;
      Vector4 color;

      float blendTime = (m_sprite.PlayTime / m_blendTime);
      Color tintVector = Color.White;
      bool bBlend = m_sprite.IsPlaying && m_bBlendEnable && !World.Instance.IsEditor && blendTime < 1.0f;
      float overlayMix = 0.0f;
      Texture2D spriteSheetTexture = m_sprite.SpriteSheetTexture;
      bool bUseSpriteSheet = m_sprite.SpriteSheetEnable && m_sprite.SpriteSheetTexture != null;

      int i = m_partCache.Count;
      int iIndex = partIndex;
      {
        SpritePart part = m_partCache[iIndex];
        if( part == null ) {
          return;
        }
        if( !part.Visible ) {
          return;
        }
        if (s_bUseOverlayValue) { 
          overlayMix = part.Data.ColorBlend == SpritePart.ColorBlendMode.Overlay ? 1.0f : 0.0f;
        }

        color = part.m_color;
        color.W *= myColor.W;
        if( color.W < 0.01f ) {
          return;
        }
        color.X *= myColor.X;
        color.Y *= myColor.Y;
        color.Z *= myColor.Z;
        loc0 = part.Position;
        rot = part.Rotation;
        scale = part.Scale;
        scale.X *= customScale.X;
        scale.Y *= customScale.Y;

        if( bBlend && part.Sprite.BlendEnable ) {
          Vector2.Lerp( ref part.m_blendPos, ref loc0, blendTime, out loc0 );
          rot = MathHelper.Lerp( part.m_blendRot, rot, blendTime );
          Vector2.Lerp( ref part.m_blendScale, ref scale, blendTime, out scale );
          float newColorW = part.m_blendColor.W;
          color = Vector4.Lerp( new Vector4( part.m_blendColor.X*myColor.X*newColorW, part.m_blendColor.Y*myColor.Y*newColorW, part.m_blendColor.Z*myColor.Z*newColorW, part.m_blendColor.W*myColor.W ), color, blendTime );
        }
        rot *= MathHelper.Pi / 180.0f;

        if( part.m_bUseTint ) {
          color.X *= part.m_tint.X;
          color.Y *= part.m_tint.Y;
          color.Z *= part.m_tint.Z;
          color.W *= part.m_tint.W;
        }

        if( color.X < 0 ) {
          color.X = 0;
        }
        if( color.Y < 0 ) {
          color.Y = 0;
        }
        if( color.Z < 0 ) {
          color.Z = 0;
        }
        if( color.W < 0 ) {
          color.W = 0;
        }
        if( color.X > 1 ) {
          color.X = 1;
        }
        if( color.Y > 1 ) {
          color.Y = 1;
        }
        if( color.Z > 1 ) {
          color.Z = 1;
        }
        if( color.W > 1 ) {
          color.W = 1;
        }
        tintVector.R = (byte)(255 * color.X);
        tintVector.G = (byte)(255 * color.Y);
        tintVector.B = (byte)(255 * color.Z);
        tintVector.A = (byte)(255 * color.W);
        if( bUseSpriteSheet && part.Data.SpriteSheetEnable ) {
          Rectangle sourceRect = part.Data.SpriteSheetRectangle;
          Vector2 scale0;
          scale0.X = scale.X / sourceRect.Width;
          scale0.Y = -(scale.Y / sourceRect.Height);
          World.Instance.RenderStateManager.Draw( spriteSheetTexture, loc0+loc, sourceRect, tintVector, rot, part.Data.m_spriteSheetRectOrigin, scale0, SpriteEffects.None, overlayMix );
        } else if( part.Data.Texture != null ) {
          Texture2D tex = part.Data.Texture;
          float texWidth = tex.Width;
          float texHeight = tex.Height;
          Vector2 scale0;
          scale0.X = scale.X / texWidth;
          scale0.Y = -(scale.Y / texHeight);
          Vector2 origin;
          origin.X = 0.5f * texWidth;
          origin.Y = 0.5f * texHeight;
          World.Instance.RenderStateManager.Draw( tex, loc0+loc, null, tintVector, rot, origin, scale0, SpriteEffects.None, overlayMix );
        }
      }
    }

    /// <summary>
    /// Fires the events whose frame lies in (oldFrame, newFrame]. When oldFrame &gt; newFrame the
    /// range wraps, so events after oldFrame or at or before newFrame fire. Example: 3→5 fires
    /// frames 4 and 5; -1→0 fires frame 0; equal frames fire none.
    /// </summary>
    protected void TriggerEvents( int oldFrame, int newFrame ) {
      for( int i=0; i<m_animData.Events.Count; i++ ) {
        SpriteEvent evt = m_animData.Events[i];
        // After a loop has wrapped, events not marked TriggerOnLoop are not fired again.
        if( evt.TriggerOnLoop==false && m_bHasLooped ) {
          continue;
        }
        if( oldFrame<newFrame ) {
          if( evt.FrameIndex>oldFrame && evt.FrameIndex<=newFrame ) {
            evt.OnTrigger();
          }
        } else if( oldFrame>newFrame ) {
          if( evt.FrameIndex>oldFrame || evt.FrameIndex<=newFrame ) {
            evt.OnTrigger();
          }
        }
      }
    }

  }
}
