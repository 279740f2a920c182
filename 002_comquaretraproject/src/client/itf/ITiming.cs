using System;

namespace com.quaretra.project.client.itf
{
	/// <para>192</para>
	/// <para>기록</para>
	////////////////////////////////////////////////////////////////////
	public interface ITiming
	{
		/// <summary>
		/// 0이면 무제한
		///</summary>
		Nullable<Int64>		timeStartAt		{ get; }

		/// <summary>
		/// 0이면 무제한
		///</summary>
		Nullable<Int64>		timeEndAt		{ get; }

	}
}
