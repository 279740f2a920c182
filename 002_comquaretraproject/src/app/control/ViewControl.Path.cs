using com.quaretra.project.app.control.contents;

namespace com.quaretra.project.app.control
{
	public static partial class ViewControl
	{
		/// <summary>
		/// A negative code means no artist, and the method returns null. A non-negative code that
		/// is not found also returns null, so callers must handle a null path.
		/// </summary>
		public static Ext.Unity3D.Cdn.WWWFile.DownloadPath ToProfilePath(this short code)
		{
			if (0 <= code) {
				ArtistControl.Data data = ArtistControl.Find (code);
				if (data != null) {
					return data.ProfileImagePath;
				}
			}
			return null;
		}

		/// <summary>
		/// This uses the same rules as ToProfilePath: a negative or unknown group code gives null.
		/// </summary>
		public static Ext.Unity3D.Cdn.WWWFile.DownloadPath ToEmblemPath(short code)
		{
			if (0 <= code) {
				GroupControl.Data data = GroupControl.Find (code);
				if (data != null) {
					return data.EmblemImagePath;
				}
			}
			return null;
		}
	}
}
