/*
 * Pressing Space opens a dialog that walks parallel arrays one entry at a time, handing each to
 * the GUI manager with DialogProgress as a callback and hiding the menu once char1 runs out; the
 * object persists across scene loads.
 */
using UnityEngine;

public class UberDialogTest : MonoBehaviour
{
    public Sprite[] char1;
    public Sprite[] char2;
    public string[] name;
    public string[] text;
    public bool[] point;

    private int step;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
            StartDialog();
    }
    void StartDialog()
    {
        step = 0;
        GUIManager.instance.ShowDialogMenu();
        DialogProgress();
    }
    public void DialogProgress()
    {
        // char1 sets the length, so char2, name, text and point must be at least as long or
        // indexing throws.
        if (step < char1.Length)
        {
            GUIManager.instance.SetDialogMenu(char1[step], char2[step], name[step], text[step], point[step] ? DialogTail.LowerLeft : DialogTail.LowerRight, null, DialogProgress, true);
            step++;
        }
        else
            GUIManager.instance.HideDialogMenu();
    }
}
