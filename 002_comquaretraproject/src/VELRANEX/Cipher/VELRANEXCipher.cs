/*
 * Static entry point for encoding strings. Context holds the active CryptoObject, initialize
 * points it at a default built once by CryptoObjectFactory, and encode and decode forward to it.
 * Context starts null, so initialize must be called, or Context set, before encode or decode.
 */
using System.Text;
using System.Security.Cryptography;

namespace VELRANEX.Cipher
{
	public static class VELRANEXCipher
	{
		static CryptoObject staticContextProperty = null;
		
		static VELRANEXCipher()
		{
		}
		
		public static CryptoObject StaticContext
		{ 
			get
			{
				// Built on first access and then reused, so every later initialize shares the same
				// object.
				if (staticContextProperty == null)
					staticContextProperty = CryptoObjectFactory.create();
				return staticContextProperty;
			}
		}
		
		public static CryptoObject Context
		{
			get;
			set;
		}
		
		public static void initialize()
		{
			Context = StaticContext;
		}
				
		public static string encode(string data)
		{
			return Context.encrypto(data);
		}
		
		public static string decode(string data)
		{
			return Context.decrypto(data);
		}
		
		public static string md5(string value) {
		    MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
	
		    byte[] mdByte = md5Provider.ComputeHash(Encoding.UTF8.GetBytes(value));
		    StringBuilder sb = new StringBuilder();
	
		    // Each byte becomes two lowercase hex digits, so the 16-byte MD5 hash gives a
		    // 32-character string.
		    for (int i = 0; i < mdByte.Length; i++) {
		        sb.Append(mdByte[i].ToString("x2"));
		    }
		    return sb.ToString();
		}
	}
}
