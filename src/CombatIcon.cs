/*
 * Represents one battle action button. SetCombatButton sizes the icon by spawn type from the size
 * recorded in Awake, sets the count or hero label, and makes the button usable again. A static
 * field keeps at most one icon selected: Select deselects the previous icon and tells GUIManager
 * to cast. For barracks and hero icons, Select also waits on Spawner.onBarracksSpawn to mark the
 * icon done, after which it is greyed, disabled and cannot be selected again.
 */
using UnityEngine;

public class CombatIcon : GUIItem
{
    [SerializeField]
    private UILabel label;
    [SerializeField] public UI2DSprite iconSprite;
    [SerializeField] public UI2DSprite manaSprite;
    [SerializeField] public UI2DSprite backSprite;


    [SerializeField] public UI2DSprite highlightSprite;
    [SerializeField] private GameObject highlight;
    [SerializeField] private UIButton button;

    private SpawnType spawnType;


    private int originalWidth;
    private int originalHeight;
    private float originalY;
 
    private static CombatIcon selectedCombatIcon;

    public bool done;

    private string format = "{0}";


    /// <summary>
    /// Records the layout size and height that every later SetCombatButton resizes from, so
    /// repeated calls don't compound.
    /// </summary>
    private void Awake()
    {
        originalHeight = iconSprite.height;
        originalWidth = iconSprite.width;
        originalY = iconSprite.transform.localPosition.y;
    }


    public void SetCombatButton(int index, Sprite iconSprite, SpawnType spawnType, int amount = 0)
    {
        this.index = index;
        highlight.SetActive(false);

        manaSprite.enabled = spawnType == SpawnType.Magic;
        if (iconSprite != null)
        {
            this.iconSprite.sprite2D = iconSprite;
            float ratio;
            switch (spawnType)
            {
                // Hero icons keep the original width and take their height from the sprite's
                // proportions. A 100 by 200 sprite at width 60 gets height 120.
                case SpawnType.Hero:

                    this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x, originalY, this.iconSprite.transform.localPosition.z);
                    ratio = iconSprite.rect.height / iconSprite.rect.width;

                    this.iconSprite.width = originalWidth;

                    this.iconSprite.height = (int)(this.iconSprite.width * ratio);
                    break;
                case SpawnType.Magic:
                    // Magic icons sit one unit lower and are one unit taller, with the width taken
                    // from the aspect plus one.
                    this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x,originalY-1, this.iconSprite.transform.localPosition.z);

                    float aspect = iconSprite.rect.width / iconSprite.rect.height;
                    this.iconSprite.height = originalHeight + 1;
                    this.iconSprite.width = (int)(this.iconSprite.height * aspect) + 1;
                    break;
                // Other types keep the original height and derive the width from the aspect.
                default:
                    this.iconSprite.transform.localPosition = new Vector3(this.iconSprite.transform.localPosition.x, originalY, this.iconSprite.transform.localPosition.z);
                    ratio = iconSprite.rect.width / iconSprite.rect.height;

                    this.iconSprite.height = originalHeight;

                    this.iconSprite.width = (int)(this.iconSprite.height * ratio);
                    break;
            }
        }


        // Magic shows its amount even at zero; heroes show a localized text instead of a number.
        if (amount > 0 || spawnType == SpawnType.Magic)
        {
            if (spawnType != SpawnType.Hero)
            {
                label.text = amount.ToString();
            }
            else label.text = Localization.Get("gui_combat_herohurt");
            label.enabled = true;
        }
        else
        {
            label.enabled = false;
        }

        backSprite.color = Color.white;
        this.iconSprite.color = Color.white;

        this.spawnType = spawnType;

        Deselect();

        button.enabled = true;

        done = false;
    }

    public void SetLabelColor(Color color)
    {
        label.color = color;
    }

    public void SetLabelText(int amount)
    {
        label.text = amount.ToString();
    }

    public void Select()
    {
        if (done)
        { return; }


        // Deselecting first also unsubscribes Done, so reselecting the same icon still leaves a
        // single subscription.
        if (selectedCombatIcon)
            selectedCombatIcon.Deselect();
        selectedCombatIcon = this;

        highlight.gameObject.SetActive(true);
        GUIManager.instance.Cast(spawnType, index);

        if (spawnType == SpawnType.Barracks || spawnType == SpawnType.Hero)
        {
            Spawner.onBarracksSpawn += Done;
        }
    }

    public void Deselect()
    {
        highlight.gameObject.SetActive(false);
        if (selectedCombatIcon == this)
            selectedCombatIcon = null;
        // Removing a handler that was never added leaves the event unchanged, so Deselect can run
        // for any spawn type.
        Spawner.onBarracksSpawn -= Done;
    }

    public void Done()
    {
        // Runs through onBarracksSpawn. The done flag makes later Select calls return early.
        done = true;
        button.enabled = false;
        backSprite.color = Color.grey;
        iconSprite.color = Color.grey;
        Deselect();
    }
}
