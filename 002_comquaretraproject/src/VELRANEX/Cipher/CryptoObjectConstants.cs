/*
 * Unity-serializable settings that say which cipher to use and how: algorithm type, padding, mode,
 * key and block sizes, and separate keys for encrypting and decrypting.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

namespace VELRANEX.Cipher
{
	public class CryptoObjectConstants : ScriptableObject
	{
		public enum CryptoType
		{
			None,
			AES,
			TripleDES,
			/// <summary>
			/// CryptoObjectFactory builds an AES object for this value as well.
			/// </summary>
			Custrom
		}

		[SerializeField]
		public CryptoType Type;
		[SerializeField]
		public PaddingMode Padding;
		[SerializeField]
		public CipherMode Mode;
		[SerializeField]
		public int KeySize;
		[SerializeField]
		public int BlockSize;
		[SerializeField]
		public bool SendAndReceive;
		[SerializeField]
		public string EncKey;
		[SerializeField]
		public string DecKey = string.Empty;
	}
}
