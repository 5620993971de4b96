// Stand-in for the ClockStone Audio Toolkit's AudioController: plays nothing, keeps the category volumes and the current music.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	public static readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();
	// The music track playing, null when none.
	public static string currentMusic;

	public static void Play(string audioID, float volume) { }

	public static void PlayMusic(string audioID) { currentMusic = audioID; }

	public static void StopMusic() { currentMusic = null; }

	public static void SetCategoryVolume(string name, float volume) { categoryVolumes[name] = volume; }
}
