/*
 * Keeps a pool of item instances under a grid. RefreshList shows the first amount entries, hides
 * the rest, instantiates whatever is still missing from the prefab, and repositions the grid.
 * Items are never destroyed, so a smaller amount only hides them.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIItemList : MonoBehaviour
{
    [SerializeField] private Transform prefab;
    [HideInInspector] public UIScrollView scrollView;

    public UIGrid grid;
    [HideInInspector]
    public List<GUIItem> list = new List<GUIItem>();

    void Awake()
    {
        scrollView = GetComponentInChildren<UIScrollView>();
    }

    /// <summary>
    /// With three pooled and amount five, all three are shown and two are added. With five pooled
    /// and amount two, entries 2 to 4 are hidden.
    /// </summary>
    public void RefreshList(int amount)
    {
        ActivateAvailableObjects(amount);

        if (list.Count < amount)
        {
            int addAmount = amount - list.Count;
            for (int i = 0; i < addAmount; i++)
            {
                AddItemObject();
            }
        }
        grid.Reposition();
    }

    private void ActivateAvailableObjects(int amount)
    {
        if (list.Count < amount)
        {
            amount = list.Count;
        }
        for (int i = 0; i < amount; i++)
        {
            list[i].gameObject.SetActive(true);
        }
        for (int i = amount; i < list.Count; i++)
        {
            list[i].gameObject.SetActive(false);
        }
    }

    private void AddItemObject()
    {
        Transform newElement = Instantiate(prefab) as Transform;
        newElement.parent = grid.transform;
        newElement.localScale = Vector3.one;
        newElement.name = string.Format("{0} {1}", prefab.name, list.Count);
        GUIItem guiItem = newElement.gameObject.GetComponent<GUIItem>();
        // The index is taken before Add, so it equals the item's position in list.
        guiItem.index = list.Count;
        list.Add(guiItem);
    }

}
