/*
 * Draws one card in the shrine summon menu: a card sprite driven by an animation state machine, a
 * unit sprite drawn separately on top of it, and texts for rice cost and offense/defense with
 * small stat icons. The constructor loads both sprites and builds the states. SetPlayer must run
 * before the card is shown, because it binds the archetype, records the card's resting scale and
 * sets up the texts. Each frame, Update scales the unit to follow the card's background part, and
 * Render places the unit and the texts relative to that part. The outer dialog calls Select and
 * Deselect to move the highlight and uses the cached screen box for hit tests.
 */
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;

namespace TBS
{
    public partial class DialogShrineSummon
    {
        /// <summary>
        /// One card per unit type. The dialog reuses each instance and calls SetPlayer again for
        /// each shrine, so every per-card field below is overwritten on reuse.
        /// </summary>
        private class SummonIcon : UISpriteWidget
        {
            private static readonly Vector2 UNIT_SCREENSIZE = new Vector2( 8.0f, 8.0f );                // Needed because the UnitArchetype sizes are scaled to win tile size, but the icons aren't that big
            private const float UNIT_OFFSET = 20.0f;                                                    // Vertical shift of the unit image on the card

            /// <summary>
            /// Drives the card art (SpriteObject) through idle, enter, exit, selected,
            /// selected_idle and chosen. Render and ResolutionAdjustedScreenBoundingBox both read
            /// its current state.
            /// </summary>
            public AnimStateMachine m_animSM;
            /// <summary>
            /// Background part of the card sprite. Its Position and ScaleOffset change as the card
            /// animates, and the unit image and texts are placed and scaled from it.
            /// </summary>
            private SpritePart m_bgPart;
            /// <summary>
            /// ScaleOffset of the background part in the idle pose, captured in SetPlayer. Update
            /// divides by it so the unit keeps its base size at rest and grows or shrinks only as
            /// far as the card's animation does.
            /// </summary>
            private Vector2 m_baseBGSize;
            /// <summary>
            /// The unit's own sprite, kept apart from SpriteObject so that Render can place it on
            /// the card itself.
            /// </summary>
            private Sprite m_unitSprite;
            private UnitArchetype m_archetype;
            private string m_riceText;
            private bool m_bCanPurchase;
            private string m_offStatText;
            private string m_defStatText;
            /// <summary>
            /// Last screen box computed, returned unchanged while the card is in an enter, exit,
            /// selected or chosen animation.
            /// </summary>
            private BoundingBox2D? m_oldScreenBB;
            private static readonly float RICE_OFFSET_DEFAULT = 55.0f;                      // How much we need to adjust the riceposition in the default state to make it look good
            private static readonly float RICE_OFFSET_SELECTED = 75.0f;                     // How much we need to adjust the riceposition in the selected state to make it look good
            private static Vector2 DEFENSESTAT_IMAGEOFFSET = new Vector2( 10.0f, 2.0f );    // Needed to position the images to the stats
            private static Vector2 OFFENSESTAT_IMAGEOFFSET = new Vector2( 12.0f, 2.0f );
            private static readonly float OFFENSESTAT_DEFAULT_OFFSETX = -47.0f;             // Shifts needed to position the stats
            private static readonly float OFFENSESTAT_DEFAULT_OFFSETY = -78.0f;
            private static readonly float DEFENSESTAT_DEFAULT_OFFSETX = 20.0f;
            private static readonly float DEFENSESTAT_DEFAULT_OFFSETY = -78.0f;
            private static readonly float OFFENSESTAT_SELECTED_OFFSETX = -68.0f;
            private static readonly float OFFENSESTAT_SELECTED_OFFSETY = -115.0f;
            private static readonly float DEFENSESTAT_SELECTED_OFFSETX = 45.0f;
            private static readonly float DEFENSESTAT_SELECTED_OFFSETY = -115.0f;

            /// <summary>
            /// Shared by every card of every dialog and created only once. Each card moves them to
            /// its own stat position just before drawing them, so one pair is enough.
            /// </summary>
            private static UIWidget s_offenseWidgetTexture = null;
            private static UIWidget s_defenseWidgetTexture = null;

            /// <summary>
            /// Null until SetPlayer has run on this card.
            /// </summary>
            public UnitArchetype PurchaseArchetype
            {
                get { return m_archetype; }
            }

