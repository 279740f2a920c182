// Stand-in for the client's native cipher libraries (com.quaretra.project.client.Cipher / CipherSimple) that
// the start opens and the end closes; the requests' own encryption is VELRANEXCipher, so these only keep state.
namespace com.quaretra.project.client
{
	public static class Cipher
	{
		public static bool IsOpened { get; private set; }
		public static void open() { IsOpened = true; }
		public static void close() { IsOpened = false; }
	}

	public static class CipherSimple
	{
		public static bool IsOpened { get; private set; }
		public static void open() { IsOpened = true; }
		public static void close() { IsOpened = false; }
	}
}
