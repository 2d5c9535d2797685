using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace IXVONO.Black.Configs {

	/// <summary>
	/// Kiosk settings, read once from Configs\Settings.xml (the &lt;settings&gt; part) when first used.
	/// A setting the file does not name keeps the value written here.
	/// </summary>
	public static class Settings {
		// Folder for the cart thumbnails.
		public static string CartThumbsDir = "CartThumbs";
		// Hot-folder share when RunLocal is false; ends with '\'.
		public static string PrintServer = "";
		// Kiosk number written into every print file name; digits only.
		public static string KiokID = "1";
		// true: prints go to the hot folder on this machine.
		public static bool RunLocal = true;
		// false: nothing is printed.
		public static bool UseHotFolder = true;

		static Settings() {
			SettingsFile.Load(typeof(Settings), "settings");
		}
	}

	/// <summary>
	/// Switches for what the customer may do, read once from Configs\Settings.xml (the
	/// &lt;commands&gt; part) when first used. A switch the file does not name keeps its default:
	/// on, but for AllowLocalDrives (the hard drive has nothing behind it).
	/// </summary>
	public static class Commands {
		public static bool UseCart = true;
		public static bool UsePrintButton = true;
		public static bool UseSaveWork = true;
		public static bool AllowSocialSites = true;
		public static bool AllowLocalDrives = false;
		public static bool SelectProductFirst = true;
		public static bool StartOverOnPrint = true;

		public static bool AllowEditImageContolColorTools = true;
		public static bool AllowEditImageContolCropRemoveCrop = true;
		public static bool AllowEditImageContolCropResetCrop = true;
		public static bool AllowEditImageContolCropRotateCrop = true;
		public static bool AllowEditImageContolCropRotatePhotoRight = true;
		public static bool AllowEditImageContolCropRotatePhotoLeft = true;
		public static bool AllowEditImageContolCropFreeformCrop = true;
		public static bool AllowEditImageContolOtherSizes = true;

		public static bool AllowLayoutAlignment = true;
		public static bool AllowLayoutAlignLeft = true;
		public static bool AllowLayoutAlignTop = true;
		public static bool AllowLayoutAlignRight = true;
		public static bool AllowLayoutAlignBottom = true;
		public static bool AllowLayoutAlignCenter = true;
		public static bool AllowLayoutZoom = true;
		public static bool AllowLayoutZoomUp = true;
		public static bool AllowLayoutZoomDown = true;
		public static bool AllowLayoutZoomFill = true;
		public static bool AllowLayoutZoomReset = true;
		public static bool AllowLayoutLayer = true;
		public static bool AllowLayoutLayerTop = true;
		public static bool AllowLayoutLayerUp = true;
		public static bool AllowLayoutLayerDown = true;
		public static bool AllowLayoutLayerBottom = true;
		public static bool AllowLayoutRotate = true;
		public static bool AllowLayoutRotateLeft1 = true;
		public static bool AllowLayoutRotateLeft90 = true;
		public static bool AllowLayoutRotateRight1 = true;
		public static bool AllowLayoutRotateRight90 = true;
		public static bool AllowLayoutRotateReset = true;
		public static bool AllowLayoutOrientation = true;
		public static bool AllowLayoutOrientationFlipPrint = true;
		public static bool AllowLayoutOrientationFlipSelected = true;
		public static bool AllowLayoutEdit = true;
		public static bool AllowLayoutEditDeleteItem = true;
		public static bool AllowLayoutEditInsertPhoto = true;
		public static bool AllowLayoutEditChangePhoto = true;
		public static bool AllowLayoutEditClearSelected = true;
		public static bool AllowLayoutEditColor = true;
		public static bool AllowLayoutEditText = true;

		static Commands() {
			SettingsFile.Load(typeof(Commands), "commands");
		}
	}

	/// <summary>
	/// Reads Configs\Settings.xml: each child of &lt;section&gt; sets the public static field of the
	/// same name, e.g. &lt;commands&gt;&lt;UseCart&gt;false&lt;/UseCart&gt;&lt;/commands&gt;.
	/// </summary>
	public static class SettingsFile {
		public static string FileName = @"Configs\Settings.xml";

		public static void Load( Type target, string section ) {
			if( !File.Exists(FileName) ) {
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(FileName);
			XmlNode sect = doc.DocumentElement.SelectSingleNode(section);
			if( sect == null ) {
				return;
			}
			foreach( XmlNode item in sect.ChildNodes ) {
				FieldInfo fi = target.GetField(item.Name, BindingFlags.Public | BindingFlags.Static);
				if( fi != null ) {
					fi.SetValue(null, Convert.ChangeType(item.InnerText.Trim(), fi.FieldType, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}
	}
}
