/*
 * Shows a stat row: title is used as a localization key, and value is shown as given.
 */
using UnityEngine;

public class StatAdvanced : GUIItem
{
    [SerializeField] private UILabel title;
    [SerializeField] private UILabel value;

    public void Set(string title, string value)
    {
        this.title.localize.key = title;
        this.title.Localize();
        this.value.text = value;
    }
}
