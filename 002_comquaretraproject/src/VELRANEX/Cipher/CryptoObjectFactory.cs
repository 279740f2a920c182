/*
 * Produces the app's CryptoObject. The public create fills in fixed AES settings (128-bit key and
 * block, CBC, PKCS7) with one key for both directions. The private overload then picks the
 * concrete class from the Type field.
 */
using System;
using System.Security.Cryptography;

namespace VELRANEX.Cipher
{
	public class CryptoObjectFactory
	{
		public static CryptoObject create()
		{
			CryptoObjectConstants constants = new CryptoObjectConstants();
			
			constants.Type = CryptoObjectConstants.CryptoType.AES;
			constants.Padding = PaddingMode.PKCS7;
			constants.Mode = CipherMode.CBC;
			constants.KeySize = 128;
			constants.BlockSize = 128;
			constants.SendAndReceive = true;

			// The key string comes from SystemBridgeCS and is used as both EncKey and DecKey, so
			// encryption and decryption share one key.
			string aesKey = SystemBridgeCS.CopyStringManaged (3549345, 64);
			
			constants.EncKey = aesKey;
			constants.DecKey = aesKey;
			
			return create(constants);
		}
		
		static CryptoObject create(CryptoObjectConstants constants)
		{
			// Custrom maps to AES, and None or any unlisted value falls through to
			// NonCryptoObject, which returns strings unchanged.
			switch (constants.Type)
			{
			case CryptoObjectConstants.CryptoType.AES:
			case CryptoObjectConstants.CryptoType.Custrom:
				return new AesCryptoObject(constants);
			case CryptoObjectConstants.CryptoType.TripleDES:
				return new TripleDesCryptoObject(constants);
				
			case CryptoObjectConstants.CryptoType.None:
			default:
				return new NonCryptoObject(constants);
			}
		}
	}
}
