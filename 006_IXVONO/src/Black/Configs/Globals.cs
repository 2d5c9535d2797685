/*
 * Loads the application's catalogue from XML files under Configs\XMLs into static lists, serves
 * lookups over them, and holds shared editing state such as the current product, template, page
 * and cart. Constructing a Globals instance runs the loaders. Each category loader builds a flat
 * list, a parallel list of display entries, and one bucket per category keyed by ID. The matching
 * item loader then drops a display entry into every bucket whose ID the item names. The Get
 * methods read those buckets, some returning the stored list itself and some a fresh copy, while
 * LoadTemplate parses one product's page-and-panel layout into CurrentTemplate, which the
 * panel-counting methods then walk.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IXVONO.Black.Controls;
using System.Collections.Generic;

namespace IXVONO.Black.Configs {

	/// <summary>
	/// All data members are static, so the state is shared by the whole program; the instance only
	/// runs the loaders, and every construction appends its entries to the same lists again.
	/// </summary>
	public class Globals {
		/// <summary>
		/// Every product category in file order, whether or not its available flag is set;
		/// VHPP_ProductCats and VHPProducts are filled in the same loop, so index x in all three
		/// refers to the same category.
		/// </summary>
		public static List<ProductCategories> ProductCats = new List<ProductCategories>();
		public static List<VHPProductInfo> VHPP_ProductCats = new List<VHPProductInfo>();
		/// <summary>
		/// Holds only products whose availible element parsed as true; GetCategoryForProduct
		/// indexes into this list by position.
		/// </summary>
		public static List<Product> Products = new List<Product>();
		/// <summary>
		/// One bucket per product category, with the ID copied from ProductCats; LoadProducts fills
		/// each bucket's ProductList and GetProductListForCategory reads it.
		/// </summary>
		public static List<ProductCategoryList> VHPProducts = new List<ProductCategoryList>();

		/// <summary>
		/// ClearAllSelectedPhotos resets the Selected flag of these entries; nothing in this class
		/// adds to the list.
		/// </summary>
		public static List<VHPObjectInfo> mediaContent = new List<VHPObjectInfo>();
		public static List<MediaItem> mediaList = new List<MediaItem>();
		/// <summary>
		/// LoadTemplate reads this product's ID to pick the template file and returns null while it
		/// is unset; GetCategoryAndProductName needs both this and CurrentProdCat set.
		/// </summary>
		public static Product CurrentProduct = null;
		public static ProductCategories CurrentProdCat = null;
		/// <summary>
		/// Set by LoadTemplate. The three panel counters dereference it without a null check, so
		/// they throw NullReferenceException if called before a template is loaded.
		/// </summary>
		public static ProductTemplate CurrentTemplate = null;
		public static EditItemContainer CurrentItemContainer = null;
		public static EditItemContainer PrevItemContainer = null;
			
		/// <summary>
		/// Index into CurrentTemplate.Pages used by GetTotalImagePanels; LoadTemplate resets it to
		/// 0, and a value at or beyond the page count makes that method throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static int CurrentTemplatePage = 0;

		public static List<CartItemData> CartItems = new List<CartItemData>();
		/// <summary>
		/// Loads all the static data from XML files.
		/// </summary>
		public Globals() {
			// The order is required: LoadProductCategories creates the VHPProducts buckets that
			// LoadProducts fills, and each optional category loader runs before its item loader
			// because items are only filed into buckets that already exist. When an optional
			// category file is missing, that loader returns false and the matching item file is
			// not read at all.
			LoadProductCategories();
			LoadProducts();
			if( LoadBorderCategories() ) {
				LoadBorders();
			}
			// The result is ignored, so a missing Clipart.xml just leaves the clipart list empty
			// and loading goes on.
			LoadClipart();
			if( LoadTextureCategories() ) {
				LoadTextures();
			}
			if( LoadThemeGroupCategories() ) {
				LoadThemeGroup();
			}
		}
		/// <summary>
		/// Reads ThemeGroupTextures.xml and files each theme group under every theme group category
		/// it names. There is no existence check, so a missing file throws from Load. Must run
		/// after LoadThemeGroupCategories, because the VHPThemes buckets it searches are created
		/// there.
		/// </summary>
		private void LoadThemeGroup() {
			XmlDocument doc = new XmlDocument();
			// Clearing the resolver stops Load from fetching any external DTD or entity the file
			// refers to; every loader in this class does the same.
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\ThemeGroupTextures.xml");
			// Only direct children of the root are examined, and names are compared after ToLower,
			// so tag case does not matter here and unknown elements are skipped. Each value is
			// read from FirstChild, so an empty element such as <name/> throws
			// NullReferenceException.
			foreach( XmlNode tg in doc.DocumentElement.ChildNodes ) {
				if( tg.Name.ToLower() == "themegroup" ) {
					ThemeGroupData tgd = new ThemeGroupData();
					foreach( XmlNode tgc in tg.ChildNodes ) {
						if( tgc.Name.ToLower() == "name" ) {
							tgd.Name = tgc.FirstChild.Value;
						} else if( tgc.Name.ToLower() == "index" ) {
							// The theme group's ID comes from an element named index, not id;
							// Convert.ToInt32 throws FormatException on non-numeric text.
							tgd.ID = Convert.ToInt32(tgc.FirstChild.Value);
						} else if( tgc.Name.ToLower() == "categories" ) {
							foreach( XmlNode cat in tgc.ChildNodes ) {
								if( cat.Name.ToLower() == "category" ) {
									tgd.Cats.Add(Convert.ToInt32(cat.FirstChild.Value));
								}
							}
						} else if( tgc.Name.ToLower() == "textures" ) {
							foreach( XmlNode t in tgc.ChildNodes ) {
								if( t.Name.ToLower() == "texture" ) {
									TextureData td = new TextureData();
									foreach( XmlNode tc in t.ChildNodes ) {
										if( tc.Name.ToLower() == "name" ) {
											td.Name = tc.FirstChild.Value;
										} else if( tc.Name.ToLower() == "thumbnail" ) {
											td.Thumbnail = tc.FirstChild.Value;
										} else if( tc.Name.ToLower() == "medium" ) {
											td.Medium = tc.FirstChild.Value;
										} else if( tc.Name.ToLower() == "fullsize" ) {
											td.Fullsize = tc.FirstChild.Value;
										}
									}
									tgd.Textures.Add(td);
								}
							}
						}
					}
					// One display entry is made per listed category. The group's thumbnail is
					// taken from its first texture, so a group with categories but no textures
					// throws ArgumentOutOfRangeException; a group with no categories is parsed but
					// filed nowhere. Example: Cats [2, 5] with buckets for IDs 2 and 3 gives one
					// entry in bucket 2, while ID 5 matches no bucket and is dropped.
					for( int x=0;x<tgd.Cats.Count;x++ ) {
						VHPObjectInfo oi = new VHPObjectInfo();
						oi.objectinfo = tgd;
						oi.labeltext = tgd.Name;
						oi.Thumbnail = tgd.Thumbnail = tgd.Textures[0].Thumbnail;
						// The inner loop does not stop at the first match, so if two buckets share
						// an ID the same entry is added to both.
						for( int y = 0; y < Globals.VHPThemes.Count; y++ ) {
							if( Globals.VHPThemes[y].ID == tgd.Cats[x] ) {
								Globals.VHPThemes[y].TextureList.Add(oi);
							}
						}
					}
				}
			}
			doc = null;
		}
		/// <summary>
		/// Returns false without touching any list when the file is absent, which makes the
		/// constructor skip LoadThemeGroup.
		/// </summary>
		private bool LoadThemeGroupCategories() {
			if( !File.Exists(@"Configs\XMLs\ThemeGroupCategories.xml") ) {
				return false;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\ThemeGroupCategories.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name.ToLower() == "category" ) {
					ThemeGroupCategory temp = new ThemeGroupCategory();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "index" ) {
							// Category IDs come from index elements; LoadThemeGroup matches each
							// group's category values against these.
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						}
					}
					ThemeGroupCats.Add(temp);
				}
			}
			doc = null;
			// Runs after all categories are parsed and makes the display entry and the bucket for
			// each in file order; the buckets get only their ID here and are filled by
			// LoadThemeGroup.
			for( int x=0;x<ThemeGroupCats.Count;x++ ) {
				VHPObjectInfo oi = new VHPObjectInfo();
				oi.objectinfo = ThemeGroupCats[x];
				oi.Thumbnail = ThemeGroupCats[x].Thumbnail;
				oi.labeltext = ThemeGroupCats[x].Name;
				VHPO_ThemeGroupCats.Add(oi);
				ThemeGroupCategoryList cl = new ThemeGroupCategoryList();
				cl.ID = ThemeGroupCats[x].ID;
				VHPThemes.Add(cl);
			}
			return true;
		}

		/// <summary>
		/// Reads ProductCategories.xml with no existence check. A missing file makes Load throw,
		/// which stops the constructor before anything else loads.
		/// </summary>
		private void LoadProductCategories() {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\ProductCategories.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name.ToLower() == "category" ) {
					ProductCategories temp = new ProductCategories();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "id" ) {
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "availble" ) {
							temp.Available = Convert.ToBoolean(catitem.FirstChild.Value);
						}
					}
					ProductCats.Add(temp);
				}
			}
			doc = null;
			// These buckets must exist before LoadProducts runs, since products are filed only
			// into buckets whose ID matches.
			for( int x = 0; x < ProductCats.Count; x++ ) {
				VHPProductInfo oi = new VHPProductInfo();
				oi.objectinfo = ProductCats[x];
				oi.Thumbnail = ProductCats[x].Thumbnail;
				oi.labeltext = ProductCats[x].Name;
				VHPP_ProductCats.Add(oi);
				ProductCategoryList cl = new ProductCategoryList();
				cl.ID = ProductCats[x].ID;
				VHPProducts.Add(cl);
			}
		}
		/// <summary>
		/// Reads Products.xml and keeps only products marked available; each kept product gets a
		/// display entry in every product category bucket whose ID it lists.
		/// </summary>
		private void LoadProducts() {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\Products.xml");
			foreach( XmlNode product in doc.DocumentElement.ChildNodes ) {
				if( product.Name.ToLower() == "product" ) {
					Product temp = new Product();
					foreach( XmlNode p in product.ChildNodes ) {
						if( p.Name.ToLower() == "name" ) {
							temp.Name = p.FirstChild.Value;
						} else if( p.Name.ToLower() == "id" ) {
							temp.ID = Convert.ToInt32(p.FirstChild.Value);
						} else if( p.Name.ToLower() == "printsize" ) {
							temp.PrintSize = p.FirstChild.Value;
						} else if( p.Name.ToLower() == "availible" ) {
							// Convert.ToBoolean accepts only True or False, in any case, and
							// throws FormatException on other text such as yes or 1.
							temp.Availible = Convert.ToBoolean(p.FirstChild.Value);
						} else if( p.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = p.FirstChild.Value;
						}else if( p.Name.ToLower() == "categories" ) {
							foreach( XmlNode catid in p.ChildNodes ) {
								if( catid.Name.ToLower() == "category" ) {
									temp.Cats.Add(Convert.ToInt32(catid.FirstChild.Value));
								}
							}
						} else if( p.Name.ToLower() == "pricing" ) {
							// Pricing holds one baseprice and any number of tier elements. Tiers
							// are appended in file order; nothing here sorts them or checks that
							// their lessthen values rise.
							foreach( XmlNode pp in p.ChildNodes ) {
								if( pp.Name.ToLower() == "baseprice" ) {
									temp.Price.BasePrice = Convert.ToDouble(pp.FirstChild.Value);
								} else if( pp.Name.ToLower() == "tier" ) {
									// Each tier reads lessthen as an integer and discount as a
									// double; a tier element missing either keeps PriceTier's own
									// value for it.
									PriceTier pt = new PriceTier();
									foreach( XmlNode pts in pp.ChildNodes ) {
										if( pts.Name.ToLower() == "lessthen" ) {
											pt.LessThen = Convert.ToInt32(pts.FirstChild.Value);
										} else if( pts.Name.ToLower() == "discount" ) {
											pt.Discount = Convert.ToDouble(pts.FirstChild.Value);
										}
									}
									temp.Price.Tiers.Add(pt);
								}
							}
						}
					}
					// Unavailable products are parsed and then dropped entirely: they are not
					// added to Products and appear in no bucket.
					if( temp.Availible ) {
						Products.Add(temp);
						VHPProductInfo oi = new VHPProductInfo();
						oi.objectinfo = temp;
						oi.labeltext = temp.Name;
						oi.Thumbnail = temp.Thumbnail;
						// A fresh display entry is made for each listed category and added to
						// every bucket with that ID; category IDs with no bucket are ignored.
						// Example: Cats [1, 4] with buckets 1, 2 and 4 puts one entry in bucket 1
						// and another in bucket 4, both pointing at the same Product.
						for( int x = 0; x < temp.Cats.Count; x++ ) {
							VHPProductInfo oi1 = new VHPProductInfo();
							oi1.objectinfo = temp;
							oi1.labeltext = temp.Name;
							oi1.Thumbnail = temp.Thumbnail;
							for( int y = 0; y < Globals.VHPProducts.Count; y++ ) {
								if( Globals.VHPProducts[y].ID == temp.Cats[x] ) {
									Globals.VHPProducts[y].ProductList.Add(oi1);
								}
							}
						}
					}
				}
			}
			doc = null;
		}
		/// <summary>
		/// Returns the bucket's own list, so callers that modify it change the shared catalogue. An
		/// unknown ID gives a new empty list that is not stored anywhere. Only the first bucket
		/// with the ID is consulted.
		/// </summary>
		internal static List<VHPProductInfo> GetProductListForCategory(int categoryId) {
			for( int x = 0; x < Globals.VHPProducts.Count; x++ ) {
				if( Globals.VHPProducts[x].ID == categoryId ) {
					return Globals.VHPProducts[x].ProductList;
				}
			}

			return new List<VHPProductInfo>();
		}

		/// <summary>
		/// Both current values must be set to get a label. For a category named Cards and a product
		/// named Birthday the result is "Cards : Birthday"; otherwise it is the empty string.
		/// </summary>
		internal static string GetCategoryAndProductName() {
			if( CurrentProduct != null && CurrentProdCat != null ) {
				return CurrentProdCat.Name + " : " + CurrentProduct.Name;
			} else {
				return "";
			}

		}
		/// <summary>
		/// Counts the panels on every page of CurrentTemplate; pages with 2, 0 and 3 panels give 5.
		/// </summary>
		public static int GetTotalPanelsInTemplate() {
			int retVal = 0;
			for( int x = 0; x < CurrentTemplate.Pages.Count; x++ ) {
				retVal += CurrentTemplate.Pages[x].Panels.Count;
			}
			return retVal;
		}
		/// <summary>
		/// Looks only at the current page. It counts panels that hold a media item plus panels that
		/// hold nothing at all, leaving out calendar-only and text-only panels. Example: image,
		/// empty, calendar and text panels give 2; a panel with both an image and text still
		/// counts.
		/// </summary>
		public static int GetTotalImagePanels() {
			int retVal = 0;
			for( int x = 0; x < CurrentTemplate.Pages[CurrentTemplatePage].Panels.Count; x++ ) {
				if( ( CurrentTemplate.Pages[CurrentTemplatePage].Panels[x].mi != null ) || ( ( CurrentTemplate.Pages[CurrentTemplatePage].Panels[x].mi == null ) && ( CurrentTemplate.Pages[CurrentTemplatePage].Panels[x].Calendar == null ) && ( CurrentTemplate.Pages[CurrentTemplatePage].Panels[x].Text == null ) ) ) {
					retVal++;
				}
			}
			return retVal;
		}
		/// <summary>
		/// Counts panels with no media item across all pages, which includes calendar and text
		/// panels; the same four panels as above give 3.
		/// </summary>
		public static int GetTotalOpenPanelsInTemplate() {
			int retVal = 0;
			for( int pg = 0; pg < CurrentTemplate.Pages.Count; pg++ ) {
				for( int p = 0; p < CurrentTemplate.Pages[pg].Panels.Count; p++ ) {
					if( CurrentTemplate.Pages[pg].Panels[p].mi == null ) {
						retVal++;
					}
				}
			}
			
			return retVal;
		}
		/// <summary>
		/// Only the flag changes; the entries stay in mediaContent.
		/// </summary>
		public static void ClearAllSelectedPhotos() {
			for( int x = 0; x < Globals.mediaContent.Count; x++ ) {
				Globals.mediaContent[x].Selected = false;
			}
		}

		/// <summary>
		/// Builds a template for CurrentProduct from Configs\XMLs\Product_Templates\&lt;ID&gt;.xml,
		/// for example 12.xml for ID 12. It then stores the result as CurrentTemplate and moves to
		/// page 0 before returning it. A missing or unparsable file throws before that point and
		/// leaves the current template unchanged. Returns null with no side effects when no product
		/// is current.
		/// </summary>
		public static ProductTemplate LoadTemplate() {
			if( CurrentProduct == null ) {
				return null;
			}
			ProductTemplate pt = new ProductTemplate();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			
			doc.Load(@"Configs\XMLs\Product_Templates\" + CurrentProduct.ID + ".xml");
			// The root's product children are read. If there are several, their pages all go into
			// the same template, and later name, id and panoramic values replace earlier ones.
			foreach( XmlNode product in doc.DocumentElement.ChildNodes ) {
				if( product.Name.ToLower() == "product" ) {
					foreach( XmlNode p in product.ChildNodes ) {
						if( p.Name.ToLower() == "name" ) {
							pt.Name = p.FirstChild.Value;
						} else if( p.Name.ToLower() == "id" ) {
							pt.ID = Convert.ToInt32(p.FirstChild.Value);
						} else if( p.Name.ToLower() == "panoramic" ) {
							pt.Panoramic = Convert.ToBoolean(p.FirstChild.Value);
						} else if( p.Name.ToLower() == "pages" ) {
							foreach( XmlNode page in p.ChildNodes ) {
								if( page.Name.ToLower() == "page" ) {
									ProductPage pp = new ProductPage();
									foreach( XmlNode pc in page.ChildNodes ) {
										// The presence of a splitpage element sets SplitPage even
										// when its text is neither vertical nor horizontal; in
										// that case SplitMode becomes None.
										if( pc.Name.ToLower() == "splitpage" ) {
											pp.SplitPage = true;
											if( pc.FirstChild.Value.ToLower() == "vertical" ) {
												pp.SplitMode = SplitModeEnum.Vertical;
											} else if( pc.FirstChild.Value.ToLower() == "horizontal" ) {
												pp.SplitMode = SplitModeEnum.Horizontal;
											} else {
												pp.SplitMode = SplitModeEnum.None;
											}
										} else if( pc.Name.ToLower() == "backgroundcolor" ) {
											// Page colour channels are written into
											// pp.BackgroundColor as ProductPage provides it, not
											// into a new colour, so only the channels present in
											// the file change.
											foreach( XmlNode bpc in pc.ChildNodes ) {
												if( bpc.Name.ToLower() == "alpha" ) {
													pp.BackgroundColor.Alpha = Convert.ToInt32(bpc.FirstChild.Value);
												} else if( bpc.Name.ToLower() == "red" ) {
													pp.BackgroundColor.Red = Convert.ToInt32(bpc.FirstChild.Value);
												} else if( bpc.Name.ToLower() == "green" ) {
													pp.BackgroundColor.Green = Convert.ToInt32(bpc.FirstChild.Value);
												} else if( bpc.Name.ToLower() == "blue" ) {
													pp.BackgroundColor.Blue = Convert.ToInt32(bpc.FirstChild.Value);
												}
											}
										} else if( pc.Name.ToLower() == "backgroundimage" ) {
											// A new background object is made for each
											// backgroundimage element, so a second one replaces
											// the first.
											ProductPageBackground ppb = new ProductPageBackground();
											foreach( XmlNode bpc in pc.ChildNodes ) {
												if( bpc.Name.ToLower() == "fullsize" ) {
													ppb.Fullsize = bpc.FirstChild.Value;
												} else if( bpc.Name.ToLower() == "preview" ) {
													ppb.Preview = bpc.FirstChild.Value;
												}
											}
											pp.Background = ppb;
										} else if( pc.Name.ToLower() == "width" ) {
											pp.Width = Convert.ToDouble(pc.FirstChild.Value);
										} else if( pc.Name.ToLower() == "height" ) {
											pp.Height = Convert.ToDouble(pc.FirstChild.Value);
										} else if( pc.Name.ToLower() == "outputdpi" ) {
											pp.OutputDPI = Convert.ToDouble(pc.FirstChild.Value);
										} else if( pc.Name.ToLower() == "maximages" ) {
											pp.MaxImages = Convert.ToInt32(pc.FirstChild.Value);
										} else if( pc.Name.ToLower() == "panel" ) {
											// Panels are added to the page in file order; every
											// field the panel element leaves out keeps
											// ProductPagePanel's own value.
											ProductPagePanel ppp = new ProductPagePanel();

											foreach( XmlNode ppc in pc.ChildNodes ) {
												if( ppc.Name.ToLower() == "panelcolor" ) {
													// The panel colour starts from ProductColor(255,
													// 255, 255, 255), so channels missing from the file
													// keep 255; a panel without panelcolor keeps
													// whatever PanelColor it was constructed with.
													ppp.PanelColor = new ProductColor(255, 255, 255, 255);
													foreach( XmlNode bppc in ppc.ChildNodes ) {
														if( bppc.Name.ToLower() == "alpha" ) {
															ppp.PanelColor.Alpha = Convert.ToInt32(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "red" ) {
															ppp.PanelColor.Red = Convert.ToInt32(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "green" ) {
															ppp.PanelColor.Green = Convert.ToInt32(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "blue" ) {
															ppp.PanelColor.Blue = Convert.ToInt32(bppc.FirstChild.Value);
														}
													}
												} else if( ppc.Name.ToLower() == "mediaitem" ) {
													// A mediaitem makes mi non-null, which is what the
													// panel counters test to tell image panels apart;
													// its fullsize text goes to Filename.
													ppp.mi = new MediaItem();
													foreach( XmlNode bppc in ppc.ChildNodes ) {
														if( bppc.Name.ToLower() == "fullsize" ) {
															ppp.mi.Filename = bppc.FirstChild.Value;
														} else if( bppc.Name.ToLower() == "thumbnail" ) {
															ppp.mi.Thumbnail = bppc.FirstChild.Value;
														}
													}
												} else if( ppc.Name.ToLower() == "ypos" ) {
													// Each of xpos, ypos, width and height is also
													// copied into its Original field, so both start at
													// the template value.
													ppp.YPos = Convert.ToDouble(ppc.FirstChild.Value);
													ppp.OriginalYPos = ppp.YPos;
												} else if( ppc.Name.ToLower() == "cropcenterx" ) {
													ppp.CropCenterX = Convert.ToDouble(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "cropcentery" ) {
													ppp.CropCenterY = Convert.ToDouble(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "cropscale" ) {
													ppp.CropScale = Convert.ToDouble(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "scale" ) {
													ppp.Scale = Convert.ToDouble(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "fliporientation" ) {
													ppp.FlipOrientation = Convert.ToBoolean(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "rotate" ) {
													ppp.Rotate = Convert.ToDouble(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "xpos" ) {
													ppp.XPos = Convert.ToDouble(ppc.FirstChild.Value);
													ppp.OriginalXPos = ppp.XPos;
												} else if( ppc.Name.ToLower() == "height" ) {
													ppp.Height = Convert.ToDouble(ppc.FirstChild.Value);
													ppp.OriginalHeight = ppp.Height;
												} else if( ppc.Name.ToLower() == "width" ) {
													ppp.Width = Convert.ToDouble(ppc.FirstChild.Value);
													ppp.OriginalWidth = ppp.Width;
												} else if( ppc.Name.ToLower() == "locked" ) {
													ppp.Locked = Convert.ToBoolean(ppc.FirstChild.Value);
												} else if( ppc.Name.ToLower() == "colorborder" ) {
													// The border object is attached to the panel before
													// its children are read, and its colour is written
													// into pcb.BorderColor as ProductColoredBorder
													// supplies it.
													ProductColoredBorder pcb = new ProductColoredBorder();
													ppp.ColorBorder = pcb;
													foreach( XmlNode bppc in ppc.ChildNodes ) {
														if( bppc.Name.ToLower() == "width" ) {
															pcb.Width = Convert.ToDouble(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "color" ) {
															foreach( XmlNode bcppc in bppc.ChildNodes ) {
																if( bcppc.Name.ToLower() == "alpha" ) {
																	pcb.BorderColor.Alpha = Convert.ToInt32(bcppc.FirstChild.Value);
																} else if( bcppc.Name.ToLower() == "red" ) {
																	pcb.BorderColor.Red = Convert.ToInt32(bcppc.FirstChild.Value);
																} else if( bcppc.Name.ToLower() == "green" ) {
																	pcb.BorderColor.Green = Convert.ToInt32(bcppc.FirstChild.Value);
																} else if( bcppc.Name.ToLower() == "blue" ) {
																	pcb.BorderColor.Blue = Convert.ToInt32(bcppc.FirstChild.Value);
																}
															}
														}
													}
												} else if( ppc.Name.ToLower() == "calendar" ) {
													// As with the border, the calendar is attached
													// first; its three colours are filled in place, and
													// year, month and fontname are each set only if
													// present.
													ProductCalendarPanel pcp = new ProductCalendarPanel();
													ppp.Calendar = pcp;
													foreach( XmlNode bppc in ppc.ChildNodes ) {
														if( bppc.Name.ToLower() == "gridcolor" ) {
															foreach( XmlNode bbppc in bppc.ChildNodes ) {
																if( bbppc.Name.ToLower() == "alpha" ) {
																	pcp.GridColor.Alpha = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "red" ) {
																	pcp.GridColor.Red = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "green" ) {
																	pcp.GridColor.Green = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "blue" ) {
																	pcp.GridColor.Blue = Convert.ToInt32(bbppc.FirstChild.Value);
																}
															}
														} else if( bppc.Name.ToLower() == "textcolor" ) {
															foreach( XmlNode bbppc in bppc.ChildNodes ) {
																if( bbppc.Name.ToLower() == "alpha" ) {
																	pcp.TextColor.Alpha = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "red" ) {
																	pcp.TextColor.Red = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "green" ) {
																	pcp.TextColor.Green = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "blue" ) {
																	pcp.TextColor.Blue = Convert.ToInt32(bbppc.FirstChild.Value);
																}
															}
														} else if( bppc.Name.ToLower() == "backgroundcolor" ) {
															foreach( XmlNode bbppc in bppc.ChildNodes ) {
																if( bbppc.Name.ToLower() == "alpha" ) {
																	pcp.BackgroundColor.Alpha = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "red" ) {
																	pcp.BackgroundColor.Red = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "green" ) {
																	pcp.BackgroundColor.Green = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "blue" ) {
																	pcp.BackgroundColor.Blue = Convert.ToInt32(bbppc.FirstChild.Value);
																}
															}
														} else if( bppc.Name.ToLower() == "fontname" ) {
															pcp.FontName = bppc.FirstChild.Value;																
														} else if( bppc.Name.ToLower() == "year" ) {
															pcp.Year = Convert.ToInt32(bppc.FirstChild.Value);																
														} else if( bppc.Name.ToLower() == "month" ) {
															pcp.Month = Convert.ToInt32(bppc.FirstChild.Value);																
														}
													}
												} else if( ppc.Name.ToLower() == "text" ) {
													// Unlike the border and calendar, the text object is
													// attached only after all its children are parsed;
													// its colour starts at 255 in every channel, like
													// the panel colour.
													ProductText pt1 = new ProductText();
													foreach( XmlNode bppc in ppc.ChildNodes ) {
														if( bppc.Name.ToLower() == "fontface" ) {
															pt1.FontFace = bppc.FirstChild.Value;
														} else if( bppc.Name.ToLower() == "string" ) {
															pt1.Text = bppc.FirstChild.Value;
														} else if( bppc.Name.ToLower() == "dropshadow" ) {
															pt1.DropShadow = Convert.ToBoolean(bppc.FirstChild.Value);															
														} else if( bppc.Name.ToLower() == "fontsize" ) {
															pt1.FontSize = Convert.ToInt32(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "bold" ) {
															pt1.Bold = Convert.ToBoolean(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "italic" ) {
															pt1.Italic = Convert.ToBoolean(bppc.FirstChild.Value);
														} else if( bppc.Name.ToLower() == "color" ) {
															pt1.Color = new ProductColor(255, 255, 255, 255);
															foreach( XmlNode bbppc in bppc.ChildNodes ) {
																if( bbppc.Name.ToLower() == "alpha" ) {
																	pt1.Color.Alpha = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "red" ) {
																	pt1.Color.Red = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "green" ) {
																	pt1.Color.Green = Convert.ToInt32(bbppc.FirstChild.Value);
																} else if( bbppc.Name.ToLower() == "blue" ) {
																	pt1.Color.Blue = Convert.ToInt32(bbppc.FirstChild.Value);
																}
															}
														}
													}
													ppp.Text = pt1;
												}
											}
											
											pp.Panels.Add(ppp);
										}
									}
									pt.Pages.Add(pp);
								}
							}
						}
					}
				}
			}
			// Reached only when the whole file has parsed; the template and the page index are
			// updated together here.
			Globals.CurrentTemplate = pt;
			Globals.CurrentTemplatePage = 0;
			return pt;
		}
		/// <summary>
		/// Border catalogue: BorderCats in file order, VHPO_BorderCats as their display entries at
		/// the same index, Borders with every parsed border, and the private VHPBorders buckets
		/// keyed by category ID.
		/// </summary>
		public static List<BorderCategory> BorderCats = new List<BorderCategory>();
		public static List<VHPObjectInfo> VHPO_BorderCats = new List<VHPObjectInfo>();
		public static List<BorderData> Borders = new List<BorderData>();
		private static List<BorderCategoryList> VHPBorders = new List<BorderCategoryList>();
		/// <summary>
		/// Returns false when the file is absent, which skips LoadBorders. Unlike most loaders it
		/// matches Category with exact case, so a lower-case category element is ignored.
		/// </summary>
		private bool LoadBorderCategories() {
			if( !File.Exists(@"Configs\XMLs\BorderCategories.xml") ) {
				return false;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\BorderCategories.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name == "Category" ) {
					BorderCategory temp = new BorderCategory();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "id" ) {
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						}
					}
					BorderCats.Add(temp);
				}
			}
			doc = null;
			for( int x = 0; x < BorderCats.Count; x++ ) {
				VHPObjectInfo oi = new VHPObjectInfo();
				oi.objectinfo = BorderCats[x];
				oi.Thumbnail = BorderCats[x].Thumbnail;
				oi.labeltext = BorderCats[x].Name;
				VHPO_BorderCats.Add(oi);
				BorderCategoryList cl = new BorderCategoryList();
				cl.ID = BorderCats[x].ID;
				VHPBorders.Add(cl);
			}
			return true;
		}
		/// <summary>
		/// Reads Borders.xml without an existence check. When BorderCategories.xml exists but this
		/// file does not, Load throws and the constructor stops before clipart, textures and theme
		/// groups.
		/// </summary>
		private void LoadBorders() {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\Borders.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name.ToLower() == "border" ) {
					BorderData temp = new BorderData();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "medium" ) {
							temp.Medium = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "fullsize" ) {
							temp.Fullsize = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "id" ) {
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "width" ) {
							temp.Width = Convert.ToDouble(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "height" ) {
							temp.Height = Convert.ToDouble(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "categories" ) {
							foreach( XmlNode catid in catitem.ChildNodes ) {
								if( catid.Name.ToLower() == "category" ) {
									temp.Cats.Add(Convert.ToInt32(catid.FirstChild.Value));
								}
							}
						}
					}
					// Every border is kept in Borders, even one whose categories match no bucket.
					// It is filed under each matching bucket with a fresh entry per listed
					// category.
					Borders.Add(temp);
					for( int x = 0; x < temp.Cats.Count; x++ ) {
						VHPObjectInfo oi = new VHPObjectInfo();
						oi.objectinfo = temp;
						oi.labeltext = temp.Name;
						oi.Thumbnail = temp.Thumbnail;
						for( int y = 0; y < VHPBorders.Count; y++ ) {
							if( VHPBorders[y].ID == temp.Cats[x] ) {
								VHPBorders[y].BorderList.Add(oi);
							}
						}
					}
				}
			}
			doc = null;
		}
		/// <summary>
		/// Texture catalogue, laid out like the border one: categories, their display entries at
		/// the same index, every parsed texture, and the private buckets keyed by category ID.
		/// </summary>
		public static List<TextureCategory> TextureCats = new List<TextureCategory>();
		public static List<VHPObjectInfo> VHPO_TextureCats = new List<VHPObjectInfo>();
		public static List<TextureData> Textures = new List<TextureData>();
		private static List<TextureCategoryList> VHPTextures = new List<TextureCategoryList>();
		/// <summary>
		/// Theme group categories, their display entries and their buckets, filled by
		/// LoadThemeGroupCategories and LoadThemeGroup.
		/// </summary>
		private static List<ThemeGroupCategory> ThemeGroupCats = new List<ThemeGroupCategory>();
		private static List<VHPObjectInfo> VHPO_ThemeGroupCats = new List<VHPObjectInfo>();
		private static List<ThemeGroupData> Themes = new List<ThemeGroupData>();
		private static List<ThemeGroupCategoryList> VHPThemes = new List<ThemeGroupCategoryList>();

		/// <summary>
		/// Same shape as LoadBorderCategories, including the exact-case Category match, but IDs
		/// come from index elements.
		/// </summary>
		private bool LoadTextureCategories() {
			if( !File.Exists(@"Configs\XMLs\TextureCategories.xml") ) {
				return false;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\TextureCategories.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name == "Category" ) {
					TextureCategory temp = new TextureCategory();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "index" ) {
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						}
					}
					TextureCats.Add(temp);
				}
			}
			doc = null;
			for( int x = 0; x < TextureCats.Count; x++ ) {
				VHPObjectInfo oi = new VHPObjectInfo();
				oi.objectinfo = TextureCats[x];
				oi.Thumbnail = TextureCats[x].Thumbnail;
				oi.labeltext = TextureCats[x].Name;
				VHPO_TextureCats.Add(oi);
				TextureCategoryList cl = new TextureCategoryList();
				cl.ID = TextureCats[x].ID;
				VHPTextures.Add(cl);
			}
			return true;
		}
		/// <summary>
		/// Reads Textures.xml with no existence check, so it must be present whenever
		/// TextureCategories.xml is. Textures are filed like borders, with one fresh entry per
		/// listed category.
		/// </summary>
		private void LoadTextures() {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\Textures.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name.ToLower() == "texture" ) {
					TextureData temp = new TextureData();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "thumbnail" ) {
							temp.Thumbnail = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "medium" ) {
							temp.Medium = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "fullsize" ) {
							temp.Fullsize = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "id" ) {
							temp.ID = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "categories" ) {
							foreach( XmlNode catid in catitem.ChildNodes ) {
								if( catid.Name.ToLower() == "category" ) {
									temp.Cats.Add(Convert.ToInt32(catid.FirstChild.Value));
								}
							}
						}
					}
					Textures.Add(temp);
					for( int x = 0; x < temp.Cats.Count; x++ ) {
						VHPObjectInfo oi = new VHPObjectInfo();
						oi.objectinfo = temp;
						oi.labeltext = temp.Name;
						oi.Thumbnail = temp.Thumbnail;
						for( int y = 0; y < VHPTextures.Count; y++ ) {
							if( VHPTextures[y].ID == temp.Cats[x] ) {
								VHPTextures[y].TextureList.Add(oi);
							}
						}
					}
				}
			}
			doc = null;
		}

		/// <summary>
		/// Returns, in category order, the display entries of border categories holding at least
		/// one border of exactly this width and height, each category once. Only the first bucket
		/// with the category's ID is checked, and an empty bucket ends the search for that
		/// category. Example: category A with 4x6 and 5x7 borders and B with 8x10 give [A] for 5 by
		/// 7.
		/// </summary>
		internal static List<VHPObjectInfo> GetBorderCategoryListForSize(double width, double height) {
			List<VHPObjectInfo> retVal = new List<VHPObjectInfo>();
			for( int x = 0; x < VHPO_BorderCats.Count; x++ ) {
				BorderCategory temp = VHPO_BorderCats[x].objectinfo as BorderCategory;
				for( int y = 0; y < Globals.VHPBorders.Count; y++ ) {
					if( Globals.VHPBorders[y].ID == temp.ID ) {
						if( Globals.VHPBorders[y].BorderList.Count <= 0 ) {
							break;
						}
						for( int z = 0; z < Globals.VHPBorders[y].BorderList.Count; z++ ) {
							BorderData bd = Globals.VHPBorders[y].BorderList[z].objectinfo as BorderData;
							// Doubles are compared with ==, so the parsed sizes must be identical:
							// 5 and 5.0 in the file both give 5, but 5.01 does not match 5.
							if( bd.Width == width && bd.Height == height ) {
								retVal.Add(Globals.VHPO_BorderCats[x]);
								break;
							}
						}
						break;
					}
				}
			}

			return retVal;
		}
		/// <summary>
		/// Answers whether GetBorderCategoryListForSize would return anything, stopping at the
		/// first matching border. Unlike that method, it checks every bucket sharing the category's
		/// ID, not just the first.
		/// </summary>
		internal static bool HasBorderCategoryListForSize(double width, double height) {
			for( int x = 0; x < VHPO_BorderCats.Count; x++ ) {
				BorderCategory temp = VHPO_BorderCats[x].objectinfo as BorderCategory;
				for( int y = 0; y < Globals.VHPBorders.Count; y++ ) {
					if( Globals.VHPBorders[y].ID == temp.ID && Globals.VHPBorders[y].BorderList.Count > 0 ) {
						for( int z = 0; z < Globals.VHPBorders[y].BorderList.Count; z++ ) {
							BorderData bd = Globals.VHPBorders[y].BorderList[z].objectinfo as BorderData;
							if( bd.Width == width && bd.Height == height ) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returns the stored bucket list itself, like GetProductListForCategory; an unknown ID
		/// gives an empty list that is not stored.
		/// </summary>
		internal static List<VHPObjectInfo> GetBorderListForCategory(int categoryId) {
			for( int x = 0; x < Globals.VHPBorders.Count; x++ ) {
				if( Globals.VHPBorders[x].ID == categoryId ) {
					return Globals.VHPBorders[x].BorderList;
				}
			}

			return new List<VHPObjectInfo>();
		}

		/// <summary>
		/// Returns a new list of the borders in the category whose size matches exactly. An unknown
		/// category or no matches gives an empty list.
		/// </summary>
		internal static List<VHPObjectInfo> GetBorderListForCategoryBySize(int categoryId, double width, double height) {
			List<VHPObjectInfo> retVal = new List<VHPObjectInfo>();
			for( int x = 0; x < Globals.VHPBorders.Count; x++ ) {
				if( Globals.VHPBorders[x].ID == categoryId ) {
					for( int y = 0; y < Globals.VHPBorders[x].BorderList.Count; y++ ) {
						BorderData bd = Globals.VHPBorders[x].BorderList[y].objectinfo as BorderData;
						if( bd.Width == width && bd.Height == height ) {
							retVal.Add(Globals.VHPBorders[x].BorderList[y]);
						}
					}

					// Only the first bucket with this ID is scanned; the returned entries are the
					// same objects held in the bucket.
					return retVal;
				}
			}

			return retVal;
		}
		/// <summary>
		/// Clipart has no categories: every parsed item lands in Clipart and in VHPClipart's single
		/// list.
		/// </summary>
		public static List<ClipartData> Clipart = new List<ClipartData>();
		private static ClipartDataList VHPClipart = new ClipartDataList();
		/// <summary>
		/// Returns the stored list itself, so changes made by callers persist.
		/// </summary>
		internal static List<VHPObjectInfo> GetClipartList() {
			return Globals.VHPClipart.Clipart;
		}
		public static ClipartData CurrentClipart = null;
		/// <summary>
		/// Width and height are parsed as integers here, while borders use doubles, so a fractional
		/// value such as 2.5 throws FormatException.
		/// </summary>
		private bool LoadClipart() {
			if( !File.Exists(@"Configs\XMLs\Clipart.xml") ) {
				return false;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(@"Configs\XMLs\Clipart.xml");
			foreach( XmlNode cat in doc.DocumentElement.ChildNodes ) {
				if( cat.Name.ToLower() == "clipart" ) {
					ClipartData temp = new ClipartData();
					foreach( XmlNode catitem in cat.ChildNodes ) {
						if( catitem.Name.ToLower() == "name" ) {
							temp.Name = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "fullsize" ) {
							temp.Fullsize = catitem.FirstChild.Value;
						} else if( catitem.Name.ToLower() == "width" ) {
							temp.Width = Convert.ToInt32(catitem.FirstChild.Value);
						} else if( catitem.Name.ToLower() == "height" ) {
							temp.Height = Convert.ToInt32(catitem.FirstChild.Value);
						}
					}
					Clipart.Add(temp);
					VHPObjectInfo oi = new VHPObjectInfo();
					oi.objectinfo = temp;
					oi.labeltext = temp.Name;
					// The fullsize path doubles as the display thumbnail, since clipart entries
					// have no thumbnail element.
					oi.Thumbnail = temp.Fullsize;
					VHPClipart.Clipart.Add(oi);
				}
			}
			doc = null;
			return true;
		}
		/// <summary>
		/// The stored list of border category entries in file order, not a copy.
		/// </summary>
		internal static List<VHPObjectInfo> GetBorderCategoryList() {
			return VHPO_BorderCats;
		}
		/// <summary>
		/// Unlike GetBorderListForCategory, this returns a new list holding the same entries.
		/// Adding or removing items in the result leaves the bucket alone, but the entries
		/// themselves are shared.
		/// </summary>
		internal static List<VHPObjectInfo> GetBackgroundListForCategory(int categoryId) {
			List<VHPObjectInfo> retVal = new List<VHPObjectInfo>();
			for( int x = 0; x < Globals.VHPTextures.Count; x++ ) {
				if( Globals.VHPTextures[x].ID == categoryId ) {
					for( int y = 0; y < Globals.VHPTextures[x].TextureList.Count; y++ ) {
						retVal.Add(Globals.VHPTextures[x].TextureList[y]);
					}
					return retVal;
				}
			}
			return retVal;
		}
		internal static List<VHPObjectInfo> GetThemeGroupCategoryList() {
			return VHPO_ThemeGroupCats;
		}
		/// <summary>
		/// Copies the bucket like GetBackgroundListForCategory; an unknown category ID gives an
		/// empty list.
		/// </summary>
		internal static List<VHPObjectInfo> GetThemeGroupListForCategory(int categoryId) {
			List<VHPObjectInfo> retVal = new List<VHPObjectInfo>();
			for( int x = 0; x < Globals.VHPThemes.Count; x++ ) {
				if( Globals.VHPThemes[x].ID == categoryId ) {
					for( int y = 0; y < Globals.VHPThemes[x].TextureList.Count; y++ ) {
						retVal.Add(Globals.VHPThemes[x].TextureList[y]);
					}
					return retVal;
				}
			}
			return retVal;
		}

		/// <summary>
		/// productIndex is a position in Products, not a product ID, and must be in range or an
		/// ArgumentOutOfRangeException is thrown. The result is the first category in file order
		/// that the product lists, or null if none matches.
		/// </summary>
		internal static ProductCategories GetCategoryForProduct( int productIndex ) {
			// The outer loop runs over categories, so the result follows the order of ProductCats,
			// not the product's own list. Example: product Cats [7, 3] with categories in file
			// order 3, 7 returns category 3.
			for (int x = 0; x < Globals.ProductCats.Count; x++) {
				if( Globals.Products[productIndex].Cats.Contains( Globals.ProductCats[x].ID ) ) {
					return Globals.ProductCats[x];
				}
			}

			return null;

		}

		/// <summary>
		/// Shared settings with their starting values; this class only initializes them and reads
		/// none of them.
		/// </summary>
		static public Canvas workspace = null;
		static public int OrderCount = 1;
		static public int PreviewDPI = 96;
		public static bool AddObject = false;
		static public bool OnSplashScreen = true;

		static public System.Windows.Media.ImageBrush BackgroundTile = null;
	}
}
