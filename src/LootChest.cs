/*
 * Chest form of Loot with closed and opened models. Start hides an already looted chest unless
 * showUsed; otherwise it sets the models from looted and shows the gem or port coin for keystone
 * or token drops. doOpen switches to the opened model.
 */
using UnityEngine;

public class LootChest : Loot
{
	public SpriteRenderer gemColor;
	public Color color {
		get {
			return gemColor.color;
		}
		set {
			gemColor.color = value;
		}
	}
    public GameObject gem;
    public GameObject portcoin;
    public GameObject closed;
    public GameObject opened;

    void Start(){
        if (looted && !showUsed) {
            gameObject.SetActive(false);
        } else {
            initLooks();
        }
    }

    public override void doOpen()
    {
        base.doOpen();
        opened.SetActive(true);
        closed.SetActive(false);
    }

    public void initLooks()
    {
        opened.SetActive(looted);
        closed.SetActive(!looted);
        gem.SetActive(dropType == LootType.keystone);
        portcoin.SetActive(dropType == LootType.token);
    }
}
