/*
 * Checks that Engine3D's Timer records named spans in the order they were started, that reset
 * clears them, and that reset drops a running span.
 */
using System.Linq;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    public class TimerTests
    {
        [Fact]
        public void RecordsNamedSpansInOrder()
        {
            var timer = new global::Engine3D.Timer();

            timer.stop();
            timer.start("load");
            timer.start("draw");
            timer.stop();

            Assert.Equal(new[] { "load", "draw" }, timer.timers.Select(t => t.name));
            Assert.All(timer.timers, t => Assert.True(t.elapsed >= 0));
            timer.reset();
            Assert.Empty(timer.timers);

            timer.start("a");
            System.Threading.Thread.Sleep(80);
            timer.reset();
            timer.start("b");
            System.Threading.Thread.Sleep(10);
            timer.stop();
            Assert.Equal("b", Assert.Single(timer.timers).name);
            // The 10 ms span of b must land between 0.005 and 0.06; the 80 ms spent in a before
            // reset would exceed that if it carried over.
            Assert.InRange(timer.timers[0].elapsed, 0.005f, 0.06f);
        }
    }
}
