/*
 * Checks the drop-down menu with a tap on its 40x40 header at (100,100). A tap starts an expand or
 * a collapse, which advances with the elapsed time passed to Update. A touch released over a
 * laid-out item raises Clicked with that item's id. Menu builds every fixture the same way, with
 * spacing 10, a 30x20 item with id 5 and a 40x40 screenshot with id 7. The drawing test shows the
 * screenshot until it is removed by type.
 */
using System.Collections.Generic;
using JalvoLor.Input;
using JalvoLor.UI.DropDown;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    [Collection("Game")]
    public class DropDownTests
    {
        private readonly GameFixture game;

        public DropDownTests(GameFixture game) => this.game = game;

        static InputState Tap(float x, float y)
        {
            var input = new InputState();
            // Only a gesture sample is added, so the state carries no touches.
            input.Gestures.Add(new GestureSample(GestureType.Tap, default, new Vector2(x, y), default, default, default));
            return input;
        }

        static InputState Release(float x, float y) =>
            new InputState { TouchState = new TouchCollection(new[] { new TouchLocation(1, TouchLocationState.Released, new Vector2(x, y)) }) };

        /// <summary>
        /// A null state uses the constructor that takes no starting state.
        /// </summary>
        DropDownMenu Menu(DropDownMenu.TransitionState? state, out DropDownElement item, out ScreenshotElement shot)
        {
            var texture = game.Solid(Color.White, 64, 64);
            var menu = state.HasValue
                ? new DropDownMenu(state.Value, texture, new Vector2(100, 100), 10, new Rectangle(0, 0, 40, 40), new Rectangle(0, 0, 40, 40))
                : new DropDownMenu(texture, new Vector2(100, 100), 10, new Rectangle(0, 0, 40, 40), new Rectangle(0, 0, 40, 40));
            item = new DropDownElement(1f, new Rectangle(0, 0, 30, 20), 5);
            shot = new ScreenshotElement(1f, new Rectangle(0, 0, 40, 40), game.Solid(Color.Blue, 50, 50), 7, game.Device);
            menu.Add(item);
            menu.Add(shot);
            return menu;
        }

        [Fact]
        public void TapExpandsAndCollapsesTheMenuAndItemsAreClicked()
        {
            var menu = Menu(null, out var item, out var shot);
            var clicked = new List<int>();
            var finished = new List<DropDownMenu.TransitionState>();
            menu.Clicked += (s, e) => clicked.Add(((DropDownElementSelectedEventArgs)e).ElementID);
            menu.TransitionFinished += (s, e) => finished.Add(((DropDownTransitionFinishedEventArgs)e).TransitionStarted);

            // On the frame of the tap, the item still sits at the collapsed position 110.
            menu.Update(GameFixture.Elapsed(100), Tap(110, 110));
            Assert.Equal(110f, item.Y);
            menu.Update(GameFixture.Elapsed(100), new InputState());
            // After another 100 ms, each element is expected at half its full offset below 110.
            // The item's offset is spacing 10 plus height 20, so it sits at 110 + 15 = 125. The
            // screenshot's offset is twice spacing plus height 40, so it sits at 110 + 50 = 160.
            Assert.Equal(110f + 0.5f * (10 + 20), item.Y);
            Assert.Equal(110f + 0.5f * 2 * (10 + 40), shot.Y);
            Assert.Equal(new[] { DropDownMenu.TransitionState.Expanded }, finished);

            // The release is aimed at the item's fully expanded top, 110 + 30 = 140, plus 5
            // pixels, which is inside its 20 pixel height.
            menu.Update(GameFixture.Elapsed(16), Release(item.X + 5, 110 + 30 + 5));
            Assert.Equal(new[] { 5 }, clicked);

            menu.Update(GameFixture.Elapsed(100), Tap(110, 110));
            // Tapping the header again starts a collapse and also raises Clicked, with id 0.
            Assert.Equal(new[] { 5, 0 }, clicked);
            menu.Update(GameFixture.Elapsed(100), new InputState());
            Assert.Equal(DropDownMenu.TransitionState.Collapsed, finished[^1]);
            // Once the menu has collapsed, a release over the item's collapsed position adds no
            // click.
            menu.Update(GameFixture.Elapsed(16), Release(item.X + 5, 110 + 5));
            Assert.Equal(new[] { 5, 0 }, clicked);
        }

        [Fact]
        public void MenuMadeOrSetExpandedLaysItsItemsOutOpen()
        {
            var made = Menu(DropDownMenu.TransitionState.Expanded, out var madeItem, out _);
            // A menu built expanded lays its item out fully open after a single zero-length
            // Update: 110 + 10 + 20 = 140.
            made.Update(GameFixture.Elapsed(0), new InputState());
            Assert.Equal(110f + 10 + 20, madeItem.Y);

            var set = Menu(null, out var setItem, out _);
            set.SetState(DropDownMenu.TransitionState.Expanded);
            set.Update(GameFixture.Elapsed(0), new InputState());
            Assert.Equal(110f + 10 + 20, setItem.Y);

            // These elements have scale 0.5, so each 200x120 rectangle counts as 100x60.
            var scaled = new DropDownMenu(DropDownMenu.TransitionState.Expanded, game.Solid(Color.White), new Vector2(100, 100), 10, new Rectangle(0, 0, 40, 40), new Rectangle(0, 0, 40, 40));
            var first = new DropDownElement(0.5f, new Rectangle(0, 0, 200, 120), 1);
            var second = new DropDownElement(0.5f, new Rectangle(0, 0, 200, 120), 2);
            scaled.Add(first);
            scaled.Add(second);
            scaled.Update(GameFixture.Elapsed(0), new InputState());
            // The expected X works out to 100 + 20 - 50 - 2.5 = 67.5. Here 20 is half the 40 pixel
            // header and 50 is half the scaled width.
            Assert.Equal(100f + 20 - 50 - 2.5f, first.X);
            Assert.Equal(110f + 10 + 60, first.Y);
            // The first element sits at 110 + 10 + 60 = 180. Each later element sits spacing plus
            // scaled height further down, at 250.
            Assert.Equal(first.Y + 10 + 60, second.Y);
        }

        [Fact]
        public void DrawShowsTheResizedScreenshotUntilItIsRemoved()
        {
            var menu = Menu(DropDownMenu.TransitionState.Expanded, out _, out var shot);
            menu.Update(GameFixture.Elapsed(0), new InputState());
            // A default Color array is transparent black, so the frame texture passed to Draw is
            // fully transparent.
            var frame = new Texture2D(game.Device, 40, 40);
            var clear = new Color[40 * 40];
            frame.SetData(clear);
            Color[] Draw() => game.DrawSprites(batch => menu.Draw(batch, frame), 300, 300);

            var pixels = Draw();
            int centreX = (int)(shot.X + 20), centreY = (int)(shot.Y + 20);
            // The 50x50 blue screenshot is expected to fill the 40x40 element, so its centre pixel
            // is blue.
            Assert.Equal(Color.Blue, pixels[centreY * 300 + centreX]);
            // Pixel (105,105) lies in the white header drawn at (100,100).
            Assert.Equal(Color.White, pixels[105 * 300 + 105]);

            menu.RemoveElement(typeof(ScreenshotElement));
            Assert.NotEqual(Color.Blue, Draw()[centreY * 300 + centreX]);
        }
    }
}
