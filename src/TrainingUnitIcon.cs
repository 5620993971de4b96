/*
 * Shows the unit currently training in a barrack. While enabled, it updates a progress bar and
 * time label on every Production tick, and it cancels its unit through the barrack window.
 */
using UnityEngine;

public class TrainingUnitIcon : UnitIcon
{
    public UISlider progress;
    public UILabel progressLabel;
    private PBarrack barrack;
    
    public void CancelUnit()
    {
        GUIBarrackWindow.instance.CancelUnit(ut);
    }

    public void SetProgressBar(PBarrack b)
    {
        NGUITools.SetActive(progress.gameObject, true);
        barrack = b;
        RefreshProgressBar();

        // Removing before adding keeps a single subscription across repeated calls; OnDisable
        // removes it.
        Production.onTick -= RefreshProgressBar;
        Production.onTick += RefreshProgressBar;
    }

    public void RefreshProgressBar()
    {
        float timeLeft = Production.GetCurrentUnitProgress(barrack);
        float trainingTime = Production.GetCurrentUnitTrainingTime(barrack);

        // Fraction of time left, kept between 0.01 and 1. 30 left of 60 gives 0.5.
        progress.value = Mathf.Clamp(timeLeft / trainingTime, 0.01f, 1);

        progressLabel.text = GUIManager.BuildTimeLeftLabel(timeLeft, trainingTime);

        GUIBarrackWindow.instance.RefreshRecruitsTotalWaitingLabel();
    }

    private void OnDisable()
    {
        Production.onTick -= RefreshProgressBar;
    }
}
