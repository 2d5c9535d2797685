using System.Windows;
using System.Windows.Controls;
using IXVONO.Black.Template_Engine;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;
using Hot_Folder.Classes.Media_Control;

namespace IXVONO.Black
{
	/// <summary>
	/// Interaction logic for ColorTool.xaml
	/// </summary>
	public partial class ColorTool : UserControl
	{
		public EditImageControl eiParent;

		public ColorTool()
		{
			this.InitializeComponent();
		}

		private void brightnessMinus_Click(object sender, RoutedEventArgs e)
		{

			var thisContainer = Globals.CurrentItemContainer;
			// Panels with no saved Color get one of all zeros before it is changed, so the first
			// click starts from neutral.
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			// Steps of 4 inside the same -80..80 range the sliders use. From 0, twenty clicks
			// reach either end. RepeatButton keeps firing while held, so each repeat is one step.
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness > -80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness -= 4;

			// Now Update the preview
			UpdateImage();
		}

		private void brightnessPlus_Click(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness < 80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness += 4;
			// Now Update the preview
			UpdateImage();
		}

		private void contrastMinus_Click(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast > -80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast -= 4;

			// Now Update the preview
			UpdateImage();
		}

		private void contrastPlus_Click(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast < 80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast += 4;

			// Now Update the preview
			UpdateImage();
		}

		/// <summary>
		/// Cooler and Warmer only move the Red value. Green and Blue are changed only through the
		/// advanced sliders.
		/// </summary>
		private void cooler_Click(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red > -80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red -= 4;

			// Now Update the preview
			UpdateImage();
		}

		private void warmer_Click(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red < 80)
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red += 4;

			// Now Update the preview
			UpdateImage();
		}

		private void autoColor_Checked(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Handles both Checked and Unchecked; the new state is read from the checkbox itself.
		/// </summary>
		private void blackAndWhite_Checked(object sender, RoutedEventArgs e)
		{
			var IsBlackAndWhiteChecked = blackAndWhite.IsChecked == true;

			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			// Setting sepiaTone.IsChecked below, or blackAndWhite.IsChecked in SetupControls,
			// fires these handlers again. This early return stops that second call when the model
			// already matches the box, so there is no second redraw and no endless back and forth.
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.BlackAndWhite == IsBlackAndWhiteChecked)
				return;
			// The model is updated before the other checkbox is cleared. The handler that clearing
			// fires then finds SepiaTone already false and returns at once.
			Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.BlackAndWhite = IsBlackAndWhiteChecked;
			Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.SepiaTone = false;
			this.sepiaTone.IsChecked = false;

			// Now Update the preview
			UpdateImage();
		}

		private void sepiaTone_Checked(object sender, RoutedEventArgs e)
		{
			var thisContainer = Globals.CurrentItemContainer;
			bool IsSepiaToneChecked = sepiaTone.IsChecked == true;

			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}

