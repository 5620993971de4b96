/*
 * Drives an orthographic game camera with coroutines that switch between drag-scrolling, dragging
 * world objects on a one-unit grid, following a target and short eased moves to a point. Update
 * handles pinch and wheel zoom, and LateUpdate pulls the camera back inside the rectangle set by
 * RefreshCameraConstraints. The target setter and Show call StopAllCoroutines before starting
 * their routine, and following and showing both hand control back to ScrollControlRoutine when
 * they end. Other code plugs in through the public delegates, which ResetCamera and level loads
 * clear. A Perlin-noise shake offset is layered on the position by coroutines started by name.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    /// <summary>
    /// Range that zoom 0 to 1 maps onto; the default zoom 0.5 gives size 6.
    /// </summary>
    public const float minSize = 3;
    public const float maxSize = 9;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static members reach the camera through it, so
    /// they need a live camera.
    /// </summary>
    public static GameCamera instance;

    private Transform _target;
    [SerializeField]
    private int cameraSpeed = 5;
    [SerializeField]
    private Transform movingBG;

    private const float gridSize = 1;
    /// <summary>
    /// Added to every child sprite's sorting order while an object is dragged and removed
    /// afterwards, so the lifted object draws over its neighbours.
    /// </summary>
    private const int dragOrderOffset = 500;

    /// <summary>
    /// Hides the inherited transform property; it is cached in Awake.
    /// </summary>
    private Transform transform;
    private Vector3 dragOrigin;
    private Vector3 dragStartScreenPoint;
    /// <summary>
    /// Centre and half-extents of the allowed area for the ground point the camera frames; they are
    /// shared by all instances and set through RefreshCameraConstraints.
    /// </summary>
    private static Vector3 ccCenter;
    private static float ccWidth;
    private static float ccDepth;
    private Vector3 scrollMod;
    private Vector3 cameraOffset;
    private static float zoomSpeed;
    private bool dragging;
    private Vector3 previousPosition;
    private bool show;

    public enum State
    {
        Follow,
        Scroll,
        Show
    }

    public delegate void EventHandler();
    public delegate bool BoolEventHandler();
    /// <summary>
    /// Returns the transform to drag, or null so the press scrolls instead, and writes the world
    /// point where the object was grabbed.
    /// </summary>
    public delegate Transform TransformEventHandler(out Vector3 dragPoint);

    public EventHandler onClick;
    public EventHandler onDragEnd;
    public EventHandler preClick;
    public EventHandler onCameraReach;
    public BoolEventHandler onDragCellProgress;
    public BoolEventHandler onDragPixelProgress;
    public TransformEventHandler onTryObjectDrag;

    /// <summary>
    /// When set, taps reach only this object or its direct children.
    /// </summary>
    public GameObject clickableObject = null;

    public Transform target
    {
        get
        {
            return _target;
        }

        set
        {
            _target = value;
            // Any assignment, null included, stops every coroutine, shakes and scroll control
            // among them, and starts FollowRoutine; a null target hands control straight back to
            // scrolling.
            StopAllCoroutines();
            StartCoroutine(FollowRoutine());
        }
    }

    private static float defaultZoom = 0.5f;
    public static float zoom = 0.5f; // 0 - 1

    void Awake()
    {
        transform = base.transform;
        instance = this;
        // Clearing only depth keeps whatever earlier cameras drew this frame behind this camera's
        // output.
        this.camera.clearFlags = CameraClearFlags.Depth;
        // Ratio of ground travel to screen-vertical travel for this pitch and yaw; at pitch 45 and
        // yaw 0 it is 1.
        float tiltFactor = Mathf.Cos(transform.localEulerAngles.y * Mathf.Deg2Rad) / Mathf.Tan(transform.localEulerAngles.x * Mathf.Deg2Rad);
        // The -1 cancels the y part of a drag and tiltFactor spreads it onto x and z, so the
        // camera keeps its height; with factor 1, a move of 0.5 in world y shifts the camera 0.5
        // along both x and z.
        scrollMod = new Vector3(tiltFactor, -1, tiltFactor);
        // The camera sits 50 units back along its view direction from the point it frames;
        // constraint and focus code add or remove this offset.
        cameraOffset = -50 * transform.forward;
        // Scales pixel gap change to zoom; on a screen 1000 pixels high, one pixel is 0.05 of the
        // range before damping.
        zoomSpeed = Screen.height * 0.00005f;
        ResetZoom();
    }

    void OnDestroy()
    {
        instance = null;
    }

    private void OnLevelWasLoaded()
    {
        StopAllCoroutines();
        ResetZoom();
        // Drag hooks are cleared only here; ResetCamera keeps them, so they survive a Show.
        onTryObjectDrag = null;
        onDragCellProgress = null;
        onDragPixelProgress = null;
        ResetCamera();
    }

    void ResetCamera()
    {
        // Callers stop running coroutines first, because this starts another scroll loop.
        onClick = null;
        preClick = null;
        onCameraReach = null;
        dragging = false;
        StartCoroutine(ScrollControlRoutine());
    }

    void ResetZoom()
    {
        zoom = defaultZoom;
        SkipZoomLerp();
    }

    void Update()
    {
        // Pinch zoom works only while both touches move and no object drag is running.
        if (Input.touches.Length == 2
            && Input.touches[0].phase == TouchPhase.Moved
            && Input.touches[1].phase == TouchPhase.Moved
            && !dragging)
        {
            Vector2 fingerGap = Input.touches[0].position - Input.touches[1].position;
            // Finger gap in the previous frame. A shrinking gap gives prevFingerGap > fingerGap, so
            // zoom grows and the view zooms out.
            Vector2 prevFingerGap = (Input.touches[0].position - Input.touches[0].deltaPosition) -
                (Input.touches[1].position - Input.touches[1].deltaPosition);
            // Example: with zoomSpeed 0.05, a gap that shrinks by 4 pixels adds about 0.2, scaled
            // down slightly by (1 - deltaTime).
            zoom = Mathf.Clamp01(zoom + (prevFingerGap.magnitude - fingerGap.magnitude) * zoomSpeed * Mathf.Clamp01(1f - Time.deltaTime));
        }
        else
        {
            if(Input.touchCount < 2)
            {
                // Outside a pinch, zoom springs back into 0.2 to 0.8 at rate 15 per second;
                // pinches can briefly reach 0 or 1, but the view settles between sizes 4.2 and
                // 7.8.
                zoom = Mathf.Lerp(zoom, Mathf.Clamp(zoom, 0.2f, 0.8f), Time.deltaTime * 15f);
            }
        }

        if(!UICamera.hoveredObject && Input.GetAxis("Mouse ScrollWheel") != 0f)
        {
            // Scrolling forward gives a positive axis value and lowers zoom, which zooms in.
            zoom = Mathf.Clamp01(zoom - Input.GetAxis("Mouse ScrollWheel"));
        }
        // The size eases toward its target at rate 4 per second; SkipZoomLerp is the instant form.
        camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, Mathf.Lerp(minSize, maxSize, zoom), Time.deltaTime * 4f);
    }

    void LateUpdate()
    {
        ConstrainAdjust();
    }

    public static void RefreshCameraConstraints(Vector3 center, float width, float depth)
    {
        ccCenter = center;
        ccWidth = width;
        ccDepth = depth;
    }

    bool ConstrainAdjust()
    {
        if (GUIManager.inExplore)
            return false;

        // Removes cameraOffset to get the framed point and clamps its x and z, then glides back at
        // rate 2 per second; with centre x 0 and width 10, a point at x 12 is pulled toward 10.
        Vector3 pos = transform.position - cameraOffset;
        pos.x = Mathf.Clamp(pos.x, ccCenter.x - ccWidth, ccCenter.x + ccWidth);
        pos.z = Mathf.Clamp(pos.z, ccCenter.z - ccDepth, ccCenter.z + ccDepth);

        if (pos + cameraOffset == transform.position)
            return false;
        transform.position = Vector3.Lerp(transform.position, pos + cameraOffset, Time.deltaTime * 2);

        return true;
    }

    bool ConstrainAdjust(ref Vector3 pointToAdjust, bool instant = false)
    {
        if (GUIManager.inExplore)
            return false;

        Vector3 pos = pointToAdjust;
        pos.x = Mathf.Clamp(pos.x, ccCenter.x - ccWidth, ccCenter.x + ccWidth);
        pos.z = Mathf.Clamp(pos.z, ccCenter.z - ccDepth, ccCenter.z + ccDepth);

        if (pos == pointToAdjust)
            return false;

        // Show passes instant, so its destination is clamped before the eased move begins.
        pointToAdjust = instant ? pos : Vector3.Lerp(pointToAdjust, pos, Time.deltaTime * 2);
        return true;
    }

    public static void SetZoom(float value)
    {
        // Only a momentary size: Update keeps easing the size back toward the value given by zoom.
        instance.camera.orthographicSize = value;
    }

    private IEnumerator ScrollControlRoutine()
    {
        while (true)
        {
            if(Input.GetMouseButtonDown(0) &&
                    !UICamera.hoveredObject)
            {
                dragging = false;
                if(onTryObjectDrag != null)
                {
                    Vector3 dragPoint;
                    // The hook decides whether the press grabs an object; if it returns null, the
                    // press scrolls the view.
                    Transform draggedObject = onTryObjectDrag(out dragPoint);
                    if(draggedObject)
                    {
                        // Waiting on the nested routine stops this loop from reading new presses
                        // until the drag ends.
                        yield return StartCoroutine(ObjectDragRoutine(draggedObject, dragPoint));
                        continue;
                    }
                }
                yield return StartCoroutine(ScrollDragRoutine());
            }
            yield return null;
        }
    }

    private IEnumerator ObjectDragRoutine(Transform draggedObject, Vector3 dragPoint)
    {
        // Keeps the grab offset so the object does not jump to the cursor; grabbed at (3.4, 0,
        // 5.7) on an object at (3, 0, 5), the offset is (-0.4, 0, -0.7), so a later hit at (4.5,
        // 0, 5.9) gives cell (4, 5).
        Vector3 dragOffset = draggedObject.gameObject.transform.position - dragPoint;
        int px = (int)((dragPoint + dragOffset).x / gridSize);
        int py = (int)((dragPoint + dragOffset).z / gridSize);
        SpriteRenderer[] spriteRenderers = draggedObject.gameObject.GetComponentsInChildren<SpriteRenderer>();
        dragging = true;

        ///dragging object effects
        ModifyOrder(spriteRenderers, dragOrderOffset);
        ChangeColor(spriteRenderers, goodColor);

        while (Input.GetMouseButton(0))
        {
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Only edge-layer hits within 500 units move the object; frames that miss leave it in
            // place.
            if(Physics.Raycast(ray, out hit, 500, LayersManager.edgeMask))
            {
                // A pixel hook takes over completely: grid snapping and the cell hook are skipped.
                if(onDragPixelProgress != null)
                {
                    onDragPixelProgress();
                }
                else
                {
                    int nx = (int)((hit.point + dragOffset).x / gridSize);
                    int ny = (int)((hit.point + dragOffset).z / gridSize);

                    if (nx != px || ny != py)
                    {
                        px = nx;
                        py = ny;
                        // Snaps the object to the new cell at height 0, then asks the cell hook
                        // whether the spot is allowed and tints red when it is not.
                        draggedObject.position = new Vector3(nx * gridSize, 0, ny * gridSize);
                        if(onDragCellProgress != null)
                        {
                            bool allowed = onDragCellProgress();
                            ChangeColor(spriteRenderers, allowed ? goodColor : badColor);
                        }
                    }
                }
            }

            yield return null;
        }

        /// fixing dragging object effects
        ModifyOrder(spriteRenderers, -dragOrderOffset);
        ChangeColor(spriteRenderers, Color.white);

        if (onDragEnd != null)
            onDragEnd();
    }

    /// <summary>
    /// Adds to the order rather than setting it, so each raise must be matched by an equal
    /// lowering.
    /// </summary>
    public static void ModifyOrder(SpriteRenderer[] srs, int amount)
    {
        foreach (SpriteRenderer sr in srs)
            sr.sortingOrder += amount;
    }

    public static void ChangeColor(SpriteRenderer[] srs, Color color)
    {
        foreach (SpriteRenderer sr in srs)
            sr.color = color;
    }

    public static void ModifyOrder(Transform t, int amount)
    {
        SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
        ModifyOrder(srs, amount);
    }

    public static void ChangeBuildingColor(Transform t, bool allowed)
    {
        SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
        ChangeColor(srs, allowed ? goodColor : badColor);
    }

    public static void ChangeBuildingColor(Transform t, Color color)
    {
        SpriteRenderer[] srs = t.GetComponentsInChildren<SpriteRenderer>();
        ChangeColor(srs, color);
    }

    static readonly Color goodColor = new Color(1f, 1f, 1f, 0.5f);
    static readonly Color badColor = new Color(0.75f, 0.15f, 0.15f, 0.5f);

    private IEnumerator ScrollDragRoutine()
    {
        // World point under the cursor at the press; this local shadows the field of the same
        // name.
        Vector3 dragOrigin = camera.ScreenToWorldPoint(Input.mousePosition);
        bool chargingClick = true;
        dragStartScreenPoint = Input.mousePosition;

        // Started before the loop so that its first step, which runs at once, clears an
        // m_DragFailed left over from an earlier press.
        StartCoroutine(HoldRoutine());

        while (Input.GetMouseButton(0))
        {
            previousPosition = transform.position;

            if(chargingClick)
                if((Input.mousePosition - dragStartScreenPoint).sqrMagnitude > fuseDistance)
                {
                    chargingClick = false;
                }

            // A second touch or moving onto the UI ends the drag and cancels the click.
            if (Input.touchCount > 1 || UICamera.hoveredObject != null)
            {
                chargingClick = false;
                break;
            }

            Vector3 currentPos = camera.ScreenToWorldPoint(Input.mousePosition);
            Vector3 movePos = dragOrigin - currentPos;
            // Moving the camera by the gap between the grabbed point and the point now under the
            // cursor keeps the grabbed spot under the finger.
            transform.position += movePos + scrollMod * movePos.y + shakeOffset;

            yield return null;

            // Checked after the yield so HoldRoutine has run this frame; a failed hold breaks out
            // with the click still charged.
            if (m_DragFailed)
                break;
        }

        // Fires on release, or as soon as a stationary hold times out, because both leave
        // chargingClick true.
        if(chargingClick)
        {
            Click();
        }

        StartCoroutine(ScrollVelocity());
    }

    float holdInteractTime = 0.33f;
    bool m_DragFailed = false;

    float fuseDistance = 10;

    private IEnumerator ScrollVelocity()
    {
        yield break;
    }

    private IEnumerator HoldRoutine()
    {
        float dragFailTime = Time.time + holdInteractTime;
        m_DragFailed = false;
        // Stops without setting the flag if the button is released or the cursor leaves the fuse
        // distance first; a press at time 10 that is still held in place at 10.33 sets the flag.
        while(Input.GetMouseButton(0) && (Input.mousePosition - dragStartScreenPoint).sqrMagnitude < fuseDistance)
        {
            if(Time.time >= dragFailTime)
            {
                m_DragFailed = true;
                // The routine ends with the failed hold, so it cannot fail a later press.
                yield break;
            }
            yield return null;
        }
    }

    public void Focus(Transform target)
    {
        this.target = target;
    }

    public void Focus(Vector3 position)
    {
        // Clearing the target ends following and restores drag scrolling before the jump.
        target = null;
        transform.position = position + cameraOffset;
    }

    public void SkipLerp()
    {
        if (_target != null)
            transform.position = _target.position + cameraOffset;
    }

    public void SkipZoomLerp()
    {
        camera.orthographicSize = Mathf.Lerp(minSize, maxSize, zoom);
    }

    private IEnumerator FollowRoutine()
    {
        // Unity's null check also ends the loop when the target object is destroyed.
        while(_target != null)
        {
            // Eases toward the target at cameraSpeed per second; drags are ignored here, but a
            // press still clicks.
            transform.position = Vector3.Lerp(transform.position, _target.position + cameraOffset, Time.deltaTime * cameraSpeed) + shakeOffset;
            if (Input.GetMouseButtonDown(0))
                Click();
            yield return null;    
        }
        StartCoroutine(ScrollControlRoutine());
    }

    private void Click()
    {
        if (UICamera.hoveredObject || GUIManager.guiLocked)
            return;

        Ray ray = camera.ScreenPointToRay(Input.mousePosition);

        // A preClick hook replaces all tap handling, the raycast included.
        if (preClick != null)
            preClick();
        else
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 500, LayersManager.clickableMask))
            {
                bool hasObject = true;
                if(clickableObject != null)
                {
                    hasObject = false;
                    if(clickableObject == hit.collider.gameObject)
                        hasObject = true;
                    // Iterating a Transform visits only its direct children, so deeper descendants
                    // are not accepted.
                    foreach(Transform t in clickableObject.transform)
                    {
                        if(t.gameObject == hit.collider.gameObject)
                            hasObject = true;
                    }
                }
                if(hasObject)
                    hit.collider.SendMessage("OnTap", hit.point, SendMessageOptions.DontRequireReceiver);
            }
            else if (onClick != null)
                onClick();
        }
    }
    #region Show on Position routine

    public void Show(Vector3 point, EventHandler onReach = null)
    {
        // This also stops scroll control, following and any shake; ShowRoutine restarts scroll
        // control when it finishes.
        StopAllCoroutines();
        onCameraReach = onReach;
        StartCoroutine(ShowRoutine(point));
    }

    private IEnumerator ShowRoutine(Vector3 point)
    {
        float duration = 0.33f;
        float curveProgress = 0;
        Vector3 startPosition = transform.position;
        ConstrainAdjust(ref point, true);
        while (curveProgress < 1f)
        {
            // Yields first, so the first move happens on the next frame.
            yield return null;
            // At 60 frames per second each frame adds about 0.05, so the move takes about 20
            // frames; the curve is never read past 1.
            curveProgress += Time.deltaTime / duration;
            transform.position = Vector3.Lerp(startPosition, point + cameraOffset, showApproachCurve.Evaluate(Mathf.Min(curveProgress, 1))) + shakeOffset;
        }
        
        // The callback runs before ResetCamera clears onClick, preClick and onCameraReach, so
        // click hooks set inside it do not last.
        if (onCameraReach != null)
            onCameraReach();
        
        // Cleared directly, because the property would stop coroutines and start following.
        _target = null;
        ResetCamera();
    }
    #endregion

    #region Camera Shake

    private static float shakeEndTime = 0;
    public AnimationCurve showApproachCurve;

    public static void SetCameraShake(float force, bool stackShake, float duration = 0.5f)
    {
        // All shake routines share one end time, so a new call also moves the end of shakes
        // already running.
        shakeEndTime = Time.time + duration;
        if (!stackShake)
            instance.InterruptShakeRoutines();
        // Started by name so that StopCoroutine with the same name can stop it.
        instance.StartCoroutine("CameraShake", force);
    }

    void InterruptShakeRoutines()
    {
        StopCoroutine("CameraShakeFadeAway");
        StopCoroutine("CameraShake");
        shakeFadeDone = true;
    }

    private IEnumerator CameraShake(float force)
    {
        while (Time.time < shakeEndTime)
        {
            // Eases toward Perlin noise mapped to -0.05..0.05 on x and z; a larger force varies
            // the noise faster and tracks it more tightly.
            shakeOffset = Vector3.Lerp(shakeOffset,
                new Vector3(Mathf.PerlinNoise(0, Time.time * force) * 0.1f - 0.05f,
                    0,
                    Mathf.PerlinNoise(Time.time * force, Time.time * force) * 0.1f - 0.05f),
                    Time.deltaTime * force);
            ApplyCurrentShake();
            yield return null;
        }

        // Starts a fade only when none is running; the fade clears the flag at once, so stacked
        // shakes that end together start one fade.
        if (shakeFadeDone)
            StartCoroutine("CameraShakeFadeAway");
    }

    private bool shakeFadeDone = true;

    private IEnumerator CameraShakeFadeAway()
    {
        shakeFadeDone = false;
        // Eases the offset toward zero until its length is about 0.03 (squared 0.001), then snaps
        // it to zero.
        while (shakeOffset.sqrMagnitude > 0.001f)
        {
            shakeOffset = Vector3.Lerp(shakeOffset, Vector3.zero, Time.deltaTime);
            ApplyCurrentShake();
            yield return null;
        }
        shakeOffset = Vector3.zero;
        shakeFadeDone = true;
    }

    private static Vector3 shakeOffset = Vector3.zero;
    private Vector3 prevShake;
    private void ApplyCurrentShake()
    {
        // Removes last frame's applied offset before adding the new one, so the shake never builds
        // up in the base position.
        if (prevShake != Vector3.zero)
        {
            transform.position -= prevShake;
            prevShake = Vector3.zero;
        }

        if (shakeOffset != Vector3.zero)
        {
            transform.position += shakeOffset;
            prevShake = shakeOffset;
        }
    }

    #endregion

    static readonly Rect rect = new Rect(0, 0, 1, 1);
    public static bool ScreenContainsPoint(Vector3 point)
    {
        // Viewport space spans 0..1 on both axes, so this tests whether the point projects onto
        // the screen; the rectangle test ignores z.
        return rect.Contains(instance.camera.WorldToViewportPoint(point));
    }

    public static float scaleFactor
    {
        get 
        {
            // Reads the camera held by Static: 1 at size 3, 0.5 at size 6 and 0 at size 9.
            return 1f - (Static.instance.MainCamera.camera.orthographicSize - minSize) / (maxSize - minSize);
        }
    }
}
