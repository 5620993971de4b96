/*
 * Proximity trigger that shows a bubble and forwards trigger and tap events to a listener object.
 * Start shows the bubble only in explore mode when the main hero marker is within 3 units.
 * Entering shows the bubble and leaving hides it. A tap is forwarded with its point and blocks
 * hero control.
 */
using UnityEngine;

public class Trig : MonoBehaviour {
    public GameObject listener;
    public GameObject bubble;

    void Start()
    {
        bubble.SetActive((Static.instance.sManager as ExploreSManager) != null &&
            Vector3.Distance((Static.instance.sManager as ExploreSManager).mainHeroMarker.transform.position,
            transform.position) < 3f);
    }

    void OnTriggerEnter()
    {
        if(listener != null) listener.SendMessage("OnTriggerEnter", SendMessageOptions.DontRequireReceiver);
        bubble.SetActive(true);
    }

    void OnTriggerExit()
    {
        if(listener != null) listener.SendMessage("OnTriggerExit", SendMessageOptions.DontRequireReceiver);
        bubble.SetActive(false);
    }

    void OnTap(Vector3 point)
    {
        if (listener != null) listener.SendMessage("OnTap", point, SendMessageOptions.DontRequireReceiver);
        HeroMover.BlockControl();
    }
}
