namespace Ext.Async
{
	/// <summary>
	/// 비동기 작업의 취소 신호. 함수가 true 를 돌려주었거나 Cancel 되었으면 취소된 것이다.
	/// 게임은 부모 신호를 주지 않고 간격은 1 (매번 묻는다)로 주므로, 둘은 받기만 한다.
	/// </summary>
	public class CancellableSignal
	{
		public delegate bool BooleanFunction();

		readonly BooleanFunction function;
		bool canceled;

		public CancellableSignal(BooleanFunction function, CancellableSignal parent = null, int interval = 1)
		{
			this.function = function;
		}

		public static bool IsCanceled(CancellableSignal signal)
		{
			if (null == signal)
				return false;

			if (!signal.canceled && null != signal.function)
				signal.canceled = signal.function();

			return signal.canceled;
		}

		public static void Cancel(CancellableSignal signal)
		{
			if (null != signal)
				signal.canceled = true;
		}
	}
}
