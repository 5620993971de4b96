/*
 * Caches layer indices looked up by name, plus single-bit masks built from them, for raycasts and
 * layer tests. Init must run before anything reads them, since every field stays zero until then.
 */
using UnityEngine;

public class LayersManager
{
    public static int groundLayer;
    public static int edgeLayer;
    public static int clickableLayer;
    public static int guiLayer;
    public static int waterLayer;

    public static LayerMask groundMask;
    public static LayerMask edgeMask;
    public static LayerMask clickableMask;
    public static LayerMask guiMask;
    public static LayerMask waterMask;

    public static void Init()
    {
        groundLayer		= LayerMask.NameToLayer("ground");
        edgeLayer		= LayerMask.NameToLayer("edge");
        clickableLayer	= LayerMask.NameToLayer("Clickable");
        guiLayer		= LayerMask.NameToLayer("UI");
        waterLayer		= LayerMask.NameToLayer("Water");

        groundMask		= (LayerMask)(1 << groundLayer);
        clickableMask	= (LayerMask)(1 << clickableLayer);
        edgeMask		= (LayerMask)(1 << edgeLayer);
        guiMask			= (LayerMask)(1 << guiLayer);
        waterMask		= (LayerMask)(1 << waterLayer);
    }

    public static LayerMask moveClickMask
    {
        get
        {
            // The union of the ground, edge and water masks, rebuilt on each read.
            return (LayerMask)((int)groundMask | (int)edgeMask | (int)waterMask);
        }
    }

    public static bool IsInLayerMask(GameObject gameObject, LayerMask mask)
    {
        // The shift binds tighter than the AND, so this tests the object's single layer bit.
        return (mask.value & 1 << gameObject.layer) > 0;
    }
}
