/*
 * A record read as five fixed slots, each pairing a 16-bit music key with a 32-bit score.
 */
using System;

namespace com.quaretra.project.client.model.account.based
{
	/// <para>54</para>
	/// <para>음악키</para>
	////////////////////////////////////////////////////////////////////
	public interface IRecord
	{
		/// <summary>
		/// 음악키
		///</summary>
		System.Int16			music1ID		{ get; }

		/// <summary>
		/// score1 belongs to music1ID, and every other slot number pairs the same way.
		/// </summary>
		System.Int32			score1			{ get; }

		System.Int16			music2ID		{ get; }

		System.Int32			score2			{ get; }

		System.Int16			music3ID		{ get; }

		System.Int32			score3			{ get; }

		System.Int16			music4ID		{ get; }

		System.Int32			score4			{ get; }

		System.Int16			music5ID		{ get; }

		System.Int32			score5			{ get; }
	}
}
