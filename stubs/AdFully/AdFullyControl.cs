// Stand-in for the AdFully video-ad service and its control: it can be initialized, and no ad is ever shown.
using System;

/// <summary>The video-ad service. There is no ad network here.</summary>
public class AdFullyControl
{
	public static readonly AdFullyControl Instance = new AdFullyControl();

	public void initialize() { }

	/// <summary>Whether an ad is ready to be shown: never.</summary>
	public bool isPlay() { return false; }

	/// <summary>Shows an ad; with none to show, done hears at once that none was watched.</summary>
	public void play(Action<bool> done) { done(false); }
}
