using System;

namespace com.quaretra.project.client.model.account.based
{
	////////////////////////////////////////////////////////////////////
	public interface IUpdatedAt
	{
		/// <summary>
		/// 마지막수정일시
		///</summary>
		System.Int64		updatedAt		{ get; }
    }
}
