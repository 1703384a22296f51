// Stand-in for the Android immersive-mode plug-in (hides the system bars): there is no Android activity here.
public static class ImmersiveMode
{
	public static void AddCurrentActivity()
	{
	}
}