            //---------------------------------------------------------------------------------------------
            //---------------------------------------------------------------------------------------------
            public override BoundingBox2D ResolutionAdjustedScreenBoundingBox
            {
                get
                {
                    // With no sprite or no sprite bounds, the box falls back to the widget's own
                    // screen box.
                    if ( SpriteObject == null )
                    {
                        return base.ResolutionAdjustedScreenBoundingBox;
                    }

                    BoundingBox2D? bb = SpriteObject.GetBB();
                    if ( !bb.HasValue )
                    {
                        return base.ResolutionAdjustedScreenBoundingBox;
                    }

                    // Don't update during some animations
                    if ( m_oldScreenBB != null )
                    {
                        // While one of these animations plays, the box computed earlier is
                        // returned. Hover and click tests in the dialog therefore keep using the
                        // box from before the card started to scale.
                        if ( ( m_animSM.IsInState( "enter" ) ) || ( m_animSM.IsInState( "exit" ) ) ||
                            ( m_animSM.IsInState( "selected" ) ) || ( m_animSM.IsInState( "chosen" ) ) )
                        {
                            return m_oldScreenBB.Value;
                        }
                    }

                    // GetBB is relative to the sprite, so adding Position turns it into a
                    // world-space box.
                    BoundingBox2D worldAdjBB = new BoundingBox2D( bb.Value.Min + Position, bb.Value.Max + Position );
                    // World Y points up and screen Y points down. The world corner (min X, max Y)
                    // therefore becomes the screen minimum, and (max X, min Y) becomes the screen
                    // maximum.
                    BoundingBox2D newBB = new BoundingBox2D( World.Instance.Camera.WorldToScreen( worldAdjBB.Min.X, worldAdjBB.Max.Y ),
                        World.Instance.Camera.WorldToScreen( worldAdjBB.Max.X, worldAdjBB.Min.Y ) );
                    m_oldScreenBB = newBB;
                    return newBB;
                }
            }

            //---------------------------------------------------------------------------------------------
            //---------------------------------------------------------------------------------------------
            public SummonIcon( UnitArchetype archetype )
            {
                // Load the sprite
                LoadASEFile( archetype.GetSpriteName(), true );
                // If the unit sprite failed to load, the constructor stops here: no card art and
                // no state machine are set up.
                if ( SpriteObject == null )
                {
                    return;
                }

                // Remove the sprite so we can add it independently
                m_unitSprite = SpriteObject;

                // Silly way to get around UIWidget's implementation, which at the end of the update function just
                // updates the SpriteObject.World with Position
                // So we have to add it a second time
                LoadASEFile( "Anims\\UI\\summon_menu.ase", true );
                // Setting the actor ties the unit sprite to this widget even though it is no
                // longer the widget's SpriteObject.
                m_unitSprite.Actor = this;
                m_unitSprite.BlendEnable = false;       // No transparency on the unit images
                BaseResolutionAdjustPosition = BaseResolutionAdjust.ByX;

                // Load the icons art
                m_bgPart = SpriteObject.FindPart( "UI\\Talismans\\Summon_BG" );

                // Create the state machine
                m_animSM = new AnimStateMachine();
                // The state machine animates SpriteObject, which now holds the card art and not
                // the unit.
                m_animSM.Owner = this;
                m_animSM.Sprite = SpriteObject;

                // Create all the various states
                AnimState animState = null;
                {
                    // idle is the default state, and SetPlayer and Deselect return to it. Render
                    // draws texts only in idle and selected_idle.
                    animState = new AnimState_Idle( "idle" );
                    ( ( AnimState_Idle )animState ).BlendEnable = false;
                    m_animSM.AddDefaultState( "idle", animState );

                    animState = new AnimState_PlayCustom( "enter" );
                    ( ( AnimState_PlayCustom )animState ).BlendEnable = false;
                    // enter flows into idle on its own once it finishes. exit and chosen get no
                    // next state here.
                    animState.NextStateName = "idle";
                    m_animSM.AddState( "enter", animState );

                    animState = new AnimState_PlayCustom( "exit" );
                    m_animSM.AddState( "exit", animState );

                    animState = new AnimState_PlayCustom( "selected" );
                    // selected plays once and then rests in selected_idle, where the texts use the
                    // SELECTED offsets.
                    animState.NextStateName = "selected_idle";
                    m_animSM.AddState( "selected", animState );

                    animState = new AnimState_Idle( "selected_idle" );
                    m_animSM.AddState( "selected_idle", animState );

                    animState = new AnimState_PlayCustom( "chosen" );
                    m_animSM.AddState( "chosen", animState );

                    // Create the stat icon thingies
                    if ( s_offenseWidgetTexture == null )
                    {
                        // Created on the first card ever built and shared from then on. The size
                        // is set again below for each new card.
                        s_offenseWidgetTexture = new UIWidget();
                        s_offenseWidgetTexture.SetSprite( @"UI\scroll_attack" );
                        s_offenseWidgetTexture.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                        s_offenseWidgetTexture.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                        s_offenseWidgetTexture.Color = Color.Black;
                    }
                    if ( s_defenseWidgetTexture == null )
                    {
                        s_defenseWidgetTexture = new UIWidget();
                        s_defenseWidgetTexture.SetSprite( @"UI\scroll_defense" );
                        s_defenseWidgetTexture.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                        s_defenseWidgetTexture.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                        s_defenseWidgetTexture.Color = Color.Black;
                    }
                    // Base screen size of both stat icons, set again on every construction.
                    s_offenseWidgetTexture.ScreenSize = new Vector2( 24.0f, 24.0f );
                    s_defenseWidgetTexture.ScreenSize = new Vector2( 24.0f, 24.0f );
                }
            }

