// Stand-in for the native pthread_win plugin (threads for the native libraries on Windows): nothing to set up here.
public static class pthread_win
{
	public static void Setup() { }
}
