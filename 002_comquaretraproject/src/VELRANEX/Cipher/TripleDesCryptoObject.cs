/*
 * Gives CryptoObject a TripleDES provider set up from the passed sizes, padding and mode.
 */
using System;
using System.Security.Cryptography;
using Text = System.Text;

namespace VELRANEX.Cipher
{
	public class TripleDesCryptoObject : CryptoObject
	{
		public TripleDesCryptoObject(CryptoObjectConstants constants)
			: base(constants) { }
		
		public override SymmetricAlgorithm createProvider(string key, int keySize, int blockSize, PaddingMode padding, CipherMode mode)
		{
			TripleDES des = TripleDES.Create();
			des.KeySize = keySize;
			des.BlockSize = blockSize;
			des.Padding = padding;
			des.IV = new byte[8];
			
			des.Mode = mode;
			
			// UTF-8 key bytes are truncated or zero-padded to the key size in bytes: 192 bits
			// gives (192+7)/8 = 24.
			int keySizeBytes = (des.KeySize + 7) / 8;
			byte[] keyBytes = Text.Encoding.UTF8.GetBytes(key);
			Array.Resize(ref keyBytes, keySizeBytes);
			des.Key = keyBytes;
			
			return des;
		}
	}
}