            //---------------------------------------------------------------------------------------------
            //---------------------------------------------------------------------------------------------
            public override void Update( GameTime aTime )
            {
                // The state machine goes first, so the background part's scale is current before
                // the unit size is derived from it below.
                m_animSM.Update( ( float )( aTime.ElapsedGameTime.TotalSeconds ) );

                if ( m_unitSprite != null )
                {
                    // Ratio of the window height to the base height. For example, a window twice
                    // the base height gives 2, which doubles every pixel offset.
                    float resAdjust = ( ( float )World.Instance.Camera.WindowHeight / ( float )( UIWidget.BaseWindowHeight ) );
                    Vector2 unitScreenSize = World.Instance.Camera.ScreenSizeToWorldSize( UNIT_SCREENSIZE * resAdjust );
                    // Unit size is the scaled 8x8 screen size in world units, times the
                    // background's current scale divided by its idle scale. For example, if the
                    // selected animation sets ScaleOffset.X to 1.5 and its idle value was 1.0, the
                    // unit is drawn 1.5 times as wide.
                    m_unitSprite.Size = new Vector2( unitScreenSize.X * m_bgPart.ScaleOffset.X / m_baseBGSize.X,
                        unitScreenSize.Y * m_bgPart.ScaleOffset.Y / m_baseBGSize.Y );
                    m_unitSprite.AdvanceAnim( ( float )( aTime.ElapsedGameTime.TotalSeconds ) );
                }

                // The base update moves SpriteObject (the card art) to Position. The unit sprite
                // is placed by Render instead.
                base.Update( aTime );
            }

