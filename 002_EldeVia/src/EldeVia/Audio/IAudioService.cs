/*
 * Service contract for mute, music volume, and playing or stopping clips and music, optionally
 * routed through a given AudioMixerGroup.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace EldeVia.Audio {
	public interface IAudioService : IService {

		bool Mute { get; set; }
		float MusicVolume { get; set; }

		void PlayClip(AudioPlayer ap);
		void PlayClip(AudioClip clip);
		void PlayMusic(AudioClip clip);
		void PlayClip(AudioClip clip, AudioMixerGroup mixerGroup);
		void PlayMusic(AudioClip clip, AudioMixerGroup mixerGroup);
		void StopMusic();

		void StopClip(AudioPlayer ap);
	}
}
