/*
 * Pass-through CryptoObject: encrypto and decrypto return their input, and createProvider returns
 * null, so no provider is ever built.
 */
using System.Security.Cryptography;

namespace VELRANEX.Cipher
{
	public class NonCryptoObject : CryptoObject
	{
		public NonCryptoObject(CryptoObjectConstants constants)
			: base(constants) { }
		
		public override string encrypto(string source)
		{
			return source;
		}
		
		public override string decrypto(string source)
		{
			return source;
		}
		
		public override SymmetricAlgorithm createProvider(string key, int keySize, int blockSize, PaddingMode padding, CipherMode mode)
		{
			return null;
		}
	}
}
