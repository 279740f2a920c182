using System;

namespace com.quaretra.project.app
{
	/// <summary>
	/// 시작과 끝이 있는 기간. 끝이 없으면 EndAt 은 DateTime.MaxValue, 시작이 없으면 시작은 DateTime.MinValue.
	/// default(Term) 은 기간이 아니다(IsValid 가 false, 어떤 시각도 포함하지 않는다).
	/// </summary>
	public struct Term
	{
		public Term(DateTime startAt, DateTime endAt) : this()
		{
			this.startAt = startAt;
			EndAt = endAt;
			IsValid = true;
		}

		readonly DateTime startAt;
		public DateTime EndAt { get; private set; }
		public bool IsValid { get; private set; }

		/// <summary>
		/// 시작 시각은 포함하고 끝 시각은 포함하지 않는다.
		/// </summary>
		public bool Contains(DateTime time)
		{
			return IsValid && startAt <= time && time < EndAt;
		}
	}
}
