/*
 * Static switches for sound effects and music over AudioController. Both start off, so Play stays
 * silent until SFX is enabled. Effects off screen play at half volume.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	public static SoundManager instance;

	public string exploreClipName;

	private static bool sfx;
	private static bool music;

	void Awake () {
		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}

	public static void Play(string clipName, Vector3 position, float volume=1)
	{
		if(!sfx)return;

		bool FrustumTest = GameCamera.ScreenContainsPoint(position);
		float realVolume = FrustumTest ? volume : volume * 0.5f;
		AudioController.Play(clipName, realVolume);
	}

	public static bool ToggleSFX() {

		SetSFX(!sfx);
		return sfx;
	}

	public static bool ToggleMusic() {

		SetMusic(!music);
		return music;
	}

	public static void SetSFX(bool enabled) {
		
		sfx = enabled;
		AudioController.SetCategoryVolume(Hash.sfxCategory, enabled ? 1 : 0);
	}

	public static void SetMusic(bool enabled) {
		
		music = enabled;

		AudioController.SetCategoryVolume(Hash.musicCategory, enabled ? 1 : 0);

		// Turning music on reads exploreClipName through the instance, which must exist by then.
		if(!enabled)
			AudioController.StopMusic();
		else
			AudioController.PlayMusic(SoundManager.instance.exploreClipName);
	}

}
