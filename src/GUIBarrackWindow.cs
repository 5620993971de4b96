/*
 * Lists every melee unit type with the amount stationed in the current barrack, and lets the
 * player hire units into that barrack's training queue, cancel them, or pay to finish the whole
 * queue. A static instance is set in Awake, and the refreshes read the barrack from
 * Window.currentBuilding. Hiring goes through Production.instance.Pay, and the chosen unit is kept
 * in pendingUnit until a callback fires. RefreshAvailableUnits must run before RefreshUnitsQueue
 * and RefreshLabels, because it resets cachedBarrackUnitsCount, the queue adds to that count, and
 * the label prints it. While shown, the window listens to Production.onUnitPop, and a finish-now
 * payment also listens to Production.onTick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIBarrackWindow : Window
{
	public static GUIBarrackWindow instance;
	[SerializeField]
	public UIToggle trainingMenuToggle;
	[SerializeField]
	private UILabel recruitsCapacityLabel;
	[SerializeField]
	private UILabel totalWaitLabel;
	[SerializeField]
	private UILabel recruitsFinishButtonLabel;
	[SerializeField]
	private UIScrollView aUnitsScrollView;
	[SerializeField]
	private UIScrollView tUnitsScrollView;
	[SerializeField]
	public GUIItemList aUnitIcons;
	[SerializeField]
	public GUIItemList tUnitIcons;
	[SerializeField]
	private UIPanel trainingUnitsPanel;
	[SerializeField]
	private UI2DSprite barrackIcon;
	
	/// <summary>
	/// Room taken by stationed plus queued units, summed as amount times hireRoom. For example, 3
	/// stationed units with hireRoom 2 plus 1 queued unit with hireRoom 5 gives 11.
	/// </summary>
	private int cachedBarrackUnitsCount;
	private CityMeleeData pendingUnit;
	
	///////////////////
	////                MONOBEHAVIOUR               ////
	///////////////////
	void Awake()
	{
		instance=this;
		
		// Creates five icons in each list before any barrack is shown.
		aUnitIcons.RefreshList(5);
		tUnitIcons.RefreshList(5);
	}
	
	void OnDestroy()
	{
		instance=null;
	}
	
	
	///////////////////
	////                FUNCS               ////
	///////////////////
	public void RefreshRecruitsTotalWaitingLabel()
	{
		if(Window.currentBuilding==null) return;
		
		float totalTime=Production.GetTotalTrainingTime(Window.currentBuilding.pData as PBarrack);
		instance.totalWaitLabel.text=GUIManager.BuildTimeLeftLabel(0f, totalTime);
		recruitsFinishButtonLabel.Localize();
		// The localized text is used as the format string, with "{re}" as argument 0 and the gem
		// price for the total remaining time as argument 1.
		recruitsFinishButtonLabel.text=string.Format(recruitsFinishButtonLabel.text, "{re}", Production.GetTimeGemPrice(totalTime));
	}
	
	public static void PumpButton(GUIItemList list, CityMeleeData ut)
	{
		foreach(GUIItem a in list.list)
		{
			UnitIcon icon=a as UnitIcon;
			if(icon.ut==ut)
			{
				icon.Pump();
			}
		}
	}
	
	public void OrderUnit(CityMeleeData ut)
	{
		pendingUnit=ut;
		
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		// The new unit's room plus the amount Production reports must fit the capacity. For
		// example, hireRoom 4 with 18 already present and capacity 20 gives 22, so the warning is
		// shown instead.
		if((ut.data as MeleeData).hireRoom+Production.GetBarrackUnitAmount(barrack)<=Production.GetBarrackCapacity(barrack))
		{
			// The price list is indexed by the player's level for this unit type minus one, so
			// level 1 reads element 0. The price is charged in the fourth of five resource slots.
			int price=ut.hirePrice[PPlayer.getLevel(ut.ID)-1];
			Production.instance.Pay(new int[] {0, 0, 0, price, 0},
						new Production.EventHandler(OrderUnitConfirm),
						new Production.EventHandler(OrderUnitCancel));
		}
		else
		{
			TextGUI.instance.ShowMessage("gui_warning_nobarrackcapacity", TextGUI.Colors.Red);
		}
	}
	
	private void OrderUnitConfirm()
	{
		// Payment resolves through this callback after OrderUnit returns, so the unit comes from
		// the field set there.
		CityMeleeData ut=pendingUnit;
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		
		Production.instance.OrderUnit(barrack, ut);
		RefreshAvailableUnits();
		RefreshUnitsQueue();
		RefreshLabels();
		// Plays Pump on the matching icon in the training queue list.
		PumpButton(tUnitIcons, ut);
	}
	
	private void OrderUnitCancel()
	{
		pendingUnit=null;
	}
	
	public void CancelUnit(CityMeleeData ut)
	{
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		
		// Refunds the price at the current level, into the same slot that OrderUnit charges.
		Production.AddToPlayer(new int[] {0, 0, 0, ut.hirePrice[PPlayer.getLevel(ut.ID)-1], 0});
		Production.instance.CancelUnit(barrack, ut);
		RefreshAvailableUnits();
		RefreshUnitsQueue();
		RefreshLabels();
	}
	
	public void Show()
	{
		base.Show();
		
		// Removing before adding keeps a single subscription when Show runs again while the window
		// is already open, for example when returning from the info window.
		Production.onUnitPop -= UnitsChangedRefresh;
		Production.onUnitPop += UnitsChangedRefresh;
		
		// The scroll menu's previous, next and close buttons call ShowPrevBarrack, ShowNextBarrack
		// and Hide.
		GUIManager.scrollMenu.Show(false, true, false,true, ShowPrevBarrack, ShowNextBarrack, Hide);
		
		barrackIcon.sprite2D=GUIManager.instance.barracksButtons[(Window.currentBuilding as Barrack).index];
		
		RefreshAvailableUnits();
		tUnitsScrollView.SetDragAmount(0f, 0, false);
		RefreshUnitsQueue();
		RefreshLabels();
	}
	
	public override void Hide()
	{
		base.Hide();
		trainingMenuToggle.value=false;
		Production.onUnitPop -= UnitsChangedRefresh;
	}
	
	
	
	private void UnitsChangedRefresh(PBarrack barrack, CityMeleeData ut)
	{
		// Pops from other barracks are ignored.
		if(barrack==Window.currentBuilding.pData as PBarrack)
		{
			// If the queue has emptied while a finish-now popup is open, the popup is closed and
			// its per-tick price refresh is stopped.
			if(barrack.queue.Count==0 && PopupGUI.instance.finishNowIsPending)
			{
				PopupGUI.instance.HidePopup();
				Production.onTick-=RefreshPayWindow;
			}
			
			RefreshAvailableUnits();
			RefreshUnitsQueue();
			RefreshLabels();
			PumpButton(aUnitIcons, ut);
		}
	}
	
	private void RefreshAvailableUnits()
	{
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		List<CityMeleeData> list=Item.GetAll<CityMeleeData>();
		int count=list.Count;
		// One icon per unit type, in the order Item.GetAll returns them.
		aUnitIcons.RefreshList(count);
		aUnitsScrollView.SetDragAmount(0f, 0, false);
		int i=0;
		
		cachedBarrackUnitsCount=0;
		foreach(CityMeleeData ut in list)
		{
			PUnitStack unit=barrack.units.Find(u=>u.id==ut.ID);
			int uAmount=unit!=null ? unit.amount : 0;
			
			bool locked=Player.checkProgress(ut.appear);
			
			(aUnitIcons.list[i] as UnitIcon).SetUnitIcon(
				i,
				uAmount,
				ut.activIcon,
				ut,
				OrderUnit,
				UnitInfo,
				true,
				locked
			);
			cachedBarrackUnitsCount+=uAmount*(ut.data as MeleeData).hireRoom;
			i++;
		}
	}
	
	public void RefreshUnitsQueue()
	{
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		
		if(!trainingUnitsPanel.gameObject.activeInHierarchy) trainingMenuToggle.value=false;
		int count=barrack.queue.Count;
		// Set when the toggle was off before this refresh, so the panel animation plays only when
		// the queue goes from empty to non-empty.
		bool preventPanelAnim=!trainingMenuToggle.value;
		tUnitIcons.RefreshList(count);
		int i=0;
		foreach(PUnitStack unit in barrack.queue)
		{
			TrainingUnitIcon icon=tUnitIcons.list[i]as TrainingUnitIcon;
			CityMeleeData cityData=Item.GetAll<CityMeleeData>().Find(u=>u.ID==unit.id);
			icon.SetUnitIcon(
				i,
				unit.amount,
				cityData.activIcon,
				cityData,
				null, null, false, true, "+{0}"
			);
			if(i==0)
			{
				// Only the first queue entry gets a progress bar, bound after the end of the
				// frame.
				StartCoroutine(SubscribeRoutine(icon));
			}
			cachedBarrackUnitsCount+=unit.amount*(cityData.data as MeleeData).hireRoom;
			i++;
		}
		
		trainingMenuToggle.value=count!=0;
		if(preventPanelAnim && trainingMenuToggle.value)
		{
			trainingUnitsPanel.animation.Play();
		}
	}
	
	private IEnumerator SubscribeRoutine(TrainingUnitIcon tui)
	{
		yield return new WaitForEndOfFrame();
		// An icon hidden meanwhile (the queue emptied in the same frame) has already unsubscribed.
		if(tui.gameObject.activeInHierarchy)
			tui.SetProgressBar(Window.currentBuilding.pData as PBarrack);
	}
	
	public void ShowNextBarrack()
	{
		// Wraps past the last barrack to index 0. If the current building is not found, FindIndex
		// gives -1, and the search starts at 0.
		int nextBarrackIndex=Production.barracks.FindIndex(b=>b.unit==Window.currentBuilding)+1;
		if(nextBarrackIndex>=Production.barracks.Count)
		{
			nextBarrackIndex=0;
		}
		// For a level-0 barrack, if availableBarracksAmount is positive, currentBuilding is moved
		// onto it and the search continues from there. Otherwise nothing changes.
		if(Production.barracks[nextBarrackIndex].level==0)
		{
			if(Production.availableBarracksAmount>0)
			{
				GUIManager.instance.currentBuilding=Production.barracks[nextBarrackIndex].unit as CityBuilding;
				ShowNextBarrack();
			}
			return;
		}
		GUIManager.instance.SelectBuilding(Production.barracks[nextBarrackIndex].unit as CityBuilding);
	}
	
	public void ShowPrevBarrack()
	{
		// Wraps below 0 to the last barrack, and a missing current building (-2) also lands there.
		int prevBarrackIndex=Production.barracks.FindIndex(b=>b.unit==Window.currentBuilding)-1;
		if(prevBarrackIndex<0)
		{
			prevBarrackIndex=Production.barracks.Count-1;
		}
		if(Production.barracks[prevBarrackIndex].level==0)
		{
			if(Production.availableBarracksAmount>0)
			{
				GUIManager.instance.currentBuilding=Production.barracks[prevBarrackIndex].unit as CityBuilding;
				ShowPrevBarrack();
			}
			return;
		}
		GUIManager.instance.SelectBuilding(Production.barracks[prevBarrackIndex].unit as CityBuilding);
	}
	
	public override void RefreshLabels()
	{
		if(!Window.currentBuilding)
		{
			return;
		}
		int cap=Production.GetBarrackCapacity(Window.currentBuilding.pData as PBarrack);
		// The previous and next buttons appear only when more than one barrack is available.
		GUIManager.scrollMenu.ShowPrevNext(Production.availableBarracksAmount>1);
		GUIManager.scrollMenu.titleLabel.localize.key="gui_barrack_title_label";
		GUIManager.scrollMenu.titleLabel.Localize();
		// The title shows the barrack's one-based number.
		GUIManager.scrollMenu.AddTitleData((Window.currentBuilding as Barrack).index+1);
		
		recruitsCapacityLabel.Localize();
		// Format argument 0 is the occupied room and argument 1 is the capacity.
		recruitsCapacityLabel.text=string.Format(recruitsCapacityLabel.text, 
			cachedBarrackUnitsCount,
			cap
		);
	}
	
	
	
	public void CompleteQueue()
	{
		RefreshPayWindow();
		
		// Calls Pay again on every tick, so the price follows the shrinking total training time
		// until the payment is confirmed or cancelled.
		Production.onTick+=RefreshPayWindow;
	}
	
	private void RefreshPayWindow()
	{
		float time=Production.GetTotalTrainingTime(Window.currentBuilding.pData as PBarrack);
		Production.instance.Pay(time,
			new Production.EventHandler(CompleteQueueConfirm),
			new Production.EventHandler(CompleteQueueCancel), false);
	}
	
	private void CompleteQueueConfirm()
	{
		PBarrack barrack=Window.currentBuilding.pData as PBarrack;
		
		Production.instance.CompleteAllQueues((Window.currentBuilding as Barrack).index);
		RefreshAvailableUnits();
		RefreshUnitsQueue();
		RefreshLabels();
		// Stops the per-tick refresh begun by CompleteQueue.
		Production.onTick-=RefreshPayWindow;
	}
	
	private void CompleteQueueCancel()
	{
		Production.onTick-=RefreshPayWindow;
	}
	
	public void UnitInfo(CityMeleeData cityMeleeData)
	{
		trainingMenuToggle.value=false;
		
		// Closing the info window returns here through Show.
		GUIInfoWindow.instance.returnFunc=Show;
		GUIInfoWindow.instance.Show(cityMeleeData);
	}
}
