using UnityEngine;

public class UberDialogTest : MonoBehaviour
{
    public Sprite[] char1;
    public Sprite[] char2;
    public string[] name;
    public string[] text;
    public bool[] point;

    private int i;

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
        // Space restarts from the first step, even in the middle of a dialog.
        i = 0;
        GUIManager.instance.ShowDialogMenu();
        DialogProgress();
    }
    public void DialogProgress()
    {
        // char1 sets the step count; the other arrays need at least as many entries.
        if (i < char1.Length)
        {
            GUIManager.instance.SetDialogMenu(char1[i], char2[i], name[i], text[i], point[i] ? DialogTail.LowerLeft : DialogTail.LowerRight, null, DialogProgress, true);
            i++;
        }
        else
            GUIManager.instance.HideDialogMenu();
    }
}
