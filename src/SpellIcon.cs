/*
 * Base for spell slot icons, holding the icon sprite, availability, the two availability folds and
 * the click callback the subclasses invoke.
 */
using UnityEngine;

public class SpellIcon : GUIItem
{
    [SerializeField] protected UI2DSprite icon;
    [HideInInspector] public bool available;

    [SerializeField] protected GameObject unavailableFold;
    [SerializeField] protected GameObject availableFold;

    public delegate void EventHandler(int id);
    public EventHandler onSpellButton;
}
