using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lab window: lists the units the lab researches, with their levels. A unit opens the info
/// window, which runs the upgrade.
/// </summary>
public class GUILabWindow : Window
{
	public static GUILabWindow instance;
	[SerializeField]
	private GUIItemList unitIcons;

	void Awake()
	{
		instance=this;
	}

	void OnDestroy()
	{
		instance=null;
	}

	public override void Show()
	{
		GUIManager.scrollMenu.Show(false, true, false, true, null, null, Hide);
		base.Show();
	}

	public override void RefreshLabels()
	{
		if(!Window.currentBuilding)
		{
			return;
		}
		GUIManager.scrollMenu.titleLabel.localize.key="gui_lab_title";
		GUIManager.scrollMenu.titleLabel.Localize();
		GUIManager.scrollMenu.AddTitleData(Window.currentBuilding.pData.level);
		
		List<CityMeleeData> list=Item.GetAll<CityMeleeData>();
		unitIcons.RefreshList(list.Count);
		for(int i=0; i<list.Count; i++)
		{
			CityMeleeData unitData=list[i];
			// The amount shown is the unit's level. Units not reached in the story yet are
			// inactive, as in the barrack.
			(unitIcons.list[i] as UnitIcon).SetUnitIcon(
				i,
				PPlayer.getLevel(unitData.ID),
				unitData.activIcon,
				unitData,
				UnitInfo,
				UnitInfo,
				true,
				Player.checkProgress(unitData.appear)
			);
		}
	}

	public void UnitInfo(CityMeleeData cityMeleeData)
	{
		toggle.value=false;
		
		// After the info window returns, this window is shown again through Show.
		GUIInfoWindow.instance.returnFunc=Show;
		GUIInfoWindow.instance.Show(cityMeleeData);
	}
}
