/*
 * Performs one cinematic step of a SceneScenario: play can point the main camera at the actor,
 * carries out the chosen action, and then reports completion through imDone. Actions that must be
 * waited for hand imDone to a mover, a distance trigger or a subscenario's end event instead of
 * calling it at once. Spawn and hide also switch on a companion target object.
 */
using UnityEngine;
using System;

[Serializable]
public class SceneAction : SceneBasic
{
    public GameObject actor;
    public GameObject target;
    public CinematicAction action;
	public bool performOnLoad;
	public bool focusIt = true;

    public SceneAction()
    {

    }

    public override void play()
    {
		base.play();
		if (focusIt) {
						Static.instance.MainCamera.target = actor.transform;
		}
        // Stays true unless a callback has taken over calling imDone; in that case the step ends
        // only when that callback fires.
        bool instantAction = true;
        switch (action)
        {
            case CinematicAction.spawn:
                {
                    actor.SetActive(true);
                    break;
                }
            case CinematicAction.walk:
                {
                    //cinematic walker
                    Attacker atk = actor.GetComponent<Attacker>();
                    Hero hero = actor.GetComponent<Hero>();
                    if(atk!=null)
                    {
                        // The Attacker is moved by an added CinematicMover marked as sleeper, with
                        // the unit's own target cleared and a path checked to the target position.
                        CinematicMover mover = actor.AddComponent<CinematicMover>();
                        mover.unit = atk;
                        mover.unit.target = null;
                        mover.unit.CheckPath(target.transform.position);
                        mover.sleeper = true;
                        mover.target = target.transform.position;
                        if(waitForIt)
                        {
                            mover.unitReached = new TriggerBase.TriggerEvent(imDone);
                            instantAction = false;
                        }
                    }
                    else
                    {
                        if(hero != null)
                        {
                            if(waitForIt)
                            {
                                // The trigger is added before the move starts; it fires imDone
                                // once the hero is within 0.25 units of the target and then
                                // removes itself.
                                DistanceTrigger trig = target.AddComponent<DistanceTrigger>();
                                trig.distance = 0.25f;
                                trig.walker = actor.transform;
                                trig.walkerInRadius = new TriggerBase.TriggerEvent(imDone);
                                instantAction = false;
                            }
                            hero.MoveToPoint(target.transform.position, true, false, true);
                        }
                        else
                        {
                            // instantAction stays true here, so the step still completes.
                            Debug.LogError("Tried to walk an unwalking object!");
                        }
                    }
                    break;
                }
            case CinematicAction.jump:
                {
                    actor.transform.position = target.transform.position;
                    break;
                }
            case CinematicAction.attack:
                {
                    Mover mvr = actor.GetComponent<Mover>();
                    if(mvr != null)
                    {
                        mvr.changeAnim(Mover.anim.hit);
                        // Exact type check: only Attacker itself, not a subclass, gets isAttacking
                        // set.
                        if(mvr.GetType() == typeof(Attacker))
                        {
                            (mvr as Attacker).isAttacking = true;
                        }
                    }
                    break;
                }
            case CinematicAction.face:
                {
                    Mover mvr = actor.GetComponent<Mover>();
                    if(mvr != null && target != null)
                    {
                        mvr.CheckAnimDirection(target.transform.position);
                    }
                    break;
                }
            case CinematicAction.die:
                {
                    (Static.instance.uManager as BattleUManager).kill(actor.GetComponent<Unit>());
                    break;
                }
			case CinematicAction.hide:
				{
					actor.SetActive(false);
					break;
				}
            // Reached by turn and by any other value without its own case; an actor carrying a
            // SceneScenario has that scenario loaded as a subscene.
            default:
                {
                    SceneScenario scScenario = actor.GetComponent<SceneScenario>();
                    if (scScenario != null)
                    {
                        scScenario.loadScene();
                        // When waiting, the subscene's end completes this step; otherwise, under
                        // the buildGold tutorial line, the subscene's end force-ends the parent
                        // scenario.
                        if (waitForIt)
                        {
                            instantAction = false;
                            scScenario.subsceneEnd += new SceneScenario.TriggerEvent(imDone);
                        }
                        else if (parent != null && parent.ttrLine == TutorialLines.buildGold)
                        {
                            scScenario.subsceneEnd += new SceneScenario.TriggerEvent(parent.forceEnd);
                        }
                    }
                    break;
                }
        }
		if(action == CinematicAction.spawn || action == CinematicAction.hide)
		{
            // Applies only when the action is played standalone or as the parent's live step, so
            // actions replayed by loadScene for performOnLoad leave the target alone.
            if (target != null && (parent == null || id == parent.currentStep))
			{
				// The actor was just deactivated, so a target still parented under it would stay
				// inactive in the hierarchy; moving it to the actor's parent lets it show.
				if(action == CinematicAction.hide && target.transform.parent == actor.transform)
				{
					target.transform.parent = actor.transform.parent;
				}
				target.SetActive(true);
			}
		}
        if (instantAction)
        {
            imDone();
        }
    }
}
