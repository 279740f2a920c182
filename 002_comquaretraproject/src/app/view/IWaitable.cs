namespace com.quaretra.project.app.view
{
	/// <summary>
	/// 읽어 들이는 것이 있는 화면. 다 읽었으면 IsDone 이 true 이다.
	/// </summary>
	public interface IWaitable
	{
		bool IsDone { get; }
	}
}
