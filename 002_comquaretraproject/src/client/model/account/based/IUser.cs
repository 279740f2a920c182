/*
 * Read-only public profile of a user: a 64-bit object ID, a nickname, an optional profile image
 * number and a leader card.
 */
using System;

using com.quaretra.project.client.model.type;

namespace com.quaretra.project.client.model.account.based
{
	/// <para>19</para>
	/// <para>20</para>
	/// <para>21</para>
	/// <para>닉네임, 프로필 이미지</para>
	////////////////////////////////////////////////////////////////////
	public interface IUser
	{
        System.Int64			objectID		{ get; }

		System.String			nickname		{ get; }

		System.Nullable<System.Int16>	profileImage	{ get; }

		LeaderCard				leaderCard		{ get; }
	}
}
