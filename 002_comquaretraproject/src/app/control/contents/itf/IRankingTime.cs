/*
 * Ranking timestamp view: the raw updatedAt source, plus the update time in milliseconds and as a
 * DateTime.
 */
using System;

using com.quaretra.project.client.model.account.based;

namespace com.quaretra.project.app.control.contents.itf
{
	/// <para>192</para>
	/// <para>기록</para>
	////////////////////////////////////////////////////////////////////
	public interface IRankingTime
	{
		IUpdatedAt		Raw { get; }

		Int64			UpdatedTimeMs { get; }

		DateTime		UpdatedTime { get; }
	}
}