            public override void Render( Camera aCamera, GraphicsDevice aDevice )
            {
                // The card art is drawn first so the unit and texts appear on top of it.
                base.Render( aCamera, aDevice );

                float resAdjust = ( ( float )World.Instance.Camera.WindowHeight / ( float )( UIWidget.BaseWindowHeight ) );

                // World size of one screen pixel vertically. Multiplying it by a pixel count turns
                // offsets given in screen pixels into world units.
                Vector2 offset = aCamera.ScreenSizeToWorldSize( 0.0f, 1.0f );

                // Render unit
                if ( m_unitSprite != null )
                {
                    // The unit is drawn at the background part's position plus the widget
                    // position, moved down by 20 pixels scaled by the resolution ratio.
                    m_unitSprite.Render( aCamera, aDevice, m_bgPart.Position + Position - offset * UNIT_OFFSET * resAdjust );
                }

                // Texts and stat icons appear only when the card is at rest, idle or
                // selected_idle, and not during its transitions.
                if ( m_animSM.IsInState( "idle" ) || m_animSM.IsInState( "selected_idle" ) )
                {
                    Vector2 riceWorldPos = ResolutionAdjustedScreenPosition;
                    Vector2 offStatWorldPos = ResolutionAdjustedScreenPosition;
                    Vector2 defStatWorldPos = ResolutionAdjustedScreenPosition;
                    // Each position starts at the widget's screen position and adds the background
                    // part's offset converted to screen size. Y is negated because screen Y points
                    // down. offset.Y (world per pixel) converts the pixel shifts on both axes.
                    if ( m_bgPart != null )
                    {
                        // In selected_idle the card is larger, so the rice and stats sit further
                        // out: rice 75 instead of 55, and stats at -68/45 instead of -47/20
                        // horizontally.
                        if ( m_animSM.IsInState( "selected_idle" ) )
                        {
                            riceWorldPos = riceWorldPos + World.Instance.Camera.WorldSizeToScreenSize( 
                                    m_bgPart.Position.X, -( m_bgPart.Position.Y - offset.Y * RICE_OFFSET_SELECTED * resAdjust ) );
                            offStatWorldPos = offStatWorldPos + World.Instance.Camera.WorldSizeToScreenSize(
                                    m_bgPart.Position.X + offset.Y * OFFENSESTAT_SELECTED_OFFSETX * resAdjust,
                                    -( m_bgPart.Position.Y - offset.Y * OFFENSESTAT_SELECTED_OFFSETY * resAdjust ) );
                            defStatWorldPos = defStatWorldPos + World.Instance.Camera.WorldSizeToScreenSize(
                                    m_bgPart.Position.X + offset.Y * DEFENSESTAT_SELECTED_OFFSETX * resAdjust,
                                    -( m_bgPart.Position.Y - offset.Y * DEFENSESTAT_SELECTED_OFFSETY * resAdjust ) );
                        }
                        else
                        {
                            riceWorldPos = riceWorldPos + World.Instance.Camera.WorldSizeToScreenSize(
                                    m_bgPart.Position.X, -( m_bgPart.Position.Y - offset.Y * RICE_OFFSET_DEFAULT * resAdjust ) );
                            offStatWorldPos = offStatWorldPos + World.Instance.Camera.WorldSizeToScreenSize(
                                    m_bgPart.Position.X + offset.Y * OFFENSESTAT_DEFAULT_OFFSETX * resAdjust,
                                    -( m_bgPart.Position.Y - offset.Y * OFFENSESTAT_DEFAULT_OFFSETY * resAdjust ) );
                            defStatWorldPos = defStatWorldPos + World.Instance.Camera.WorldSizeToScreenSize(
                                    m_bgPart.Position.X + offset.Y * DEFENSESTAT_DEFAULT_OFFSETX * resAdjust,
                                    -( m_bgPart.Position.Y - offset.Y * DEFENSESTAT_DEFAULT_OFFSETY * resAdjust ) );
                        }
                    }

                    // Print the costs
                    string fontName = "ShowcardGothicUIMed";
                    SpriteFont font = FontCache.Instance[fontName];
                    // The font's own scale is multiplied by the resolution ratio, so the text
                    // grows with the window just as the offsets do.
                    float textureScale = FontCache.Instance.GetScale( fontName ) * resAdjust;
                    // The flag is set around the screen-space draws and cleared after the stat
                    // icons are rendered.
                    World.Instance.IsRenderBatchActive = true;
                    World.Instance.RenderStateManager.Begin( ObjectSpace.SCREEN_SPACE );
                    if ( m_riceText != null )
                    {
                        Vector2 stringSize = FontCache.Instance.GetTextExtents( m_riceText, fontName ) * resAdjust;
                        // Moving back by half the text's extent centres the rice text on its
                        // computed point.
                        riceWorldPos -= ( stringSize * 0.5f );
                        // Black when the cost is affordable, dark red when it is not, as decided
                        // in SetPlayer.
                        World.Instance.RenderStateManager.DrawString( font, m_riceText, riceWorldPos,
                            m_bCanPurchase ? Color.Black : Color.DarkRed, 0.0f, Vector2.Zero, textureScale, SpriteEffects.None, 0.0f );
                    }
                    World.Instance.RenderStateManager.DrawString( font, m_offStatText, offStatWorldPos,
                        Color.Black, 0.0f, Vector2.Zero, textureScale, SpriteEffects.None, 0.0f );
                    World.Instance.RenderStateManager.DrawString( font, m_defStatText, defStatWorldPos,
                            Color.Black, 0.0f, Vector2.Zero, textureScale, SpriteEffects.None, 0.0f );

                    // Print the icons
                    s_offenseWidgetTexture.ScreenPosition = offStatWorldPos + OFFENSESTAT_IMAGEOFFSET * resAdjust;
                    // Each shared icon is moved to this card's stat text position, nudged by its
                    // image offset, and then drawn, so the last card to render decides where the
                    // shared widget was left.
                    s_offenseWidgetTexture.Render( aCamera, aDevice );
                    s_defenseWidgetTexture.ScreenPosition = defStatWorldPos + DEFENSESTAT_IMAGEOFFSET * resAdjust;
                    s_defenseWidgetTexture.Render( aCamera, aDevice );

                    // Cleared only here, inside the resting-state branch where it was set.
                    World.Instance.IsRenderBatchActive = false;
                }
            }

