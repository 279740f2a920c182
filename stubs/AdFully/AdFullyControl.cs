// Stand-in for the AdFully video-ad service and its control: it can be initialized, and no ad is ever shown.
/// <summary>The video-ad service. There is no ad network here.</summary>
public class AdFullyControl
{
	public static readonly AdFullyControl Instance = new AdFullyControl();

	public void initialize() { }
}
