/*
 * Refreshes its own UIPanel when enabled and once more at the end of that frame, and lets callers
 * invalidate clipping on the panel of its first child.
 */
using UnityEngine;
using System.Collections;

public class InstantPanelFix : MonoBehaviour
{
    private UIPanel panel;
    private UIPanel clippingPanel;

    void Awake()
    {
        panel = GetComponent<UIPanel>();
        // Requires a first child that carries a UIPanel.
        clippingPanel = transform.GetChild(0).GetComponent<UIPanel>();
    }

    void OnEnable()
    {
        panel.Refresh();
        StartCoroutine(RefreshRoutine());
    }

    IEnumerator RefreshRoutine()
    {
        //wait so hierarchy changes are applied
        yield return new WaitForEndOfFrame();
        panel.Refresh();
    }

    public void InvalidateClippingOfChildPanels()
    {
        clippingPanel.InvalidateClipping();
    }
}
