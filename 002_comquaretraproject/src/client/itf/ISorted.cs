/*
 * Exposes the 16-bit index that implementing types are sorted by.
 */
using System;

namespace com.quaretra.project.client.itf
{
	/// <summary>
	/// 정렬 순서
	///</summary>
	////////////////////////////////////////////////////////////////////
	public interface ISorted
	{
		System.Int16	index { get; }
	}
}
