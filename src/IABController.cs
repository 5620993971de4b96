using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bank's in-app billing: the gem packs on sale, bought through the app store's billing
/// service.
/// </summary>
public class IABController : MonoBehaviour
{
	public static IABController instance;

	// The bank shows the first five packs.
	public List<IAPurchase> purchases=new List<IAPurchase>();

	void Awake()
	{
		instance=this;
	}

	void OnDestroy()
	{
		instance=null;
	}
}