            public void SetPlayer( UnitOwner player, UnitArchetype purchaseArchetype, bool bPurchase )
            {
                // With a null player nothing changes, and the card keeps whatever archetype and
                // texts it had before.
                if ( player == null )
                {
                    return;
                }
                m_archetype = purchaseArchetype;

                // Back to idle with a zero-time update, so the background part takes its idle pose
                // before its scale is read below.
                m_animSM.GoToState( "idle" );
                m_animSM.Update( 0.0f );         // Do a 0 time update to update the sprite

                // The idle scale captured here is the divisor Update uses. Taking it in any other
                // pose would make the unit's resting size wrong.
                m_baseBGSize = m_bgPart.ScaleOffset;

                // Set up the unit sprite in its resting state
                m_unitSprite.Size = World.Instance.Camera.ScreenSizeToWorldSize( UNIT_SCREENSIZE );
                // This size is not scaled by resolution. Update replaces it on the next frame with
                // the resolution- and animation-scaled size.
                m_unitSprite.PlayAnimNoBlend( "IDLE", true );
                // Recolours the unit sprite with the player's team colour.
                purchaseArchetype.TintUnit( m_unitSprite, player.TeamColor );

                // Set up rice text
                if ( bPurchase )
                {
                    // Rice label for purchases. A summon gets no rice text at all.
                    m_riceText = TBS.Properties.AllResources.UI_RICE + ":" + purchaseArchetype.m_purchaseCost.ToString();
                    // Spendable rice is Rice minus RicePromisedForAlliance. For example, 10 rice
                    // with 4 promised against a cost of 6 gives 6 >= 6, so the unit is affordable.
                    m_bCanPurchase = ( player.Rice - player.RicePromisedForAlliance ) >= purchaseArchetype.m_purchaseCost;
                }
                else
                {
                    m_bCanPurchase = true;
                    m_riceText = null;
                }

                // Set up stat text
                m_offStatText = ( purchaseArchetype.m_offense + 3 ).ToString();
                // The shown offense, set on the line above, is m_offense plus three (a stored 2
                // shows as 5). Defense is shown as stored.
                m_defStatText = purchaseArchetype.m_defense.ToString();

                // Set color
                if ( !bPurchase || ( player.Rice - player.RicePromisedForAlliance ) >= purchaseArchetype.m_purchaseCost )
                {
                    // Summons and affordable purchases are drawn untinted.
                    Color = Color.White;
                    m_unitSprite.Color = Color.White;
                }
                else
                {
                    // An unaffordable card is dimmed with the dialog's shared grey, and its unit
                    // sprite with a lighter grey.
                    Color = DialogShrineSummon.s_unavailableColor;
                    m_unitSprite.Color = new Color( 164, 164, 164, 255 );
                }
            }

            public void Select()
            {
                // selected plays and then settles in selected_idle, while the unit plays
                // Attack_targeting once instead of its looping idle.
                m_animSM.GoToState( "selected" );
                if ( m_unitSprite != null )
                {
                    m_unitSprite.PlayAnimNoBlend( "Attack_targeting", false );
                }
            }

            public void Deselect()
            {
                // Returns both the card and the unit to their looping idle animations.
                m_animSM.GoToState( "idle" );
                if ( m_unitSprite != null )
                {
                    m_unitSprite.PlayAnimNoBlend( "IDLE", true );
                }
            }
        }
    }
}
