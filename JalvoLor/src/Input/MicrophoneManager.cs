/*
 * Turns microphone input into a loudness figure compared against a learned background level. The
 * singleton's constructor hooks the buffer event and starts recording, and each event's read is
 * reduced to a root-mean-square volume. For fifteen seconds that volume only trains Noise, and
 * then the handler stops the microphone. After Start is called again, each buffer sets the
 * reported volume and nudges Noise slowly, always within 125 to 8000.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace JalvoLor.Input
{
    /// <summary>
    /// Class to manage the device microphone.
    /// </summary>
    public class MicrophoneManager
    {
        /// <summary>
        /// The length of time to sample ambient noise in milliseconds.
        /// </summary>
        private const int SAMPLE_TIME = 15000;

        /// <summary>
        /// Weight of each new reading while learning; the old Noise keeps the other 0.6, so the
        /// weights add up to one.
        /// </summary>
        private const double ALPHA = 0.4;

        /// <summary>
        /// Weight of each new reading after learning, so Noise drifts only slowly.
        /// </summary>
        private const double BETA = 0.05;

        private byte[] buffer;

        /// <summary>
        /// Set only after the learning period; Start and Stop reset it to zero.
        /// </summary>
        private int latestVolume;

        private bool isSampling;

        private static MicrophoneManager instance;

        private Stopwatch timer;

        /// <summary>
        /// Gets the one and only MicrophoneManager.
        /// </summary>
        public static MicrophoneManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MicrophoneManager();
                }
                return instance;
            }
        }

        public double Noise { get; private set; }

        /// <summary>
        /// Gets the latest volume read from the microphone.
        /// </summary>
        /// <returns>The volume.</returns>
        public int Volume
        {
            get
            {
                // Readings at or below the background level are reported as zero.
                return latestVolume > Noise ? latestVolume : 0;
            }
        }

        private Microphone microphone = Microphone.Default;

        private MicrophoneManager()
        {
            microphone.BufferReady += new EventHandler<EventArgs>(microphone_BufferReady);
            microphone.BufferDuration = TimeSpan.FromMilliseconds(100);
            // Holds one 100 ms buffer; GetData fills as much of it as has been captured.
            buffer = new byte[microphone.GetSampleSizeInBytes(microphone.BufferDuration)];
            Noise = 0;

            isSampling = true;
            timer = new Stopwatch();
            timer.Start();
            Start();
        }

        public void Start()
        {
            if (microphone.State != MicrophoneState.Started)
            {
                microphone.Start();
                latestVolume = 0;

                // A Noise level below 125, such as the initial zero, is raised to 100 before
                // recording.
                Noise = Noise < 125 ? 100 : Noise;
            }
        }

        public void Stop()
        {
            if (microphone.State == MicrophoneState.Started)
            {
                microphone.Stop();
                // Integer division, so a latest volume of 3000 gives 300, which is kept because it
                // lies between 125 and 8000.
                Noise = MathHelper.Clamp(latestVolume / 10, 125f, 8000f);
                latestVolume = 0;
            }
        }

        private int GetVolumeFromBuffer(int count)
        {
            double total = 0;
            ushort lo, hi;
            short word;

            for (int i = 0; i < count - 1; i += 2)
            {
                lo = buffer[i];
                hi = buffer[i + 1];
                // Joins two bytes into a signed 16-bit little-endian sample; samples 3 and -4 give
                // (9 + 16) / 2 = 12.5, root 3.5, floored to 3.
                word = (short)(lo | (hi << 8));
                total += Math.Pow(word, 2);
            }

            total /= (count / 2.0);
            return (int)Math.Floor(Math.Sqrt(total));
        }

        private void microphone_BufferReady(object sender, EventArgs e)
        {
            int volume = GetVolumeFromBuffer(microphone.GetData(buffer));

            if (isSampling)
            {
                if (timer.ElapsedMilliseconds >= SAMPLE_TIME)
                {
                    timer.Stop();
                    timer = null;
                    isSampling = false;
                    // Stops the microphone itself, so the learned Noise stays rather than Stop's rule.
                    microphone.Stop();
                    return;
                }
                else
                {
                    if (Noise == 0)
                    {
                        Noise = volume;
                    }
                    else
                    {
                        Noise = Noise * 0.6 + volume * ALPHA;
                    }
                }
            }
            else
            {
                latestVolume = volume;

                // Loud input does not raise the background; with Noise 200, a volume of 300 gives
                // 190 + 15 = 205, and 400 changes nothing.
                if (volume < (Noise * 2))
                {
                    Noise = (Noise * 0.95) + (volume * BETA);
                }
            }

            Noise = MathHelper.Clamp((float)Noise, 125, 8000);
        }
    }
}
