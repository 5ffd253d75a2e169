/*
 * Drives the engine's UI from made-up device states: key frames go through InputManager.Update,
 * touch frames through GestureManager.Update. The tests then check the results: menu selection,
 * text box typing, exclusive key delegates, gesture kinds, list box, letterbox placement and
 * option removal. A key press is one frame with the key held and then an empty frame to release
 * it, since a held key fires only on its first frame. Each test starts from ResetWorld or a
 * gesture Reset and undoes its registrations, focus and GameManager in finally, so the shared
 * singletons carry nothing into the next test.
 */
using System;
using System.Collections.Generic;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace TBS.Tests
{
    /// <summary>
    /// Input goes in through InputManager.Update with made-up device states, the way World.Update
    /// feeds it each frame. World, InputManager and GestureManager are singletons, so these tests
    /// run in the "World" collection, one at a time.
    /// </summary>
    [Collection("World")]
    public class UIInputTests
    {
        private static GameTime Frame(float seconds)
        {
            // Total time stays zero; only the elapsed time given here advances each frame.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// One frame with exactly these keys held, no mouse, pads or touches.
        /// </summary>
        private static void Keyboard(params Keys[] keys)
        {
            // Four default pad states and an empty touch collection, so only the keyboard gives
            // input this frame.
            InputManager.Instance.Update(Frame(0.25f), new KeyboardState(keys), new MouseState(),
                new GamePadState[4], new TouchCollection());
        }

        /// <summary>
        /// Finalizes the world, then gives it a 1280x720 camera at z 10 looking at the origin, so
        /// every test that calls this starts from the same view.
        /// </summary>
        private static void ResetWorld()
        {
            World.Finalize();
            World.Instance.Camera = new Camera(1280, 720, new Vector3(0.0f, 0.0f, 10.0f), Vector3.Zero);
            // Let go of whatever keys an earlier test left held.
            Keyboard();
        }

        /// <summary>
        /// Three items stacked at y -40, 0 and 40, so index 1 is the middle one. It records each
        /// index it is told of and counts Stop calls, so the test can check the manager stopped it
        /// once and the cleanup can skip a second Stop.
        /// </summary>
        private class ThreeItemMenu : DialogMenuList
        {
            public List<int> Selected = new List<int>();
            public int Stops;

            public ThreeItemMenu()
            {
                AddMenuItem(0, -40, "one", "Console");
                AddMenuItem(0, 0, "two", "Console");
                AddMenuItem(0, 40, "three", "Console");
            }

            protected override void OnSelected(int menuIndex)
            {
                // Records the index only; base OnSelected is not called.
                Selected.Add(menuIndex);
            }

            public override void Stop()
            {
                Stops++;
                base.Stop();
            }
        }

        [Fact]
        public void MenuListMovesDownSelectsAndIsClosed()
        {
            ResetWorld();
            GameManager gm = new GameManager();
            World.Instance.GameManager = gm;
            ThreeItemMenu menu = new ThreeItemMenu();
            try
            {
                gm.AddDialog(menu);
                // The first update only runs out the initial input delay.
                gm.Update(Frame(0.25f));

                // Down is held for one manager update and released on the next, which moves the
                // menu from item 0 to item 1.
                Keyboard(Keys.Down);
                gm.Update(Frame(0.25f));
                Keyboard();
                gm.Update(Frame(0.25f));

                // Enter selects the item the down press moved to; nothing is chosen before.
                Assert.Empty(menu.Selected);
                // The selection shows up straight after this input frame, with no gm.Update in
                // between, so it happens while InputManager processes the Enter press.
                Keyboard(Keys.Enter);
                Assert.Equal(new[] { 1 }, menu.Selected);
                Assert.True(menu.IsDone());

                // The game manager stops and drops the finished dialog at its next update.
                gm.Update(Frame(0.25f));
                Assert.Equal(1, menu.Stops);
                Assert.Null(gm.GetCurrentDialog());

                // A stopped menu no longer hears its keys.
                Keyboard();
                Keyboard(Keys.Enter);
                Assert.Equal(new[] { 1 }, menu.Selected);
            }
            finally
            {
                // Stops only if the manager did not, then unsets the GameManager so later tests do
                // not see it.
                if (menu.Stops == 0)
                    menu.Stop();
                World.Instance.GameManager = null;
            }
        }

        [Fact]
        public void FocusedTextBoxTakesTypedCharactersUpToItsMaximum()
        {
            ResetWorld();
            UITextBox box = new UITextBox();
            // Three characters at most: of H, I, 1, X and Y only "hi1" fits, and X and Y are
            // dropped.
            box.InputCharacterMax = 3;
            try
            {
                // Without the focus typing goes nowhere.
                Keyboard(Keys.Q);
                Keyboard();
                Assert.Equal("", box.GetString());

                // Focus is what lets keys reach the box; with it off, Q left the text empty.
                box.HasFocus = true;
                Keys[] typed = { Keys.H, Keys.I, Keys.D1, Keys.X, Keys.Y };
                for (int i = 0; i < typed.Length; ++i)
                {
                    Keyboard(typed[i]);
                    Keyboard();
                }
                Assert.Equal("hi1", box.GetString());

                // Back makes room again; Shift types capitals.
                Keyboard(Keys.Back);
                Keyboard();
                // Shift goes down a frame before Z, so Z is the only new key in a frame where
                // Shift is already held, and it types "Z" in the slot Back freed.
                Keyboard(Keys.LeftShift);
                Keyboard(Keys.LeftShift, Keys.Z);
                Keyboard();
                Assert.Equal("hiZ", box.GetString());
            }
            finally
            {
                // Drops focus so later keyboard frames type nothing into this box.
                box.HasFocus = false;
            }
        }

        [Fact]
        public void ExclusiveKeyDelegateShutsOutThePlainOnesUntilRemoved()
        {
            ResetWorld();
            List<string> heard = new List<string>();
            InputManager.DelegateOnKeyEvent dialog = (o, k) => heard.Add("dialog");
            InputManager.DelegateOnKeyEvent textBox = (o, k) => heard.Add("textBox");
            object owner = new object();
            InputManager im = InputManager.Instance;
            try
            {
                im.AssignOnKeyDownDelegate(Keys.Space, dialog, owner);
                // The last argument makes textBox exclusive. While it is registered, the Space
                // press reaches only it and not the plain dialog delegate on the same key.
                im.AssignOnKeyDownDelegate(Keys.Space, textBox, owner, true);
                Keyboard(Keys.Space);
                // Held keys fire once, on the press.
                Keyboard(Keys.Space);
                Assert.Equal(new[] { "textBox" }, heard.ToArray());

                im.RemoveOnKeyDownDelegate(Keys.Space, textBox, owner);
                // Space is released so the next frame is a new press; after removal that press
                // reaches the plain delegate.
                Keyboard();
                Keyboard(Keys.Space);
                Assert.Equal(new[] { "textBox", "dialog" }, heard.ToArray());
            }
            finally
            {
                // Both delegates are removed so the singleton InputManager keeps none from this
                // test, even after a failed assert.
                im.RemoveOnKeyDownDelegate(Keys.Space, dialog, owner);
                im.RemoveOnKeyDownDelegate(Keys.Space, textBox, owner);
            }
        }

        /// <summary>
        /// Declines the down, motion and up events and logs only the kind of the first touch of
        /// each gesture, returning true for it.
        /// </summary>
        private class GestureLog : IGestureListener
        {
            public List<GestureManager.Touch.Type> Types = new List<GestureManager.Touch.Type>();

            public bool TouchGestureDownEvent(GestureManager.Touch touch) { return false; }
            public bool TouchGestureMotionEvent(GestureManager.Touch touch) { return false; }
            public bool TouchGestureUpEvent(GestureManager.Touch touch) { return false; }

            public bool TouchGestureEvent(GestureManager.Touch[] touches)
            {
                Types.Add(touches[0].type);
                return true;
            }
        }

        private static void Touches(params TouchLocation[] touches)
        {
            // Each call is one 0.05 s touch frame.
            GestureManager.Instance.Update(Frame(0.05f), new TouchCollection(touches));
        }

        [Fact]
        public void GesturesTellTapsDoubleTapsAndDragsApart()
        {
            // Thresholds are set before Reset. The second tap lands about 3.6 from the first (3
            // and 2 apart), inside 18, so it reads as a double tap. The drag touch moves 5 units,
            // inside 12, then 40 units from its start, past 12.
            GestureManager.DragLength = 12.0f;
            GestureManager.DoubleTapLength = 18.0f;
            GestureManager.Instance.Reset();
            GestureLog log = new GestureLog();
            GestureManager.Instance.RegisterGestureListener(log);
            try
            {
                Touches(new TouchLocation(1, TouchLocationState.Pressed, new Vector2(100, 100)));
                Touches(new TouchLocation(1, TouchLocationState.Released, new Vector2(100, 100)));
                // A second quick tap close by is a double tap.
                Touches(new TouchLocation(2, TouchLocationState.Pressed, new Vector2(103, 102)));
                Touches(new TouchLocation(2, TouchLocationState.Released, new Vector2(103, 102)));
                // Moving further than DragLength makes a drag.
                Touches(new TouchLocation(3, TouchLocationState.Pressed, new Vector2(300, 300)));
                Touches(new TouchLocation(3, TouchLocationState.Moved, new Vector2(305, 300)));
                Touches(new TouchLocation(3, TouchLocationState.Moved, new Vector2(340, 300)));
                Touches(new TouchLocation(3, TouchLocationState.Released, new Vector2(340, 300)));

                Assert.Equal(new[]
                {
                    GestureManager.Touch.Type.TapInstant,
                    GestureManager.Touch.Type.DoubleTap,
                    GestureManager.Touch.Type.DragStart,
                    GestureManager.Touch.Type.Drag,
                    GestureManager.Touch.Type.DragDone
                }, log.Types.ToArray());
            }
            finally
            {
                // Unregistered and reset so the singleton keeps neither this listener nor pending
                // touches.
                GestureManager.Instance.UnregisterGestureListener(log);
                GestureManager.Instance.Reset();
            }
        }

        [Fact]
        public void ListBoxWithNoEnabledItemTakesAnUpPress()
        {
            ResetWorld();
            World.Instance.GameManager = new GameManager();
            UIListBox list = new UIListBox();
            UIWidget item = new UIWidget();
            // The only item is disabled, so there is nothing an Up press could move the selection
            // to.
            item.Enabled = false;
            list.AddItem(item);
            try
            {
                list.HasFocus = true;
                // Up is fed through InputManager before list.Update runs this frame.
                Keyboard(Keys.Up);
                list.Update(Frame(0.25f));
                // Nothing can be chosen, so the list stays without a selection.
                Assert.Equal(-1, list.SelectedIndex);
            }
            finally
            {
                list.HasFocus = false;
                // Releases Up so it is not held in the next test's first frame.
                Keyboard();
                World.Instance.GameManager = null;
            }
        }

        [Fact]
        public void LetterBoxedListOnAWindowWiderThan16To9ScalesByHeightBetweenThePillars()
        {
            ResetWorld();
            World.Instance.Camera = new Camera(2400, 1080, new Vector3(0.0f, 0.0f, 10.0f), Vector3.Zero);
            World.Instance.GameManager = new GameManager();
            try
            {
                LetterBoxedListBox list = new LetterBoxedListBox();
                list.LetterBox(100, 100);
                list.OnGraphicsDeviceReset();

                // The 16:9 area is 1920x1080, 240 in from the left: base (100, 100) at 1.5.
                Assert.Equal(390.0, (double)list.ScreenPosition.X, 3);
                // Worked numbers: the pillar is (2400 - 1920) / 2 = 240 and 1.5 is 1080 / 720, so
                // X = 240 + 100 * 1.5 = 390. There is no bar above, so Y = 100 * 1.5 = 150.
                Assert.Equal(150.0, (double)list.ScreenPosition.Y, 3);
            }
            finally
            {
                World.Instance.GameManager = null;
            }
        }

        [Fact]
        public void OptionSelectorKeepsShowingItsChoiceWhenAnEarlierOptionGoes()
        {
            ResetWorld();
            World.Instance.GameManager = new GameManager();
            try
            {
                UIOptionSelectorBox box = new UIOptionSelectorBox();
                UIWidget a = new UIWidget(), b = new UIWidget(), c = new UIWidget();
                box.AddOptionWidget(a);
                box.AddOptionWidget(b);
                box.AddOptionWidget(c);
                // Option 2 is widget c.
                box.SelectedOption = 2;

                box.RemoveOption(0);

                // Removing option 0 shifts c down to index 1, so the selection follows c. c stays
                // shown and b, now at the old index 2's neighbour, stays hidden.
                Assert.Equal(1, box.SelectedOption);
                Assert.True(c.Visible);
                Assert.False(b.Visible);
            }
            finally
            {
                World.Instance.GameManager = null;
            }
        }
    }
}
