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
	public void ResourceBarCountsTowardNewValueAndFillsAgainstItsLimit()
	{
		var go = new GameObject("bar");
		var label = new GameObject("label").AddComponent<UILabel>();
		var bar = go.AddComponent<ResourceBar>();
		bar.progress = go.GetComponent<UIProgressBar>();
		typeof(ResourceBar).GetField("label", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(bar, label);
		bar.SetLimit(200);
		bar.NewValue(50);
		Engine.Frame();
		Assert.InRange(int.Parse(label.text), 1, 49);
		Engine.Run(3f);
		Assert.Equal("50", label.text);
		Assert.Equal(0.25f, bar.progress.value, 3);

		bar.NewValue(400);
		Engine.Run(3f);
		Assert.Equal("400", label.text);
		Assert.Equal(1f, bar.progress.value);
	}

	[Fact]
	public void LinearTweenerReachesItsTargetAndReportsOnlyWhenNotStopped()
	{
		var tween = new GameObject("pulse").AddComponent<FloatLinearTweener>();
		tween.from = 0; tween.to = 1; tween.forwardSpeed = 2; tween.reverseSpeed = 4;
		int finished = 0;
		tween.onFinished = forward => finished++;
		tween.PlayForward();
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
