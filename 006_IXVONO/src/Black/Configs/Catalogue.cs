using System.Collections.Generic;
using IXVONO.Black.Controls;

namespace IXVONO.Black.Configs {

	public class BorderCategory {
		public string Name;
		public int ID;
		public string Thumbnail;
	}

	/// <summary>
	/// A frame picture; Width and Height are its pixel size, panel inches times OutputDPI.
	/// </summary>
	public class BorderData {
		public string Name;
		public string Thumbnail;
		public string Medium;
		public string Fullsize;
		public int ID;
		public double Width;
		public double Height;
		public List<int> Cats = new List<int>();
	}

	public class BorderCategoryList {
		public int ID;
		public List<VHPObjectInfo> BorderList = new List<VHPObjectInfo>();
	}

	public class TextureCategory {
		public string Name;
		public string Thumbnail;
		public int ID;
	}

	public class TextureData {
		public string Name;
		public string Thumbnail;
		public string Medium;
		public string Fullsize;
		public int ID;
		public List<int> Cats = new List<int>();
	}

	public class TextureCategoryList {
		public int ID;
		public List<VHPObjectInfo> TextureList = new List<VHPObjectInfo>();
	}

	public class ThemeGroupCategory {
		public string Name;
		public string Thumbnail;
		public int ID;
	}

	/// <summary>
	/// A set of backgrounds, one per page of a product.
	/// </summary>
	public class ThemeGroupData {
		public string Name;
		public int ID;
		public string Thumbnail;
		public List<int> Cats = new List<int>();
		public List<TextureData> Textures = new List<TextureData>();
	}

	public class ThemeGroupCategoryList {
		public int ID;
		public List<VHPObjectInfo> TextureList = new List<VHPObjectInfo>();
	}

	/// <summary>
	/// A clip-art picture; Width and Height in pixels at 300 dpi.
	/// </summary>
	public class ClipartData {
		public string Name;
		public string Fullsize;
		public int Width;
		public int Height;
	}

	public class ClipartDataList {
		public List<VHPObjectInfo> Clipart = new List<VHPObjectInfo>();
	}
}