			// Same guard as in blackAndWhite_Checked. The nested call caused by clearing
			// blackAndWhite finds BlackAndWhite already false and returns.
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.SepiaTone == IsSepiaToneChecked)
				return;
			// Black & white and sepia are kept mutually exclusive; turning sepia on or off always
			// turns black & white off.
			Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.BlackAndWhite = false;
			Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.SepiaTone = IsSepiaToneChecked;
			this.blackAndWhite.IsChecked = false;

			// Now Update the preview
			UpdateImage();
		}

		/// <summary>
		/// Both panels sit in grid row 0 and are switched by Visibility. Hidden rather than
		/// Collapsed keeps the row sized for both.
		/// </summary>
		private void btnAdvancedColor_Click(object sender, RoutedEventArgs e)
		{
			// The step buttons change the model only; the sliders are brought up to date here.
			SetupControls();
			colorEffects.Visibility = Visibility.Hidden;
			colorEffects_Advanced.Visibility = Visibility.Visible;
		}

		private void revertToOriginal_Click(object sender, RoutedEventArgs e)
		{
			// first, we'll just reset all the values.. as if we're starting over
			var thisContainer = Globals.CurrentItemContainer;
			// The model is reset first. The slider and checkbox changes below then find values
			// that already match, skip their own redraws, and the single UpdateImage at the end
			// draws the result.
			Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);

			blackAndWhite.IsChecked = false;
			sepiaTone.IsChecked = false;
			redSlider.Value = 0;
			greenSlider.Value = 0;
			blueSlider.Value = 0;
			brightnessSlider.Value = 0;
			contrastSlider.Value = 0;
			UpdateImage();
		}

		/// <summary>
		/// Redraws the preview from the untouched original each time, so effects never build up
		/// across repeated clicks. Only the panel's current Color values count, not how many clicks
		/// it took to reach them.
		/// </summary>
		private void UpdateImage()
		{
			// Without a loaded photo there is nothing to redraw. The settings are still saved on
			// the panel.
			if (eiParent.Orig == null)
				return;   // bail out if there is no photo first

			var thisContainer = Globals.CurrentItemContainer;

			var productColor = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color;

			// Works on a copy so eiParent.Orig stays the clean source for the next redraw.
			var newbitmap = new System.Drawing.Bitmap(eiParent.Orig);

			// With no Color saved for the panel, the preview is left as it is.
			if (productColor != null)
			{
				// Grayscale runs before sepia. The checkbox handlers keep the two flags from both
				// being true at once.
				if (productColor.BlackAndWhite == true)
				{
					Utilities.ApplyGrayscale(newbitmap);
				}

				if (productColor.SepiaTone == true)
				{
					Utilities.ApplySepia(newbitmap);
				}

				Utilities.ApplyColorEnhancements(newbitmap, productColor.Red, productColor.Green, productColor.Blue, productColor.Contrast, productColor.Brightness);

				// The bitmap is disposed only after ConvertToSource has produced the WPF source
				// from it.
				eiParent.preview.Source = Utilities.ConvertToSource(newbitmap);
				newbitmap.Dispose();
				newbitmap = null;
			}
		}

		/// <summary>
		/// Assigning IsChecked and Value here raises the Checked and ValueChanged handlers. They
		/// only redraw when the control differs from the saved value, which it does not here.
		/// </summary>
		public void SetupControls()
		{
			// this is called on load to set the values of the controls (on this user control) based
			// on what values have been saved for this panel

			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color != null)
			{
				blackAndWhite.IsChecked = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.BlackAndWhite;
				sepiaTone.IsChecked = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.SepiaTone;
				redSlider.Value = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red;
				greenSlider.Value = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Green;
				blueSlider.Value = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Blue;
				brightnessSlider.Value = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness;
				contrastSlider.Value = Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast;
			}
			else
			{
				// default to setting everything to off
				blackAndWhite.IsChecked = false;
				sepiaTone.IsChecked = false;
				// If a slider already shows 0, no ValueChanged fires. If it showed another value,
				// its handler runs and creates a ProductColor of zeros for this panel.
				redSlider.Value = 0;
				greenSlider.Value = 0;
				blueSlider.Value = 0;
				brightnessSlider.Value = 0;
				contrastSlider.Value = 0;
			}
		}

		private void brightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var slider = sender as Slider;
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}
			// The cast truncates toward zero, so 12.7 becomes 12 and -12.7 becomes -12. Stored
			// values are whole numbers within the slider's -80..80 range.
			int valueCast = (int)slider.Value;
			// Redraw only on a real change. Drags that stay within one integer step, and
			// programmatic assignments of the saved value, do not rebuild the bitmap.
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness != valueCast)
			{
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Brightness = valueCast;
				UpdateImage();
			}
		}

		private void contrastSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var slider = sender as Slider;
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}
			int valueCast = (int)slider.Value;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast != valueCast)
			{
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Contrast = valueCast;
				UpdateImage();
			}
		}

		private void redSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var slider = sender as Slider;
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}
			int valueCast = (int)slider.Value;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red != valueCast)
			{
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Red = valueCast;
				UpdateImage();
			}
		}

		private void greenSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var slider = sender as Slider;
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}
			int valueCast = (int)slider.Value;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Green != valueCast)
			{
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Green = valueCast;
				UpdateImage();
			}
		}

		private void blueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var slider = sender as Slider;
			var thisContainer = Globals.CurrentItemContainer;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color == null)
			{
				// if color isn't defined, it needs to be created.. since we're going to do some things to it
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color = new ProductColor(0, 0, 0, 0);
			}
			int valueCast = (int)slider.Value;
			if (Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Blue != valueCast)
			{
				Globals.CurrentTemplate.Pages[Globals.CurrentTemplatePage].Panels[thisContainer.panelid].Color.Blue = valueCast;
				UpdateImage();
			}
		}

		/// <summary>
		/// Back and Done both just switch panels. Slider changes were already written to the
		/// template as they happened, so there is nothing to commit or undo here.
		/// </summary>
		private void advcolorBack_Click(object sender, RoutedEventArgs e)
		{
			colorEffects_Advanced.Visibility = Visibility.Hidden;
			colorEffects.Visibility = Visibility.Visible;
		}

		private void advcolorDone_Click(object sender, RoutedEventArgs e)
		{
			colorEffects_Advanced.Visibility = Visibility.Hidden;
			colorEffects.Visibility = Visibility.Visible;
		}
	}
}
