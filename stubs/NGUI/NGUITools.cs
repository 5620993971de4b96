// Stand-in for NGUI: NGUITools helpers and the Localization table (src/Resources/Localization.json).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	// A camera that draws the layer, those with a UICamera first.
	public static Camera FindCameraForLayer(int layer)
	{
		return Camera.allCameras.Where(c => (c.cullingMask & 1 << layer) != 0)
			.OrderBy(c => c.GetComponent<UICamera>() ? 0 : 1).FirstOrDefault();
	}
}

/// <summary>Texts by language and key, read from Localization.json: {"English": {"key": "text", ...}, ...}.</summary>
public static class Localization
{
	static Dictionary<string, Dictionary<string, string>> table;
	static string tablePath;
	static string mLanguage;

	static Dictionary<string, Dictionary<string, string>> Table
	{
		get
		{
			string path = Path.Combine(Engine.resourcesPath, "Localization.json");
			if (table == null || tablePath != path)
			{
				table = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
				tablePath = path;
			}
			return table;
		}
	}

	public static string[] knownLanguages { get { return Table.Keys.ToArray(); } }

	// The chosen language is kept in PlayerPrefs under "Language"; the first known one by default.
	public static string language
	{
		get
		{
			if (mLanguage == null)
				mLanguage = PlayerPrefs.HasKey("Language") ? PlayerPrefs.GetString("Language") : knownLanguages[0];
			return mLanguage;
		}
		set
		{
			mLanguage = value;
			PlayerPrefs.SetString("Language", value);
		}
	}

	// The text of the key in the current language, or the key itself when there is none.
	public static string Get(string key)
	{
		Dictionary<string, string> texts;
		string text;
		if (key != null && Table.TryGetValue(language, out texts) && texts.TryGetValue(key, out text)) return text;
		return key;
	}
}
