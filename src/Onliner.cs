/*
 * Tracks network reachability in shared flags and, when reachable, sends one statistics request
 * through a coroutine hosted on Static.instance, because a static class cannot run coroutines.
 */
using System.Collections;
using UnityEngine;

public static class Onliner
{
    public static bool wasNotifiedNetwork = false;
    public static bool isConnectedToInternet = false;
    public static bool statSent = false;

    public static bool isOnline 
    { 
        get
        {
            // Each read refreshes the flag, and a change in either direction clears
            // wasNotifiedNetwork so the state can be reported again.
            bool wasConnected = isConnectedToInternet;
            isConnectedToInternet = false;

            if (Application.internetReachability != NetworkReachability.NotReachable)
                isConnectedToInternet = true;

            if (wasConnected != isConnectedToInternet)
                wasNotifiedNetwork = false;

            return isConnectedToInternet;
        }
    }

    public static void sendStat(string pay = "")
    {
        if (isOnline)
            if (Static.instance != null)
                Static.instance.StartCoroutine(stat(pay));
    }

    private static IEnumerator stat(string pay = "")
    {
        if (isConnectedToInternet)
        {
            string lastMap = Player.lastCompleteMap.ToString();
            string os = Application.platform.ToString();
            string firstVisit = PPlayer.GetFirstVisitDate().ToString();
            string id = SystemInfo.deviceUniqueIdentifier;
            // The query carries the last completed map, device identifier, pay value, first-visit
            // date and platform.
            string addr = "http://stats.example/statistic/?f=&l=" + lastMap + "&i=" + id + "&p=" + pay + "&d=" + firstVisit + "&g=clashisle&o=" + os;
            WWW www = new WWW(addr);
            // Set before the response arrives, so it marks a request sent, not one that succeeded.
            statSent = true;
            yield return www;
        }
        yield return new WaitForEndOfFrame();
    }
}
