// Stand-in for the phone XNA's GameTimer event data, which MonoGame lacks:
// the host makes one a frame from the frame's elapsed time.
using System;

namespace Microsoft.Xna.Framework
{
	public class GameTimerEventArgs : EventArgs
	{
		public GameTimerEventArgs(TimeSpan elapsedTime)
		{
			ElapsedTime = elapsedTime;
		}

		public TimeSpan ElapsedTime { get; private set; }
	}
}
