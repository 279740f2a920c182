namespace Ext.Async
{
	/// <summary>
	/// 비동기 작업의 취소 신호. 함수가 true 를 돌려주거나, Cancel 되었거나, 부모 신호가 취소되면 취소된 것이다.
	/// interval 이 1 보다 크면 함수는 그 횟수마다 한 번만 다시 물어본다.
	/// </summary>
	public class CancellableSignal
	{
		public delegate bool BooleanFunction();

		readonly BooleanFunction function;
		readonly CancellableSignal parent;
		readonly int interval;
		int asked;
		bool canceled;

		public CancellableSignal(BooleanFunction function, CancellableSignal parent = null, int interval = 1)
		{
			this.function = function;
			this.parent = parent;
			this.interval = interval;
		}

		public static bool IsCanceled(CancellableSignal signal)
		{
			if (null == signal)
				return false;

			if (!signal.canceled && IsCanceled(signal.parent))
				signal.canceled = true;

			if (!signal.canceled && null != signal.function && 0 == (signal.asked++ % System.Math.Max(1, signal.interval)))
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
