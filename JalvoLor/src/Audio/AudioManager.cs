using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace JalvoLor.Audio
{
	/// <summary>
	/// Tracks sound-effect instances and background music through one lazily created instance.
	/// Sound starts off, and while it is off PlaySound and PlayMusic do nothing. Turning sound off
	/// stops the music and stops and disposes every tracked effect. Update is meant to run every
	/// frame: it disposes finished instances, drops them from the list and calls
	/// FrameworkDispatcher.Update, which XNA audio needs to be called regularly.
	/// </summary>
	public class AudioManager
	{
		private bool soundOn;    
		private LinkedList<SoundEffectInstance> soundsList;
        private static AudioManager audioManager;

		public static AudioManager Instance
        {
			get
            {
				if (audioManager == null)
                {
					audioManager = new AudioManager();
				}
				return audioManager;
			}
		}

		public bool SoundOn
        {
			get
			{
				return Instance.soundOn;
			}
			set
            {
				Instance.soundOn = value;
				if (!value)
                {
					StopMusic();
					StopSounds();
				}
			}
		}

		public bool SoundPlaying {
			get {
				if (soundOn) {
					foreach (SoundEffectInstance instance in soundsList) {
						if (!instance.IsDisposed && (instance.State == SoundState.Playing))
							return true;
					}
				}
				return false;
			}
		}

		private AudioManager()
        {
			soundOn = false;
			// The dispatcher is updated once before any sound can be created.
			FrameworkDispatcher.Update();             
			soundsList = new LinkedList<SoundEffectInstance>();
		}

		public void Update()
		{
            var current = soundsList.First;

            try
            {
                while (current != null)
                {
                    // To remove an entry, the last node's value is copied into the current node
                    // and the last node is dropped. [A stopped, B, C] becomes [C, B], and C is not
                    // rechecked on this pass. If the current node is the last one, it is removed
                    // itself, its Next is null, and the loop ends.
                    if (current.Value.IsDisposed || current.Value.State == SoundState.Stopped)
                    {
                        current.Value.Dispose();
                        if (soundsList.Count > 1)
                        {
                            current.Value = soundsList.Last.Value;
                        }
                        soundsList.RemoveLast();
                    }
                    current = current.Next;
                }
            }
            catch
            {
            }

			FrameworkDispatcher.Update();
		}

		public void PlaySound(SoundEffect sfx)
        {
			if (SoundOn) {
				var sfxInstance = sfx.CreateInstance();

				foreach (SoundEffectInstance sfxInst in soundsList)
                {
					if (sfxInst == sfxInstance)
						return;
				}
				// The instance is tracked so that pausing, resuming, stopping and Update can reach
				// it.
				sfxInstance.Play();
				soundsList.AddLast(sfxInstance);
			}
		}

		/// <summary>
		/// Play given sfx and assign an instance to
		/// </summary>
		/// <param name="sfx"></param>
		/// <param name="sfxInstance"></param>
		public void PlaySound(SoundEffect sfx, out SoundEffectInstance sfxInstance)
        {
			if (SoundOn)
            {
				// The caller gets the instance for direct control, but it stays in the list and is
				// disposed by StopSounds, or by Update once it has stopped.
				sfxInstance = sfx.CreateInstance();
				sfxInstance.Play();
				soundsList.AddLast(sfxInstance);
			}
            else
            {
				// The result is null when sound is off, so callers must check it before use.
				sfxInstance = null;
			}
		}

		public void PauseAllSounds()
        {
			if (SoundOn) {
				foreach (SoundEffectInstance instance in soundsList)
                {
					if (!instance.IsDisposed)
						instance.Pause();
				}
			}
		}

		public void ResumeAllSounds()
        {
			if (soundOn) {
				foreach (SoundEffectInstance instance in soundsList)
                {
					if (!instance.IsDisposed && (instance.State == SoundState.Paused))
						instance.Play();
				}
			}
		}

		public void StopSounds()
        {
			// Runs whether or not sound is on. After the loop, the list is cleared so disposed
			// instances are no longer tracked.
			foreach (SoundEffectInstance instance in soundsList)
            {
				if (!instance.IsDisposed)
                {
					instance.Stop();
					instance.Dispose();
				}
			}
			soundsList.Clear();
		}

		public void PlayMusic(Song song, bool repeatLoop)
        {
			// GameHasControl is false while the user's own music is playing; in that case no song
			// is started.
			if (SoundOn && MediaPlayer.GameHasControl) {
				try {
					if (MediaPlayer.State != MediaState.Stopped) {
						MediaPlayer.Stop();
					}
					// Repeat is set before Play so that it already applies to the new song.
					MediaPlayer.IsRepeating = repeatLoop;
					MediaPlayer.Play(song);
				} catch (System.Exception) {
				}
			}
		}

		public void StopMusic()
        {
			if (MediaPlayer.GameHasControl && (MediaPlayer.State != MediaState.Stopped)) {
				MediaPlayer.Stop();
			}
		}

		/// <summary>
		/// Unlike StopMusic, this ignores the current state and pauses instead of stopping when the
		/// game lacks control.
		/// </summary>
		public void StopAllMusic()
        {
			if (MediaPlayer.GameHasControl)
            {
				MediaPlayer.Stop();
			}
			else
            {
				MediaPlayer.Pause();
			}
		}
	}
}
