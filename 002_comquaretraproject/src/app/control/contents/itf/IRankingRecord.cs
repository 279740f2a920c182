using System;
using System.Collections.Generic;

using com.quaretra.project.client.model.account;
using com.quaretra.project.client.model.account.based;

using com.quaretra.project.app.control.contents.model;

namespace com.quaretra.project.app.control.contents.itf
{
	/// <summary>
	/// Abstract Ranking Object
	///</summary>
	/// <para>192</para>
	/// <para>기록</para>
	////////////////////////////////////////////////////////////////////
	public interface IRankingRecord
	{
		/// <summary>
		/// 기록
		///</summary>
		IRecord				Raw { get; }

		/// <summary>
		/// 정렬 개체
		///</summary>		
		List<RecordInfo>	List { get; }

		/// <summary>
		/// Best entry of List.
		/// </summary>
		RecordInfo			TopRecord { get; }

		/// <summary>
		/// Int32 sum of scores; can overflow if many large scores are added.
		/// </summary>
		Int32				TotalScore { get; }
	}
}
