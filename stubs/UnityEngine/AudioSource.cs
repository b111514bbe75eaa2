/*
 * Stand-in for the Unity engine: UnityEngine.AudioSource, which plays an AudioClip. It keeps the
 * clip, loop, volume and mute settings and whether it plays; nothing is heard. A clip plays from
 * its start time (after any delay) for the clip's length, and forever when looping, so a blank
 * clip of no length that does not loop has finished as soon as it starts.
 */
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool playing;
		float startTime;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		public float volume { get; set; } = 1f;

		public bool mute { get; set; }

		public bool isPlaying
		{
			get { return playing && (loop || Time.time < startTime + (clip != null ? clip.length : 0f)); }
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			playing = true;
			startTime = Time.time + delay;
		}

		public void Stop()
		{
			playing = false;
		}
	}
}
