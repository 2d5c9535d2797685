using System.Collections.Generic;
using IXVONO.Black.Controls;

namespace IXVONO.Black.Configs {

	/// <summary>
	/// One product of Products.xml. PrintSize names the hot-folder folder its pages are written to.
	/// </summary>
	public class Product {
		public string Name;
		public int ID;
		public string PrintSize;
		public bool Availible;
		public string Thumbnail;
		public List<int> Cats = new List<int>();
		public ProductPrice Price = new ProductPrice();
	}

	public class ProductPrice {
		public double BasePrice;
		public List<PriceTier> Tiers = new List<PriceTier>();
	}

	public class PriceTier {
		public int LessThen;
		public double Discount;
	}

	public class ProductCategories {
		public string Name;
		public int ID;
		public string Thumbnail;
		public bool Available;
	}

	public class ProductCategoryList {
		public int ID;
		public List<VHPProductInfo> ProductList = new List<VHPProductInfo>();
	}

	/// <summary>
	/// One layout in the cart, with the thumbnail written for it.
	/// </summary>
	public class CartItemData {
		public ProductTemplate pt;
		public Product p;
		public ProductCategories pc;
		public string thumbnail;
	}
}
