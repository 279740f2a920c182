/*
 * Builds the AES provider that the base class's shared encrypt and decrypt code runs on, set up
 * from the given key, sizes, padding and mode.
 */
using System;
using System.Security.Cryptography;
using Text = System.Text;

namespace VELRANEX.Cipher
{
	public class AesCryptoObject : CryptoObject
	{
		public AesCryptoObject(CryptoObjectConstants constants)
			: base(constants) { }
		
		public override SymmetricAlgorithm createProvider(string key, int keySize, int blockSize, PaddingMode padding, CipherMode mode)
		{
			AesManaged aes = new AesManaged();
			aes.KeySize = keySize;
			aes.BlockSize = blockSize;
			aes.Padding = padding;
			aes.IV = new byte[16];
			
			aes.Mode = mode;
			
			// The key text is cut or zero-padded to exactly the key size in bytes: KeySize 128
			// gives (128+7)/8 = 16, so a 20-byte UTF-8 key keeps its first 16 bytes and a 10-byte
			// key gains six zero bytes.
			int keySizeBytes = (aes.KeySize + 7) / 8;
			byte[] keyBytes = Text.Encoding.UTF8.GetBytes(key);
			Array.Resize(ref keyBytes, keySizeBytes);
			aes.Key = keyBytes;
			
			return aes;
		}
	}
}
