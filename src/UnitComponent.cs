/*
 * Makes a sprite flash: Flash plays the tweener forward from alpha 0 to 0.4, and Finish reverses
 * it, then sets flashDone again so the next flash can run. ApplyAlpha writes each tweened value
 * into the sprite color's alpha. Without both a SpriteRenderer and a FloatLinearTweener the
 * component disables itself and Flash does nothing. The flash and default materials are made on
 * first use and swapped in by the two toggle methods.
 */
using UnityEngine;

public class UnitComponent : MonoBehaviour
{

    public Sprite[] sprites;

    public bool hasAttackSound {
        get; private set;
    }
    public string attackClipName = string.Empty;

    FloatLinearTweener flashTweener;

    SpriteRenderer spriteRenderer;

    Transform transform;

    bool flashDone = true;

    Shader _flashShader;
    public Material flashMaterial
    {
        get {
            if (_flashMaterial==null)
            {
                if (_flashShader==null)
                    _flashShader = Shader.Find("Sprites/Flash");
                _flashMaterial = new Material(_flashShader);
                // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
                _flashMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return _flashMaterial;
        }
    }
    Material _flashMaterial;

    Shader _defaultShader;
    public Material defaultMaterial
    {
        get {
            if (_defaultMaterial==null)
            {
                if (_defaultShader==null)
                    _defaultShader = Shader.Find("Sprites/Default");
                _defaultMaterial = new Material(_defaultShader);
                _defaultMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return _defaultMaterial;
        }
    }
    Material _defaultMaterial;

    void Awake()
    {
        hasAttackSound = !string.IsNullOrEmpty(attackClipName);

        spriteRenderer = GetComponent<SpriteRenderer>();
        flashTweener = GetComponent<FloatLinearTweener>();
        if (!spriteRenderer || !flashTweener)
        {
            enabled = false;
            return;
        }

        flashTweener.forwardSpeed = 2.5f;
        flashTweener.reverseSpeed = 2.5f;
        flashTweener.from = 0f;
        flashTweener.to = .4f;

        transform = base.transform;
        flashTweener.onApplyValue = new FloatLinearTweener.EventHandler(ApplyAlpha);
        flashTweener.onFinished = new Tweener.EventDelegate(Finish);
    }

    // The materials made for this unit alone are not kept by any scene, so they go with it.
    void OnDestroy()
    {
        if (_flashMaterial != null)
            Destroy(_flashMaterial);
        if (_defaultMaterial != null)
            Destroy(_defaultMaterial);
    }

    public void ToggleRendererToDefault()
    {
        spriteRenderer.material = defaultMaterial;
        // Resets the color to white, clearing any alpha left by ApplyAlpha.
        spriteRenderer.color = Color.white;
    }

    public void ToggleRendererToFlash()
    {
        spriteRenderer.material = flashMaterial;
    }

    public void Flash()
    {
        if (!enabled)
            return;

        // A running flash is not restarted; calls are dropped until the reverse pass ends.
        if (!flashDone)
            return;

        flashTweener.PlayForward();
        flashDone = false;
    }

    /// <summary>
    /// Called with true it plays the tweener back; with false it marks the flash done, without
    /// which Flash would never run again.
    /// </summary>
    void Finish(bool direction)
    {
        if (direction)
        {
            flashTweener.PlayReverse();
        }
        else
        {
            flashDone = true;
        }
    }
    /// <summary>
    /// Shared by every instance, but it only carries a value within a single call.
    /// </summary>
    static Color scratchColor;
    void ApplyAlpha(float value)
    {
        scratchColor = spriteRenderer.color;
        scratchColor.a = value;
        spriteRenderer.color = scratchColor;
    }
}
