// Stand-in for the client's native cipher libraries (com.quaretra.project.client.Cipher / CipherSimple) that
// the start opens and the end closes; the requests' own encryption is VELRANEXCipher, so opening and closing
// them has nothing to do.
namespace com.quaretra.project.client
{
	public static class Cipher
	{
		public static void open() { }
		public static void close() { }
	}

	public static class CipherSimple
	{
		public static void open() { }
		public static void close() { }
	}
}
