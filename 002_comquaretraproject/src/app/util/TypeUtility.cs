using System;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.app.util
{
	/// <summary>
	/// 이벤트 기간의 종류. 값은 ToTerm 에 넘기는 시작 쪽 여유(초)이다.
	/// </summary>
	public enum EventTermType
	{
		Display = 5,
	}

	/// <summary>
	/// 앨범(그룹) 기간의 종류. 값은 ToTerm 에 넘기는 시작 쪽 여유(초)이다.
	/// </summary>
	public enum AlbumTermType
	{
		Display = 5,
	}

	public static class TypeUtility
	{
		/// <summary>
		/// 모델의 시작·끝 시각(유닉스 밀리초, null 또는 0 이면 제한 없음)으로 기간을 만든다.
		/// 시작에는 startOffset 초를, 끝에는 endOffset 초를 더한다. 예: (5, -5) 는 앞뒤로 5초씩 좁힌다.
		/// </summary>
		public static Term ToTerm(this ITiming model, int startOffset, int endOffset)
		{
			long start = model.timeStartAt ?? 0;
			long end = model.timeEndAt ?? 0;
			return new Term(
				0 == start ? DateTime.MinValue : start.MsToDateTime().AddSeconds(startOffset),
				0 == end ? DateTime.MaxValue : end.MsToDateTime().AddSeconds(endOffset));
		}
	}
}
