/*
 * Gives every thread its own Random. The generator is created the first time that thread reads
 * Instance, using a seed from a shared counter. The counter starts at a random value and is
 * atomically increased, so two threads never start with the same seed.
 */
using System;
using System.Threading;

namespace JalvoLor.Utils
{
    /// <summary>
    /// Helper class for generating a thread-safe random number. 
    /// </summary>
    public static class RandomHelper
    {
        /// <summary>
        /// Thread-safe Random number object, thread based.
        /// </summary>
        [ThreadStatic]
        private static Random rng;

        /// <summary>
        /// A random number generator, unique per thread. This is a workaround to thread safety issues with Random().
        /// </summary>
        public static Random Instance
        {
            get
            {
                if (rng == null)
                {
                    // Interlocked makes concurrent first reads on different threads receive
                    // different values; at int.MaxValue the increment wraps to int.MinValue.
                    var seed = Interlocked.Increment(ref seedCounter);
                    rng = new Random(seed);
                }
                return rng;
            }
        }

        /// <summary>
        /// Used as a seed to create the first random number instance.
        /// </summary>
        private static int seedCounter = new Random().Next();
    }
}
