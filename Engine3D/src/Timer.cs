/*
 * Records named time spans in seconds on one shared instance: start ends the running span and
 * begins a new one, stop ends it, and reset clears the list.
 */
using System.Collections.Generic;

namespace Engine3D
{
    public class Timer
    {
        public struct TTimerKey
        {
            public string name;
            public float elapsed;
        }
		public List<TTimerKey> timers = new List<TTimerKey>();
		System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
		public void start(string str)
		{
			if (current_key != "")
			{
				TTimerKey tkey;
				tkey.name = current_key;
				// Whole milliseconds divided by 1000; for example, 1500 gives 1.5.
				tkey.elapsed = watch.ElapsedMilliseconds / 1000.0f;
				timers.Add(tkey);
				watch.Stop(); watch.Reset();
			}
			current_key = str;
			watch.Start();
		}
		public void stop()
		{
			if (current_key != "")
			{
				TTimerKey tkey;
				tkey.name = current_key;
				tkey.elapsed = watch.ElapsedMilliseconds / 1000.0f;
				timers.Add(tkey);
			}
			// An empty key marks that no span is running.
			current_key = "";
			watch.Stop(); watch.Reset();
		}
		public void reset()
		{
			current_key = "";
			timers.Clear();
			watch.Stop(); watch.Reset();
		}
		static public Timer instance = new Timer();
		string current_key = "";
    };
}
