namespace com.quaretra.project.app.control
{
	/// <summary>
	/// 요청에 붙이는 선택 사항(Client.NetworkHandler.setExternalOption 의 비트). NetworkControl 의 예외 핸들러가 읽는다.
	/// 1 은 TimeControl 이 네트워크 확인 요청에 붙인다.
	/// </summary>
	public static class Network
	{
		public enum Option
		{
			/// <summary>
			/// 실패를 기록(로그)하지 않는다. 부른 쪽이 실패를 스스로 다룬다.
			/// </summary>
			SILENT = 2,
		}
	}
}
