/*
 * Shows a building sprite whose height is scaled from the sprite's bounds to keep its aspect, plus
 * an x-count label that appears only for amounts above one.
 */
using UnityEngine;

public class BuildingIcon : GUIItem
{
    [SerializeField] private UI2DSprite icon;
    [SerializeField] private UILabel label;

    public void Set(int index, Sprite sprite, int amount = 0)
    {
        this.index = index;

        this.icon.sprite2D = sprite;

        if (sprite)
        {
            // Width stays fixed. Extents of 2 wide and 1 high with width 80 give height 40.
            this.icon.height = (int)(this.icon.width * (sprite.bounds.extents.y / sprite.bounds.extents.x));
        }

        if (amount > 1)
        {
            NGUITools.SetActive(label.cachedGameObject, true);
            label.text = "x" + amount;
        }
        else
        {
            NGUITools.SetActive(label.cachedGameObject, false);
        }
    }
}
