using System.Collections.Generic;

namespace IXVONO.Black.Configs {

	/// <summary>
	/// One product layout as read from Product_Templates\&lt;product ID&gt;.xml: its pages, and on each
	/// page the panels the customer fills. Sizes are in inches, positions are page fractions.
	/// </summary>
	public class ProductTemplate {
		public string Name;
		public int ID;
		public bool Panoramic;
		public List<ProductPage> Pages = new List<ProductPage>();
	}

	public enum SplitModeEnum {
		None,
		Vertical,
		Horizontal
	}

	public class ProductPage {
		public List<ProductPagePanel> Panels = new List<ProductPagePanel>();
		public double Width;
		public double Height;
		public double OutputDPI;
		public int MaxImages;
		public bool SplitPage;
		public SplitModeEnum SplitMode = SplitModeEnum.None;
		// The loader sets the channels one by one, so the colour is always there; white until the
		// template says otherwise.
		public ProductColor BackgroundColor = new ProductColor(255, 255, 255, 255);
		// null = no background picture.
		public ProductPageBackground Background;
	}

	/// <summary>
	/// A picture in two sizes: Preview for screen resolutions, Fullsize for print. Used for page
	/// backgrounds and for the frames and backgrounds of panels.
	/// </summary>
	public class ProductPageBackground {
		public string Fullsize;
		public string Preview;
	}

	public class ProductPagePanel {
		// Centre of the panel as a fraction of the page width and height.
		public double XPos;
		public double YPos;
		public double OriginalXPos;
		public double OriginalYPos;
		// Inches.
		public double Width;
		public double Height;
		public double OriginalWidth;
		public double OriginalHeight;
		// Size factor of the panel on the page.
		public double Scale = 1;
		// Zoom of the photo inside the panel (1 = photo just covers the panel), and the photo point
		// shown at the panel centre as fractions of the photo.
		public double CropScale = 1;
		public double CropCenterX = 0.5;
		public double CropCenterY = 0.5;
		// Degrees.
		public double Rotate;
		// 0, 90, 180 or 270.
		public int RotateContent;
		public bool FlipOrientation;
		public bool Locked;
		public MediaItem mi;
		public ProductText Text;
		public ProductCalendarPanel Calendar;
		// Fill drawn over the panel; null = none.
		public ProductColor PanelColor;
		// Colour adjustments of the photo; null = none.
		public ProductColor Color;
		public ProductColoredBorder ColorBorder;
		public ProductPageBackground Border;
		public ProductPageBackground Background;
	}

	/// <summary>
	/// An ARGB colour, or, on a panel's Color, a set of photo adjustments: channel offsets,
	/// brightness and contrast (-80..80), black and white, sepia.
	/// </summary>
	public class ProductColor {
		public int Alpha;
		public int Red;
		public int Green;
		public int Blue;
		public bool BlackAndWhite;
		public bool SepiaTone;
		public int Brightness;
		public int Contrast;

		public ProductColor( int alpha, int red, int green, int blue ) {
			Alpha = alpha;
			Red = red;
			Green = green;
			Blue = blue;
		}
	}

	public class ProductColoredBorder {
		// Fraction of the panel width.
		public double Width;
		public ProductColor BorderColor = new ProductColor(255, 0, 0, 0);
	}

	public class ProductCalendarPanel {
		public int Year;
		public int Month;
		public string FontName;
		public ProductColor GridColor = new ProductColor(255, 0, 0, 0);
		public ProductColor TextColor = new ProductColor(255, 0, 0, 0);
		public ProductColor BackgroundColor = new ProductColor(255, 255, 255, 255);
	}

	public class ProductText {
		public string Text;
		public string FontFace;
		public int FontSize;
		public bool Bold;
		public bool Italic;
		public bool DropShadow;
		public ProductColor Color = new ProductColor(255, 255, 255, 255);
	}

	/// <summary>
	/// A customer photo: the full picture and its thumbnail.
	/// </summary>
	public class MediaItem {
		public string Filename;
		public string Thumbnail;
	}
}
