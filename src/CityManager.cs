/*
 * Runs the city scene: after the base loading it takes the city unit manager, shows the city menu
 * and calls InitNav with 58, 58, and it hides the menu when destroyed if GUIManager still exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityManager : SceneManager
{
    [SerializeField]
    UnityEngine.Transform target;    
    CityUManager uManager;

    protected override void Start()
    {
        base.Start();
        uManager = Static.instance.uManager as CityUManager;

        LoadFromProfile();
        GUIManager.instance.ShowCityMenu();
        Static.instance.InitNav(58, 58);
    }

    void LoadFromProfile()
    {
        List<PUnit> units = PItem.GetAll<PUnit>();
        foreach (PUnit unit in units)
        {
 			
        }
    }

    void OnDestroy()
    {
        if (GUIManager.instance)
        {
            GUIManager.instance.HideCityMenu();
        }
    }
}
