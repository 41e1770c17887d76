/*
 * Tests the vertical and horizontal scroll areas with subclasses that draw in known colours. Items
 * are 100x50 red blocks with ids 1 and up, and the scroll bars are drawn lime. The areas are moved
 * only by gesture samples passed to Update. DragAndRelease then runs enough idle frames for any
 * glide or pull-back to settle before positions are compared. The areas need particular TouchPanel
 * gestures to be enabled, so the constructor enables them for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvoLor.Input;
using JalvoLor.UI.Scroll;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    [Collection("Game")]
    public class ScrollTests
    {
        private readonly GameFixture game;
        /// <summary>
        /// The texture is static because the nested item and bar classes draw with it. Each test
        /// constructor replaces it.
        /// </summary>
        private static Texture2D white;

        public ScrollTests(GameFixture game)
        {
            this.game = game;
            white = game.Solid(Color.White);
            // These four gestures are enabled here because AreaRefusesWithoutItsGestures shows
            // that an area cannot be built with only Tap enabled.
            TouchPanel.EnabledGestures = GestureType.Tap | GestureType.HorizontalDrag | GestureType.VerticalDrag | GestureType.DragComplete;
        }

        class Item : ScrollElement
        {
            public Item(int id) : base(id) { }
            public override float ActualWidth => 100;
            public override float ActualHeight => 50;
            public override void Draw(SpriteBatch spriteBatch) => spriteBatch.Draw(white, new Rectangle((int)Position.X, (int)Position.Y, 100, 50), Color.Red);
        }

        class List : VerticalScroll
        {
            public List(GraphicsDevice graphics, int count = 10) : base(new Vector2(0, 0), 0, new Vector2(5, 5), 110, 200, Items(count), graphics)
            {
                MaxSpeed = 1000; SpeedMultiplier = 10; Deacceleration = 0.9f;
                // The bar is stored in the inherited scrollBar field and is also kept in Bar so
                // the tests can read its rectangle and visibility.
                scrollBar = Bar = new VBar(this);
            }
            public VBar Bar;
        }

        class Row : HorizontalScroll
        {
            public Row(GraphicsDevice graphics) : base(new Vector2(0, 0), 0, new Vector2(5, 5), 200, 60, Items(), graphics)
            {
                MaxSpeed = 1000; SpeedMultiplier = 10; Deacceleration = 0.9f;
                scrollBar = Bar = new HBar(this);
            }
            public HBar Bar;
        }

        class VBar : VScrollBar
        {
            public VBar(VerticalScroll area) : base(area) { }
            public override void Draw(SpriteBatch spriteBatch) => spriteBatch.Draw(white, BarDestinationRectangle, Color.Lime);
        }

        class HBar : HScrollBar
        {
            public HBar(HorizontalScroll area) : base(area, 4) { }
            public override void Draw(SpriteBatch spriteBatch) => spriteBatch.Draw(white, BarDestinationRectangle, Color.Lime);
        }

        /// <summary>
        /// Ids start at 1, so the item at index i has id i + 1.
        /// </summary>
        static ScrollElement[] Items(int count = 10) => Enumerable.Range(1, count).Select(i => (ScrollElement)new Item(i)).ToArray();

        static InputState Gesture(GestureType type, float x, float y, float dx = 0, float dy = 0)
        {
            var input = new InputState();
            input.Gestures.Add(new GestureSample(type, default, new Vector2(x, y), default, new Vector2(dx, dy), default));
            return input;
        }

        /// <summary>Drags, releases, then updates until the area is idle again; returns the positions it went through.</summary>
        static List<float> DragAndRelease(ScrollArea area, GestureType drag, float dx, float dy, Func<float> position)
        {
            var seen = new List<float>();
            area.Update(GameFixture.Elapsed(100), Gesture(drag, 50, 30, dx, dy));
            area.Update(GameFixture.Elapsed(100), new InputState());
            seen.Add(position());
            area.Update(GameFixture.Elapsed(100), Gesture(GestureType.DragComplete, 0, 0));
            for (int i = 0; i < 200; i++)
            {
                area.Update(GameFixture.Elapsed(100), new InputState());
                seen.Add(position());
            }
            return seen;
        }

        [Fact]
        public void AreaRefusesWithoutItsGestures()
        {
            TouchPanel.EnabledGestures = GestureType.Tap;
            Assert.ThrowsAny<Exception>(() => new List(game.Device));
        }

        [Fact]
        public void VerticalDragScrollsAndTheAreaReturnsInsideItsBounds()
        {
            var list = new List(game.Device);
            var barTop = list.Bar.BarDestinationRectangle.Y;
            Assert.True(list.Bar.Visible);
            // Ten 50 pixel items need a visible bar in the 200 pixel high list, while three do
            // not.
            Assert.False(new List(game.Device, 3).Bar.Visible);

            list.Update(GameFixture.Elapsed(100), Gesture(GestureType.HorizontalDrag, 50, 30, 0, -40));
            list.Update(GameFixture.Elapsed(100), new InputState());
            // The list ignores a horizontal drag, and the elements stay at the 5 pixel top offset.
            Assert.Equal(5f, list.ScrollElementsY);

            var seen = DragAndRelease(list, GestureType.VerticalDrag, 0, -40, () => list.ScrollElementsY);
            // Dragging up by 40 moves the elements above 5, and the bar moves down.
            Assert.True(seen[0] < 5f);
            Assert.True(list.Bar.BarDestinationRectangle.Y > barTop);

            seen = DragAndRelease(list, GestureType.VerticalDrag, 0, 40, () => list.ScrollElementsY);
            Assert.True(seen.Max() > 5f);
            // Dragging down from the top lets the elements pass 5 for a while. They then settle
            // back between 0 and 5, and the bar returns to its starting top.
            Assert.InRange(seen[^1], 0f, 5f);
            Assert.Equal(barTop, list.Bar.BarDestinationRectangle.Y);
        }

        [Fact]
        public void HorizontalDragScrollsAndTheBarFollows()
        {
            var row = new Row(game.Device);
            var barLeft = row.Bar.BarDestinationRectangle.X;

            var seen = DragAndRelease(row, GestureType.HorizontalDrag, -40, 0, () => row.ScrollElementsX);

            Assert.True(seen[0] < 5f);
            Assert.True(row.Bar.Visible);
            Assert.True(row.Bar.BarDestinationRectangle.X > barLeft);
            // After the release, the row's right edge must still reach at least 5 pixels inside
            // the area's right side.
            Assert.True(row.ScrollElementsX + row.ScrollElementsWidth >= row.Right - 5);
        }

        [Fact]
        public void TapOnAnIdleElementRaisesItsId()
        {
            var list = new List(game.Device);
            var pressed = new List<int>();
            list.ElementPressed += (s, e) => pressed.Add(((ScrollArea.PressedElementIDArgs)e).ID);

            // The tap is at y = 5 + 50 + 10, which is 10 pixels past the 50 pixel first item below
            // the 5 pixel offset, so it lands on id 2.
            list.Update(GameFixture.Elapsed(16), Gesture(GestureType.Tap, 50, 5 + 50 + 10));

            Assert.Equal(new[] { 2 }, pressed);
        }

        [Fact]
        public void DrawClipsToTheArea()
        {
            var list = new List(game.Device);

            var pixels = game.Draw(list.Draw, 300, 300);

            // Pixel (50,100) is on an item.
            Assert.Equal(Color.Red, pixels[100 * 300 + 50]);
            // Pixel (107,20) is on the bar near the right edge of the 110 pixel wide list.
            Assert.Equal(Color.Lime, pixels[20 * 300 + 107]);
            // Row 250 is below the 200 pixel height, so the items drawn there must be clipped
            // away.
            Assert.Equal(Color.Black, pixels[250 * 300 + 50]);
        }
    }
}
