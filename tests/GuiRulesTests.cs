using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Rules of the interface pieces that every screen rests on, run on the engine stand-in.</summary>
public class GuiRulesTests : IDisposable
{
	public GuiRulesTests() { Engine.Reset(); }
	public void Dispose() { Engine.Reset(); }

	[Fact]
	public void LinearTweenerReachesItsTargetAndReportsOnlyWhenNotStopped()
	{
		var tween = new GameObject("pulse").AddComponent<FloatLinearTweener>();
		tween.from = 0; tween.to = 1; tween.forwardSpeed = 2; tween.reverseSpeed = 4;
		int finished = 0;
		tween.onFinished = forward => finished++;
		tween.PlayForward();
		// Forward speed 2 covers 0 to 1 in half a second, so one second reaches 1 and fires
		// onFinished once.
		Engine.Run(1f);
		Assert.Equal(1f, tween.value);
		Assert.Equal(1, finished);

		tween.PlayReverse();
		Engine.Frame(); Engine.Frame();
		tween.Stop();
		Engine.Run(1f);
		Assert.True(tween.value > 0 && tween.value < 1);
		Assert.Equal(1, finished);
	}
}
