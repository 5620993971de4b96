// Stand-in for the ClockStone Audio Toolkit's AudioController: plays nothing, keeps the category volumes.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	public static readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();

	public static void Play(string audioID, float volume) { }

	public static void PlayMusic(string audioID) { }

	public static void StopMusic() { }

	public static void SetCategoryVolume(string name, float volume) { categoryVolumes[name] = volume; }
}
