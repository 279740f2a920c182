/*
 * Holds two symmetric providers, one for encrypting and one for decrypting, which a subclass
 * builds through createProvider, and turns strings into Base64 ciphertext and back. The
 * constructor builds both providers at once, from EncKey and DecKey. encrypto and decrypto then
 * run UTF-8 bytes through cipher.
 */
using System;
using System.IO;
using Text = System.Text;
using System.Security.Cryptography;

namespace VELRANEX.Cipher
{
	public abstract class CryptoObject
	{
		public CryptoObject(CryptoObjectConstants constants)
		{
			Constants = constants;
			
			// createProvider is virtual and is called from this constructor, so it runs before any
			// subclass constructor body; the base version returns null, which leaves the providers
			// null for subclasses that never use them.
			Encrypto = createProvider(Constants.EncKey, Constants.KeySize, Constants.BlockSize, Constants.Padding, Constants.Mode);
			Decrypto = createProvider(Constants.DecKey, Constants.KeySize, Constants.BlockSize, Constants.Padding, Constants.Mode);
		}
		
		public CryptoObjectConstants Constants
		{
			get;set;
		}
		public SymmetricAlgorithm Encrypto 
		{
			get;set;
		}
		public SymmetricAlgorithm Decrypto 
		{
			get;set;
		}
		
		private byte[] cipher(byte[] source, ICryptoTransform crypt)
		{
			byte[] result;
			
			using (MemoryStream memory = new MemoryStream())
			{
				using (CryptoStream stream = new CryptoStream(memory, crypt, CryptoStreamMode.Write))
				{
					stream.Write(source, 0, source.Length);
					// FlushFinalBlock writes the padded last block before the bytes are read; with
					// PKCS7 and a 16-byte block, 5 input bytes give 16 output bytes and 16 input
					// bytes give 32.
					stream.FlushFinalBlock();
					result = memory.ToArray();
				}
			}
			
			return result;
		}
		
		public virtual string encrypto(string source)
		{
			byte[] encryptoBytes = cipher(Text.Encoding.UTF8.GetBytes(source), Encrypto.CreateEncryptor(Encrypto.Key, Encrypto.IV));
			return Convert.ToBase64String(encryptoBytes);
		}
		
		public virtual string decrypto(string source)
		{
			try
			{
				byte[] sourceBytes = Convert.FromBase64String(source);
				byte[] decryptoBytes = cipher(sourceBytes, Decrypto.CreateDecryptor(Decrypto.Key, Decrypto.IV));
				return Text.Encoding.UTF8.GetString(decryptoBytes);
			}
			catch (FormatException)
			{
				// Text that is not valid Base64 comes back unchanged; other exceptions raised
				// while decrypting are not caught here.
				return source;
			}
		}
		
		public virtual SymmetricAlgorithm createProvider(string key, int keySize, int blockSize, PaddingMode padding, CipherMode mode)
		{
			return null;
		}
	}
}
