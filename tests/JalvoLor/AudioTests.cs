/*
 * Exercises the AudioManager singleton's sound and music switches and MicrophoneManager's noise
 * learning by playing real tones and a song. Pump drives AudioManager.Update in 10 ms steps so
 * that changes depending on polling take effect. Each test leaves SoundOn false in a finally block
 * for the tests that follow.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JalvoLor.Audio;
using JalvoLor.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    /// <summary>Sound goes to the PulseAudio null sink; its monitor is the microphone.</summary>
    [Collection("Game")]
    public class AudioTests
    {
        /// <summary>
        /// Takes the fixture only so the shared Game exists before audio is touched.
        /// </summary>
        public AudioTests(GameFixture game) { }

        /// <summary>A 440 Hz tone, 16-bit mono, loud unless told otherwise.</summary>
        static SoundEffect Tone(double seconds, int amplitude = 20000)
        {
            // Uses 22050 samples a second at two bytes each, stored low byte first.
            var samples = new byte[(int)(22050 * seconds) * 2];
            for (int i = 0; i < samples.Length / 2; i++)
            {
                short value = (short)(amplitude * Math.Sin(2 * Math.PI * 440 * i / 22050));
                samples[2 * i] = (byte)value;
                samples[2 * i + 1] = (byte)(value >> 8);
            }
            return new SoundEffect(samples, 22050, AudioChannels.Mono);
        }

        static void Pump(int milliseconds, Func<bool> until = null)
        {
            var watch = Stopwatch.StartNew();
            // Stops at the time limit or as soon as until returns true, whichever comes first.
            while (watch.ElapsedMilliseconds < milliseconds && (until == null || !until()))
            {
                AudioManager.Instance.Update();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void SoundsAndMusicPlayOnlyWithSoundOn()
        {
            var audio = AudioManager.Instance;
            var tone = Tone(1);
            audio.SoundOn = false;
            audio.PlaySound(tone);
            Assert.False(audio.SoundPlaying);

            audio.SoundOn = true;
            try
            {
                audio.PlaySound(tone);
                audio.PlaySound(tone, out var instance);
                Assert.True(audio.SoundPlaying);
                audio.PauseAllSounds();
                Assert.Equal(SoundState.Paused, instance.State);
                // Paused instances do not count as playing.
                Assert.False(audio.SoundPlaying);
                audio.ResumeAllSounds();
                Assert.Equal(SoundState.Playing, instance.State);
                audio.StopSounds();
                // StopSounds disposes the instances it stops, not merely halting them.
                Assert.True(instance.IsDisposed);
                Assert.False(audio.SoundPlaying);

                audio.PlaySound(Tone(0.05), out var shortOne);
                Pump(2000, () => shortOne.State == SoundState.Stopped);
                // One more Update after the tone has stopped must leave SoundPlaying false.
                audio.Update();
                Assert.False(audio.SoundPlaying);

                var song = Song.FromUri("tone", new Uri(Path.Combine(AppContext.BaseDirectory, "Data", "tone.ogg")));
                audio.PlayMusic(song, true);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.True(MediaPlayer.IsRepeating);
                audio.StopMusic();
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                audio.PlayMusic(song, false);
                Assert.False(MediaPlayer.IsRepeating);
                audio.StopAllMusic();
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);

                audio.PlaySound(tone, out instance);
                audio.PlayMusic(song, false);
                // Switching sound off disposes the playing sound and stops the music.
                audio.SoundOn = false;
                Assert.True(instance.IsDisposed);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            }
            finally
            {
                audio.SoundOn = false;
            }
        }

        [Fact]
        public void MicrophoneLearnsTheHumThenHearsOnlyWhatIsLouder()
        {
            AudioManager.Instance.SoundOn = true;
            MicrophoneManager microphone;
            try
            {
                // A hum through the 15 s learning, which ends by stopping the microphone, then silence.
                AudioManager.Instance.PlaySound(Tone(20, 2000), out var hum);
                microphone = MicrophoneManager.Instance;
                Pump(20000, () => Microphone.Default.State == MicrophoneState.Stopped);
                hum.Stop();
                // The learned noise must fall between 500 and 2000 for a hum that peaks at 2000.
                Assert.InRange(microphone.Noise, 500, 2000);
                microphone.Start();
                Pump(500);
                // Against the learned level, silence reads as volume 0.
                Assert.Equal(0, microphone.Volume);

                AudioManager.Instance.PlaySound(Tone(1.5));
                int loudest = 0;
                // The until check also keeps the highest Volume seen, so a single peak above 5000
                // from the amplitude-20000 tone is enough.
                Pump(3000, () => (loudest = Math.Max(loudest, microphone.Volume)) > 5000);
                Assert.True(loudest > 5000);
                Pump(2000);
                // Once the 1.5 s tone is over, the volume must fall back to 0.
                Assert.Equal(0, microphone.Volume);
            }
            finally
            {
                AudioManager.Instance.SoundOn = false;
            }

            microphone.Stop();
            // After stopping, Noise stays at least 125 and Volume reads 0.
            Assert.True(microphone.Noise >= 125);
            Assert.Equal(0, microphone.Volume);
            // A later start and stop must not throw.
            microphone.Start();
            microphone.Stop();
        }
    }
}
