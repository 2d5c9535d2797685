using System;
using System.Collections.Generic;
using System.IO;
using IXVONO.Black.Controls;

namespace IXVONO.Black.Configs {

	/// <summary>
	/// The photos a device or web import leaves in WPD\Import become the session's photos.
	/// </summary>
	public static class ImportedMedia {

		/// <summary>
		/// Adds each photo in folder, X.ext beside its thumbnail X_thumb.ext, to mediaList, and to
		/// mediaContent for the photo pickers. Photos already listed, and a thumbnail without its
		/// photo, are left out.
		/// </summary>
		public static void Add( string folder, List<MediaItem> mediaList, List<VHPObjectInfo> mediaContent ) {
			if( !Directory.Exists(folder) ) {
				return;
			}
			string[] thumbs = Directory.GetFiles(folder, "*_thumb*");
			Array.Sort(thumbs, StringComparer.Ordinal);
			foreach( string thumb in thumbs ) {
				string file = thumb.Remove(thumb.LastIndexOf("_thumb"), 6);
				if( !File.Exists(file) || mediaList.Exists(m => m.Filename == file) ) {
					continue;
				}
				MediaItem mi = new MediaItem();
				mi.Filename = file;
				mi.Thumbnail = thumb;
				mediaList.Add(mi);
				VHPObjectInfo oi = new VHPObjectInfo();
				oi.objectinfo = mi;
				oi.Thumbnail = thumb;
				oi.labeltext = Path.GetFileName(file);
				mediaContent.Add(oi);
			}
		}
	}
}
