/*
 * Holds an item's icon type, icon code and quantity, and resolves the icon's download path through
 * ExtraResourceControl on first read.
 */
using static Ext.Unity3D.Cdn.WWWFile;

namespace com.quaretra.project.app.control.contents.model
{
	/// <summary>Item data.</summary>
	public class PackageItem
	{
		private DownloadPath iconPath;

		public PackageItem(short? iconType, short? icon, int? quantity)
		{
			IconType = iconType;
			Icon = icon;
			Quantity = quantity;
		}
		public PackageItem(short? iconType, short? icon, int? quantity, int localename)
		{
			IconType = iconType;
			Icon = icon;
			Quantity = quantity;
			LocaleName = localename;
		}

		public short? IconType { get; private set; }
		public short? Icon { get; private set; }
		public int? Quantity { get; private set; }
		public int LocaleName { get; private set; }
		/// <summary>
		/// Cached only once found; while the lookup fails or the resource is not an icon, it
		/// returns null and retries on the next read.
		/// </summary>
		public DownloadPath IconPath {
			get {
				if (iconPath == null) {
					if (Icon.HasValue) {
						var data = ExtraResourceControl.Find(Icon.Value);
						if (data != null && data.IsIcon) {
							iconPath = data.DownloadPath;
						}
					}
				}
				return iconPath;
			}
		}

		/// <summary>
		/// LocaleName is not part of the check.
		/// </summary>
		public bool IsValid {
			get {
				return IconType.HasValue && Icon.HasValue && Quantity.HasValue;
			}
		}
	}

}
