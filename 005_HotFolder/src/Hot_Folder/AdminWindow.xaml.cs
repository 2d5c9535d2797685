/*
 * Runs the administrator dialog of the hot-folder print program: the constructor fills each tab
 * from Settings.Instance, colorMods and InputManager, and the save buttons write the edited values
 * back. On the colour tab, each slider release stores a value in colorMods, and UpdateColorPreview
 * then renders a copy of the test picture with all adjustments applied. The borders tab loads the
 * border list of one print size from its borders.xml into BorderBar rows and lets at most one row
 * be enabled; after each change it saves the list and reloads BorderManager. The ICM tab copies
 * chosen or backed-up colour profiles into ./DLL/ICM/default. For a test print, the user picks a
 * print size and pictures, which are copied into that size's hot folder under generated names;
 * worker threads hand the UI work to the Dispatcher.
 */
using IXVONO.I18N;
using HotFolderPrint.Classes.ImageFilters;
using HotFolderPrint.Classes.InputManagement;
using HotFolderPrint.Classes.InputManagement.Admin;
using HotFolderPrint.Commons;
using HotFolderPrint.UI.Admin;
using HotFolderPrints.Commons;
using Hot_Folder.Classes.Color_Settings;
using Hot_Folder.Classes.Media_Control;
using TorteNia.Classes.Langs;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using TorteNia.Classes.Printers.Helpers;
using BorderParent = HotFolderPrint.Classes.InputManagement.Admin.BorderParent;
using InputManager = HotFolderPrint.Classes.InputManagement.InputManager;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Hot_Folder
{
    public partial class AdminWindow : Window
    {
        /// <summary>
        /// Counter placed in the order part of the longer file names. sendtoprinterThread raises it
        /// by one before each batch, so the first batch uses 1.
        /// </summary>
        public int ordernumber = 0;

        /// <summary>
        /// Position of the chosen PrintSizeControl in printsizeStackPanel, or -1 until
        /// ps_PrintSizeSelectedEvent sets it. The picture search button, and through it Print, only
        /// becomes enabled after a size is chosen.
        /// </summary>
        private int PrintSizeIndex = -1;

        /// <summary>
        /// Every picture path chosen with btFindImage, kept across repeated picks without
        /// duplicates. PopulateThumbs rebuilds the thumbnail panel from this list.
        /// </summary>
        private List<string> filenames = new List<string>();

        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Borders of the print size chosen on the borders tab. LoadBorders reloads it from that
        /// size's borders.xml, and each bar in borderPanel holds a reference to one of its items.
        /// </summary>
        private AdminBorderManager _BorderList = new HotFolderPrint.Classes.InputManagement.Admin.AdminBorderManager();

        /// <summary>
        /// Base image for the colour preview: colortest.jpg, auto-adjusted when colour correction
        /// is on. UpdateColorPreview works on a copy, so the sliders do not change this bitmap
        /// itself.
        /// </summary>
        private Bitmap ColorTestBitmap = null;

        /// <summary>
        /// Current colour settings. The sliders write into it, UpdateColorPreview reads it, and
        /// Load and Save persist it.
        /// </summary>
        private ColorMods colorMods = new ColorMods();

        /// <summary>
        /// Mirrors cbSync. When true, releasing any of the three channel sliders copies its value
        /// to the other two.
        /// </summary>
        private bool syncChannels = false;

        /// <summary>
        /// Input whose borders are shown. It is set from comboBorderSizes and passed to
        /// dBorderImport for imports and edits.
        /// </summary>
        private InputItem _border_selectedInput = null;

        /// <summary>
        /// Hot folder name of that input, also handed to dBorderImport.
        /// </summary>
        private string _border_inputSize = string.Empty;

        private CheckBox _border_lastCheck = null;

        private BorderParent newBorder = null;

        private BorderParent _border = null;

        /// <summary>
        /// Parameterless delegate used to pass UI work from worker threads to the Dispatcher.
        /// </summary>
        private delegate void UpdateScreenDel();

        /// <summary>
        /// Read-only access to _BorderList through its collection type.
        /// </summary>
        public ThreadSafeObservableCollection<BorderParent> BorderList
        {
            get
            {
                return _BorderList;
            }
        }

        public AdminWindow()
        {
            // InitializeComponent must run first, because every step below touches named controls.
            InitializeComponent();

            // Finish types and resolutions are filled before their SelectedValue is set from
            // settings below, so a stored "Matte" or "600" can match an existing item.
            PopulateFinishTypes();
            PopulateResolutions();
            PopulatePrintSizes();
            // Print sizes are filled before border management; the note in PopulatePrintSizes
            // explains why this order matters.
            PopulateBorderManagement();
            PopulateICMData();
            PopulateLoggingData();

            // The version shown comes from the assembly that contains MainWindow.
            tbVersion.Text = "" + typeof(MainWindow).Assembly.GetName().Version;


            // If this raises cbUseColorCorrect_Checked, that handler skips its work, because
            // ColorTestBitmap is still null until the test image is loaded further down.
            cbUseColorCorrect.IsChecked = Settings.Instance.GetBool("EnableColorScience");
            cbUseIcm.IsChecked = Settings.Instance.GetBool("UseICM");
            cbUseRedeye.IsChecked = Settings.Instance.GetBool("UseRedeye");
            tbPrintCount.Text = "" + Settings.Instance.GetInt("PrintCopies");
            cbFinishType.SelectedValue = Settings.Instance.GetString("FinishType");
            cbResolution.SelectedValue = Settings.Instance.GetString("Resolution");

            tbStartMinimized.IsChecked = Settings.Instance.GetBool("StartMinimized");
            // The label is set here as well as in the Checked and Unchecked handlers, so it reads
            // On or Off from the start.
            tbStartMinimized.Content = (bool)tbStartMinimized.IsChecked == true ? "On" : "Off";

            // The key is spelled AchiveImages both here and in bSaveSettings_Click. Both must
            // change together, or loading and saving will use different keys.
            tbArchiveImages.IsChecked = Settings.Instance.GetBool("AchiveImages");
            tbArchiveImages.Content = (bool)tbArchiveImages.IsChecked == true ? "On" : "Off";

            tbMinPaperForError.Text = "" + Settings.Instance.GetInt("PaperMinForError");
            tbMinPaperForWarning.Text = "" + Settings.Instance.GetInt("PaperMinForWarning");

            // The sliders show percentages of the stored factors: a sharpen of 0.35 shows as 35
            // and a saturation of 1.0 as 100, and the PreviewMouseUp handlers divide by 100 again.
            // Load runs before PopulateColorOptions selects the RGB entry, so the sliders are
            // filled from stored values, not defaults.
            colorMods.Load();
            sliderSharpen.Value = (int)(colorMods.sharpen * 100);
            sliderChroma.Value = (int)(colorMods.saturation * 100);
            PopulateColorOptions();

            // The path is relative, so the test image is looked up from the process working
            // directory.
            ColorTestBitmap = new Bitmap(@"Res\Images\colortest.jpg");
            // imgNormal shows the picture before any automatic adjustment; only imgAdjusted
            // reflects the settings.
            imgNormal.Source = Utilities.CreateBitmapSourceFromBitmap(ColorTestBitmap);

            if (cbUseColorCorrect.IsChecked == true)
            {
                // Without a working colour-science library the picture stays unadjusted.
                ColorTestBitmap = BitmapFilter.AutoColorAdjust(ColorTestBitmap, ColorAdjustSource.Camera) ?? ColorTestBitmap;
            }

            // The adjusted preview is built on a copy, so ColorTestBitmap stays the base for later
            // previews. The enhancement steps below run in the same order as in
            // UpdateColorPreview.
            Bitmap b = new Bitmap(ColorTestBitmap);

            if (cbUseColorCorrect.IsChecked == true)
            {
                b = BitmapFilter.AutoColorAdjust(b, ColorAdjustSource.Camera) ?? b;
            }

            Utilities.ApplyColorEnhancements(b,
              colorMods.red, colorMods.green, colorMods.blue,
              colorMods.cred, colorMods.cgreen, colorMods.cblue,
              colorMods.bred, colorMods.bgreen, colorMods.bblue);
            Utilities.ApplySaturation(b, colorMods.saturation);
            Utilities.ApplySharpen(b, colorMods.sharpen);
            Utilities.ApplyGamma(b, colorMods.gred, colorMods.ggreen, colorMods.gblue);
            imgAdjusted.Source = Utilities.CreateBitmapSourceFromBitmap(b);
            b.Dispose();
            b = null;

            // Print and picture search stay off until a size is chosen and pictures are loaded.
            // ps_PrintSizeSelectedEvent and PopulateThumbs turn them on.
            bPrint.IsEnabled = false;
            btFindImage.IsEnabled = false;
            PleaseWait.Visibility = System.Windows.Visibility.Collapsed;
            // Translation runs last, so its texts replace whatever the covered labels held before.
            TranslateMe();
        }

        /// <summary>
        /// Loads the online-logging settings and enables the server, port and user fields only when
        /// online logging is on. The tbOnlineLogging handlers keep the same rule afterwards.
        /// </summary>
        private void PopulateLoggingData()
        {
            tbOnlineLogging.IsChecked = Settings.Instance.GetBool("UseOnlineLogging");
            tbOnlineLogging.Content = (bool)tbOnlineLogging.IsChecked == true ? "On" : "Off";

            tbUserID.Text = Settings.Instance.GetString("UserKey1");
            tbServerPort.Text = Settings.Instance.GetString("ServerPortNumber");
            tbServerIP.Text = Settings.Instance.GetString("ServerIPAddress");

            if (tbOnlineLogging.IsChecked == false)
            {
                tbServerIP.IsEnabled = false;
                tbServerPort.IsEnabled = false;
                tbUserID.IsEnabled = false;
            }
            else
            {
                tbServerIP.IsEnabled = true;
                tbServerPort.IsEnabled = true;
                tbUserID.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows where each profile is kept. The paths are built the same way ReplaceICM and
        /// bResetICMS_Click build their targets, with input.icm for the input profile. Nothing here
        /// checks that the files exist.
        /// </summary>
        private void PopulateICMData()
        {
            tbrx1icm.Text = @"./DLL/ICM/default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.RX);
            tbds40icm.Text = @"./DLL/ICM/default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS40);
            tbds80icm.Text = @"./DLL/ICM/default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS80);
            tbds620icm.Text = @"./DLL/ICM/default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS620);
            txinputicm.Text = @"./DLL/ICM/default/input.icm";

        }

        /// <summary>
        /// Each label is looked up by section and key in the language currently selected in
        /// SupportedLangs. All five ICM buttons share the AssignICM text.
        /// </summary>
        private void TranslateMe()
        {
            this.tabSettings.Header = UIConverter.Instance.GetString("ADMIN", "Settings", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lblPrints.Text = UIConverter.Instance.GetString("ADMIN", "PrintCopies", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbFinishType.Text = UIConverter.Instance.GetString("ADMIN", "FinishType", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbResolution.Text = UIConverter.Instance.GetString("ADMIN", "Resolution", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbMinimized.Text = UIConverter.Instance.GetString("ADMIN", "StartMinimized", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbArchiveImages.Text = UIConverter.Instance.GetString("ADMIN", "ArchiveImages", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lblMinPaperForError.Text = UIConverter.Instance.GetString("ADMIN", "MinPaperLeftForError", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lblMinPaperForWarning.Text = UIConverter.Instance.GetString("ADMIN", "MinPaperLeftForWarning", SupportedLangs.Instance.SelectedLang.CultureInfo);

            this.tabColor.Header = UIConverter.Instance.GetString("ADJUSTCOLOR", "ColorAdjustment", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.cbSync.Content = UIConverter.Instance.GetString("ADJUSTCOLOR", "SyncChannels", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.sliderRDesc.Text = UIConverter.Instance.GetString("ADJUSTCOLOR", "Red", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.sliderGDesc.Text = UIConverter.Instance.GetString("ADJUSTCOLOR", "Green", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.sliderBDesc.Text = UIConverter.Instance.GetString("ADJUSTCOLOR", "Blue", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.sliderRChroma.Text = UIConverter.Instance.GetString("ADJUSTCOLOR", "Chroma", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.sliderSharpDesc.Text = UIConverter.Instance.GetString("ADJUSTCOLOR", "Sharp", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.cbUseIcm.Content = UIConverter.Instance.GetString("ADJUSTCOLOR", "UseICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.cbUseColorCorrect.Content = UIConverter.Instance.GetString("ADJUSTCOLOR", "UseAutoColor", SupportedLangs.Instance.SelectedLang.CultureInfo);

            this.tabBorders.Header = UIConverter.Instance.GetString("BORDER_MGMT", "Borders", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.tSelectASize.Text = UIConverter.Instance.GetString("BORDER_MGMT", "SelectPrintSize", SupportedLangs.Instance.SelectedLang.CultureInfo);

            this.tabICM.Header = UIConverter.Instance.GetString("ICM", "ICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbPrinterType.Text = UIConverter.Instance.GetString("ICM", "PrinterType", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.btnrx1icm.Content = UIConverter.Instance.GetString("ICM", "AssignICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.btnds80icm.Content = UIConverter.Instance.GetString("ICM", "AssignICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.btnds40icm.Content = UIConverter.Instance.GetString("ICM", "AssignICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.btninputicm.Content = UIConverter.Instance.GetString("ICM", "AssignICM", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.btnds620icm.Content = UIConverter.Instance.GetString("ICM", "AssignICM", SupportedLangs.Instance.SelectedLang.CultureInfo);

            this.tabLogging.Header = UIConverter.Instance.GetString("LOGGING", "Logging", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbUserKey1.Text = UIConverter.Instance.GetString("LOGGING", "UserKey", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbOnlineLogging.Text = UIConverter.Instance.GetString("LOGGING", "UseOnlineLogging", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbServerIP.Text = UIConverter.Instance.GetString("LOGGING", "ServerIP", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbServerPort.Text = UIConverter.Instance.GetString("LOGGING", "ServerPort", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.lbPrintSize.Content = UIConverter.Instance.GetString("PRINTING", "PrintSize", SupportedLangs.Instance.SelectedLang.CultureInfo);
            this.tbPleaseWait.Text = UIConverter.Instance.GetString("PRINTING", "PleaseWait", SupportedLangs.Instance.SelectedLang.CultureInfo);
        }

        /// <summary>
        /// Adds one PrintSizeControl for each input whose print size MediaType.GetPrintSize accepts
        /// for the current spooler, meaning the result is not -1. Each control keeps its hot folder
        /// as text, which sendtoprinterThread later uses as the destination prefix. The order in
        /// the panel is what PrintSizeIndex counts.
        /// </summary>
        private void PopulatePrintSizes()
        {
            // This always initializes the input list. PopulateBorderManagement, which runs later,
            // initializes only when the list is empty.
            InputManager.Instance.Initialize();

            foreach (var ib in InputManager.Instance.Values)
            {
                if (MediaType.GetPrintSize((int)ib.PrintSize, PrinterSpool.Instance) != -1)
                {
                    PrintSizeControl psc = new PrintSizeControl();
                    psc.lbOption.Text = UIConverter.Instance.GetString("PrintSizes", ib.PrintSize.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo);
                    psc.hotfolder = "" + ib.HotFolder;

                    // No size is marked as chosen at first.
                    psc.isSelected.Visibility = System.Windows.Visibility.Collapsed;

                    // Choosing a control reports back through ps_PrintSizeSelectedEvent.
                    psc.PrintSizeSelectedEvent += new PrintSizeControl.PrintSizeSelected(ps_PrintSizeSelectedEvent);

                    printsizeStackPanel.Children.Add(psc);
                }
            }
        }

        /// <summary>
        /// The order of the entries fixes the indexes that the slider handlers test. Selecting
        /// index 3 starts the colour tab on RGB.
        /// </summary>
        private void PopulateColorOptions()
        {            
            cbColorOption.Items.Add(UIConverter.Instance.GetString("ADJUSTCOLOR", "Gamma", SupportedLangs.Instance.SelectedLang.CultureInfo));
            cbColorOption.Items.Add(UIConverter.Instance.GetString("ADJUSTCOLOR", "Brightness", SupportedLangs.Instance.SelectedLang.CultureInfo));
            cbColorOption.Items.Add(UIConverter.Instance.GetString("ADJUSTCOLOR", "Contrast", SupportedLangs.Instance.SelectedLang.CultureInfo));
            cbColorOption.Items.Add(UIConverter.Instance.GetString("ADJUSTCOLOR", "RGB", SupportedLangs.Instance.SelectedLang.CultureInfo));
            cbColorOption.SelectedIndex = 3;
        }

        /// <summary>
        /// Resolutions are stored as the strings "300" and "600". The default selection made here
        /// is replaced by the saved resolution in the constructor.
        /// </summary>
        private void PopulateResolutions()
        {
            cbResolution.Items.Add("300");
            cbResolution.Items.Add("600");
            cbResolution.SelectedIndex = 0;
        }

        /// <summary>
        /// Finish types are the strings written to and read from the FinishType setting. Index 0 is
        /// only the default until the constructor applies the saved value.
        /// </summary>
        private void PopulateFinishTypes()
        {
            cbFinishType.Items.Add("Glossy");
            cbFinishType.Items.Add("Matte");
            cbFinishType.SelectedIndex = 0;
        }

        /// <summary>
        /// Disposes the preview bitmap before closing. Setting DialogResult closes the window when
        /// it was opened with ShowDialog.
        /// </summary>
        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            ColorTestBitmap.Dispose();
            ColorTestBitmap = null;

            DialogResult = true;
        }

        /// <summary>
        /// Nothing is written unless every numeric box parses as a whole number. An exception
        /// during the writes is only logged: values set before it stay in Settings.Instance, but
        /// Settings.Instance.Save is not reached.
        /// </summary>
        private void bSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateValues() == true)
            {
                try
                {
                    Settings.Instance.SetBool("UseICM", (bool)cbUseIcm.IsChecked);
                    Settings.Instance.SetBool("UseRedeye", (bool)cbUseRedeye.IsChecked);
                    Settings.Instance.SetBool("EnableColorScience", (bool)cbUseColorCorrect.IsChecked);
                    Settings.Instance.SetString("PrintCopies", tbPrintCount.Text);
                    Settings.Instance.SetString("FinishType", cbFinishType.SelectedValue.ToString());
                    Settings.Instance.SetString("Resolution", cbResolution.SelectedValue.ToString());
                    Settings.Instance.SetInt("PaperMinForError", Convert.ToInt32(tbMinPaperForError.Text));
                    Settings.Instance.SetInt("PaperMinForWarning", Convert.ToInt32(tbMinPaperForWarning.Text));

                    Settings.Instance.SetBool("AchiveImages", (bool)tbArchiveImages.IsChecked);

                    Settings.Instance.SetBool("StartMinimized", (bool)tbStartMinimized.IsChecked);

                    // Colour settings are persisted through colorMods before the general settings
                    // are saved.
                    colorMods.Save();

                    Settings.Instance.Save();
                }
                catch (Exception ex)
                {
                    log.Error("Save() Failed: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs when the red slider is released. The value is read from the text in sliderRValue
        /// and stored in the colorMods field of the active option (RGB, contrast, brightness or
        /// gamma). With syncing on, the green and blue sliders take the red value, and their texts
        /// are read back into the matching fields, so all three channels end equal. The preview is
        /// then redrawn.
        /// </summary>
        private void sliderR_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (cbColorOption.SelectedIndex == 3)
            {
                colorMods.red = Convert.ToInt32(sliderRValue.Text);
                if (syncChannels == true)
                {
                    sliderB.Value = sliderG.Value = sliderR.Value;
                    colorMods.green = Convert.ToInt32(sliderGValue.Text);
                    colorMods.blue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 2)
            {
                colorMods.cred = Convert.ToInt32(sliderRValue.Text);
                if (syncChannels == true)
                {
                    sliderB.Value = sliderG.Value = sliderR.Value;
                    colorMods.cgreen = Convert.ToInt32(sliderGValue.Text);
                    colorMods.cblue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 1)
            {
                colorMods.bred = Convert.ToInt32(sliderRValue.Text);
                if (syncChannels == true)
                {
                    sliderB.Value = sliderG.Value = sliderR.Value;
                    colorMods.bgreen = Convert.ToInt32(sliderGValue.Text);
                    colorMods.bblue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else // Gamma
            {
                // Gamma values are fractional (0.5 to 2.5), so they are parsed as double. The
                // other options use whole numbers from -100 to 100.
                colorMods.gred = Convert.ToDouble(sliderRValue.Text);
                if (syncChannels == true)
                {
                    sliderB.Value = sliderG.Value = sliderR.Value;

                    colorMods.ggreen = Convert.ToDouble(sliderGValue.Text);
                    colorMods.gblue = Convert.ToDouble(sliderBValue.Text);
                }
            }
            UpdateColorPreview();
        }

        private void sliderR_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Loads the option's three stored values into the sliders, then sets the range and step
        /// sizes that fit the option. Gamma uses 0.5 to 2.5 in steps of 0.01; the other options use
        /// -100 to 100 in steps of 1.
        /// </summary>
        private void cbColorOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            // The cases follow the order in PopulateColorOptions: 0 Gamma, 1 Brightness, 2
            // Contrast, 3 RGB. Each option keeps its own fields in colorMods; only what the
            // sliders show is swapped.
            switch (selectedIndex)
            {
                case 0:
                    sliderB.Value = colorMods.gblue;
                    sliderR.Value = colorMods.gred;
                    sliderG.Value = colorMods.ggreen;

                    sliderR.Minimum = sliderG.Minimum = sliderB.Minimum = 0.5;
                    sliderR.Maximum = sliderG.Maximum = sliderB.Maximum = 2.5;
                    sliderR.LargeChange = sliderG.LargeChange = sliderB.LargeChange = 0.2;
                    sliderR.SmallChange = sliderG.SmallChange = sliderB.SmallChange = 0.01;
                    sliderR.TickFrequency = sliderG.TickFrequency = sliderB.TickFrequency = 0.01;
                    break;
                case 1:
                    sliderB.Value = colorMods.bblue;
                    sliderR.Value = colorMods.bred;
                    sliderG.Value = colorMods.bgreen;

                    sliderR.Minimum = sliderG.Minimum = sliderB.Minimum = -100;
                    sliderR.Maximum = sliderG.Maximum = sliderB.Maximum = 100;
                    sliderR.LargeChange = sliderG.LargeChange = sliderB.LargeChange = 1;
                    sliderR.SmallChange = sliderG.SmallChange = sliderB.SmallChange = 1;
                    sliderR.TickFrequency = sliderG.TickFrequency = sliderB.TickFrequency = 1;
                    break;
                case 2:
                    sliderB.Value = colorMods.cblue;
                    sliderR.Value = colorMods.cred;
                    sliderG.Value = colorMods.cgreen;

                    sliderR.Minimum = sliderG.Minimum = sliderB.Minimum = -100;
                    sliderR.Maximum = sliderG.Maximum = sliderB.Maximum = 100;
                    sliderR.LargeChange = sliderG.LargeChange = sliderB.LargeChange = 1;
                    sliderR.SmallChange = sliderG.SmallChange = sliderB.SmallChange = 1;
                    sliderR.TickFrequency = sliderG.TickFrequency = sliderB.TickFrequency = 1;
                    break;
                case 3:
                    sliderB.Value = colorMods.blue;
                    sliderR.Value = colorMods.red;
                    sliderG.Value = colorMods.green;

                    sliderR.Minimum = sliderG.Minimum = sliderB.Minimum = -100;
                    sliderR.Maximum = sliderG.Maximum = sliderB.Maximum = 100;
                    sliderR.LargeChange = sliderG.LargeChange = sliderB.LargeChange = 1;
                    sliderR.SmallChange = sliderG.SmallChange = sliderB.SmallChange = 1;
                    sliderR.TickFrequency = sliderG.TickFrequency = sliderB.TickFrequency = 1;
                    break;
            }
        }

        private void sliderG_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Works like sliderR_PreviewMouseUp with green as the source channel: the green field is
        /// updated first, and with syncing on, red and blue take the green value.
        /// </summary>
        private void sliderG_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (cbColorOption.SelectedIndex == 3)
            {
                colorMods.green = Convert.ToInt32(sliderGValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderB.Value = sliderG.Value;
                    colorMods.red = Convert.ToInt32(sliderRValue.Text);
                    colorMods.blue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 2)
            {
                colorMods.cgreen = Convert.ToInt32(sliderGValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderB.Value = sliderG.Value;
                    colorMods.cred = Convert.ToInt32(sliderRValue.Text);
                    colorMods.cblue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 1)
            {
                colorMods.bgreen = Convert.ToInt32(sliderGValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderB.Value = sliderG.Value;
                    colorMods.bred = Convert.ToInt32(sliderRValue.Text);
                    colorMods.bblue = Convert.ToInt32(sliderBValue.Text);
                }
            }
            else
            {
                colorMods.ggreen = Convert.ToDouble(sliderGValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderB.Value = sliderG.Value;

                    colorMods.gred = Convert.ToDouble(sliderRValue.Text);
                    colorMods.gblue = Convert.ToDouble(sliderBValue.Text);
                }
            }
            UpdateColorPreview();
        }

        private void sliderB_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Works like sliderR_PreviewMouseUp with blue as the source channel: the blue field is
        /// updated first, and with syncing on, red and green take the blue value.
        /// </summary>
        private void sliderB_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (cbColorOption.SelectedIndex == 3)
            {
                colorMods.blue = Convert.ToInt32(sliderBValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderG.Value = sliderB.Value;
                    colorMods.green = Convert.ToInt32(sliderGValue.Text);
                    colorMods.red = Convert.ToInt32(sliderRValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 2)
            {
                colorMods.cblue = Convert.ToInt32(sliderBValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderG.Value = sliderB.Value;
                    colorMods.cgreen = Convert.ToInt32(sliderGValue.Text);
                    colorMods.cred = Convert.ToInt32(sliderRValue.Text);
                }
            }
            else if (cbColorOption.SelectedIndex == 1)
            {
                colorMods.bblue = Convert.ToInt32(sliderBValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderG.Value = sliderB.Value;
                    colorMods.bgreen = Convert.ToInt32(sliderGValue.Text);
                    colorMods.bred = Convert.ToInt32(sliderRValue.Text);
                }
            }
            else // Gamma
            {
                colorMods.gblue = Convert.ToDouble(sliderBValue.Text);
                if (syncChannels == true)
                {
                    sliderR.Value = sliderG.Value = sliderB.Value;

                    colorMods.ggreen = Convert.ToDouble(sliderGValue.Text);
                    colorMods.gred = Convert.ToDouble(sliderRValue.Text);
                }
            }
            UpdateColorPreview();
        }

        private void sliderChroma_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The slider holds a percentage: 150 becomes a saturation of 1.5, and 100 keeps it at 1.0.
        /// </summary>
        private void sliderChroma_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            colorMods.saturation = (float)sliderChroma.Value / 100;
            UpdateColorPreview();
        }

        /// <summary>
        /// Uses the same percentage scale: 25 becomes a sharpen amount of 0.25.
        /// </summary>
        private void sliderSharpen_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            colorMods.sharpen = (float)sliderSharpen.Value / 100;
            UpdateColorPreview();
        }

        /// <summary>
        /// Both Checked and Unchecked copy IsChecked into syncChannels, so the field follows the
        /// box in both directions.
        /// </summary>
        private void cbSync_Checked(object sender, RoutedEventArgs e)
        {
            syncChannels = (bool)cbSync.IsChecked;
        }

        private void cbSync_Unchecked(object sender, RoutedEventArgs e)
        {
            syncChannels = (bool)cbSync.IsChecked;
        }

        private void tbStartMinimized_Checked(object sender, RoutedEventArgs e)
        {
            tbStartMinimized.Content = (bool)tbStartMinimized.IsChecked == true ? "On" : "Off";
        }

        private void tbStartMinimized_Unchecked(object sender, RoutedEventArgs e)
        {
            tbStartMinimized.Content = (bool)tbStartMinimized.IsChecked == true ? "On" : "Off";
        }

        private void tbArchiveImages_Checked(object sender, RoutedEventArgs e)
        {
            tbArchiveImages.Content = (bool)tbArchiveImages.IsChecked == true ? "On" : "Off";
        }

        private void tbArchiveImages_Unchecked(object sender, RoutedEventArgs e)
        {
            tbArchiveImages.Content = (bool)tbArchiveImages.IsChecked == true ? "On" : "Off";
        }

        /// <summary>
        /// Reloads the test image from disk before auto-adjusting it, so the correction is applied
        /// to the original picture and not on top of an earlier one. The null check skips the work
        /// while ColorTestBitmap does not exist, as during the constructor's settings load or after
        /// closing.
        /// </summary>
        private void cbUseColorCorrect_Checked(object sender, RoutedEventArgs e)
        {
            if (ColorTestBitmap != null)
            {
                ColorTestBitmap.Dispose();
                ColorTestBitmap = null;
                ColorTestBitmap = new Bitmap(@"Res\Images\colortest.jpg");
                // Without a working colour-science library the picture stays unadjusted.
                ColorTestBitmap = BitmapFilter.AutoColorAdjust(ColorTestBitmap, ColorAdjustSource.Camera) ?? ColorTestBitmap;
                UpdateColorPreview();
            }
        }

        /// <summary>
        /// Reloads the uncorrected test image and redraws the preview with the current slider
        /// settings.
        /// </summary>
        private void cbUseColorCorrect_Unchecked(object sender, RoutedEventArgs e)
        {
            if (ColorTestBitmap != null)
            {
                ColorTestBitmap.Dispose();
                ColorTestBitmap = null;
                ColorTestBitmap = new Bitmap(@"Res\Images\colortest.jpg");
                UpdateColorPreview();
            }
        }

        /// <summary>
        /// Renders the preview: copies ColorTestBitmap, applies the RGB, contrast and brightness
        /// fields, then saturation, sharpen and finally gamma, shows the result in imgAdjusted and
        /// disposes the copy. Every slider and reset handler ends here, so the order of these steps
        /// decides what the preview shows.
        /// </summary>
        private void UpdateColorPreview()
        {
            Bitmap b = new Bitmap(ColorTestBitmap);
            Utilities.ApplyColorEnhancements(b,
          colorMods.red, colorMods.green, colorMods.blue,
          colorMods.cred, colorMods.cgreen, colorMods.cblue,
          colorMods.bred, colorMods.bgreen, colorMods.bblue);
            Utilities.ApplySaturation(b, colorMods.saturation);
            Utilities.ApplySharpen(b, colorMods.sharpen);
            Utilities.ApplyGamma(b, colorMods.gred, colorMods.ggreen, colorMods.gblue);
            imgAdjusted.Source = Utilities.CreateBitmapSourceFromBitmap(b);
            b.Dispose();
            b = null;
        }

        /// <summary>
        /// Fills the border size list with enabled inputs only, and skips any size whose translated
        /// name comes back empty. Each item's Tag keeps the PSize that
        /// comboBorderSizes_SelectionChanged uses to look the input up again.
        /// </summary>
        private void PopulateBorderManagement()
        {
            if (InputManager.Instance.Count == 0)
            {
                InputManager.Instance.Initialize();
            }

            foreach (var ib in InputManager.Instance.Values)
            {
                if (ib.Enabled == true)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    string inputName = UIConverter.Instance.GetString("PrintSizes", ib.PrintSize.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo);
                    if (inputName != "")
                    {
                        cbi.Content = inputName;
                        cbi.Tag = ib.PrintSize;
                        comboBorderSizes.Items.Add(cbi);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the border list of one input from ./Borders/&lt;hot folder name&gt;/borders.xml
        /// and rebuilds borderPanel. The old bars first lose this window's handlers, image sources
        /// and border references; then the panel is cleared and one BorderBar is created for each
        /// loaded border.
        /// </summary>
        private void LoadBorders(InputItem input)
        {
            _border_inputSize = input.HotFolder.Name;
            FileInfo fi = new FileInfo(@"./Borders/" + input.HotFolder.Name + "/borders.xml");
            _BorderList.Load(fi, input.PrintSize);

            for (int i = 0; i < borderPanel.Children.Count; i++)
            {
                // Each child is taken as a BorderBar, since this method is the only code shown
                // that adds to borderPanel.
                BorderBar bb = borderPanel.Children[i] as BorderBar;
                bb.btnDelete.Click -= new RoutedEventHandler(btnDelete_Click);
                bb.btnEdit.Click -= new RoutedEventHandler(btnEdit_Click);
                bb.checkIsEnabled.Checked -= new RoutedEventHandler(checkIsEnabled_Checked);
                bb.checkIsEnabled.Unchecked -= new RoutedEventHandler(checkIsEnabled_Unchecked);
                bb.vimage.Source = null;
                bb.himage.Source = null;
                bb.bp = null;
            }
            borderPanel.Children.Clear();

            for (int i = 0; i < _BorderList.Count; i++)
            {
                BorderBar bb = new BorderBar();

                bb.vimage.Source = MediaControl.MediaTools.CreateImage(MediaControl.MediaTools.LoadImageData(_BorderList[i].Vertical.File.FullName), 100, 0);
                bb.himage.Source = MediaControl.MediaTools.CreateImage(MediaControl.MediaTools.LoadImageData(_BorderList[i].Horizontal.File.FullName), 100, 0);

                // IsChecked is set before the Checked and Unchecked handlers are attached, so
                // filling the panel does not trigger saves or a BorderManager reload.
                bb.checkIsEnabled.IsChecked = _BorderList[i].enabled;
                bb.checkIsEnabled.Content = _BorderList[i].EnabledText;
                bb.borderName.Text = _BorderList[i].name;
                bb.btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
                bb.btnEdit.Click += new RoutedEventHandler(btnEdit_Click);
                bb.checkIsEnabled.Checked += new RoutedEventHandler(checkIsEnabled_Checked);
                bb.checkIsEnabled.Unchecked += new RoutedEventHandler(checkIsEnabled_Unchecked);
                // bp links the bar to its border; the enable, edit and delete handlers reach the
                // border through it.
                bb.bp = _BorderList[i];

                borderPanel.Children.Add(bb);
            }
        }

        private void SaveBorders()
        {
            if (_BorderList != null)
            {
                _BorderList.Save();
            }
        }

        /// <summary>
        /// Looks up the input by the PSize stored in the item's Tag, loads its borders and shows
        /// the import button.
        /// </summary>
        private void comboBorderSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbi = (ComboBoxItem)comboBorderSizes.SelectedItem;
            _border_selectedInput = InputManager.Instance[(PSize)cbi.Tag];
            LoadBorders(_border_selectedInput);
            btnImport.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Opens the import dialog for a new border, with no existing border passed in. The new
        /// border is added and saved only when the dialog returns true; the panel and BorderManager
        /// are refreshed in either case.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            if (comboBorderSizes.SelectedIndex < 0) { return; }
            dBorderImport b = new dBorderImport(_border_selectedInput, _border_inputSize, null);
            b.Width = Width;
            b.Height = Height;
            b.Owner = this;
            if ((bool)b.ShowDialog() == true)
            {
                _BorderList.Add(b.BorderParent);
                _BorderList.Save();
            }
            LoadBorders(_border_selectedInput);
            BorderManager.Instance.Reload();
        }

        /// <summary>
        /// Keeps at most one border of this size enabled: every other bar is cleared, then the
        /// clicked bar's border is enabled, the list is saved and BorderManager is reloaded.
        /// </summary>
        private void checkIsEnabled_Checked(object sender, RoutedEventArgs e)
        {
            BorderBar bb = null;
            // The bar is found by walking up from CheckBox to Grid to Border to BorderBar. This
            // depends on that nesting inside BorderBar.
            BorderBar me = (((sender as CheckBox).Parent as Grid).Parent as System.Windows.Controls.Border).Parent as BorderBar;
            // Clearing a bar that was checked raises its Unchecked handler, which also saves and
            // reloads. Bars that were already unchecked only get their enabled field cleared.
            for (int i = 0; i < borderPanel.Children.Count; i++)
            {
                bb = borderPanel.Children[i] as BorderBar;
                if (bb != me)
                {
                    bb.bp.enabled = false;
                    bb.checkIsEnabled.IsChecked = false;
                }
            }
            bb = (((sender as CheckBox).Parent as Grid).Parent as System.Windows.Controls.Border).Parent as BorderBar;
            bb.bp.enabled = true;
            SaveBorders();
            BorderManager.Instance.Reload();
            // Marks the routed event as handled, so it travels no further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Disables only this bar's border, then saves and reloads so BorderManager picks up the
        /// change.
        /// </summary>
        private void checkIsEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            BorderBar bb = (((sender as CheckBox).Parent as Grid).Parent as System.Windows.Controls.Border).Parent as BorderBar;
            bb.bp.enabled = false;
            SaveBorders();
            BorderManager.Instance.Reload();
        }

        /// <summary>
        /// Asks for confirmation with a translated message that has the border name filled in.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            BorderBar bb = (((sender as Button).Parent as Grid).Parent as System.Windows.Controls.Border).Parent as BorderBar;
            MessageBoxResult mbr = MessageBox.Show(
                String.Format(UIConverter.Instance.GetString("BORDER_MGMT", "DeleteMSG", SupportedLangs.Instance.SelectedLang.CultureInfo), bb.bp.name),
                UIConverter.Instance.GetString("BORDER_MGMT", "DeleteTitle", SupportedLangs.Instance.SelectedLang.CultureInfo),
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (mbr == MessageBoxResult.Yes)
            {
                // The border leaves _BorderList first, then its whole folder is deleted
                // recursively. The bar leaves the panel only if that deletion succeeds, while the
                // list is saved and reloaded in either case.
                _BorderList.Remove(bb.bp);
                try
                {
                    System.IO.Directory.Delete(bb.bp.RootDir.FullName, true);
                    borderPanel.Children.Remove(bb);
                }
                catch (Exception ex)
                {
                    log.Error("Delete Failed: {0}", ex.Message);
                }
                SaveBorders();
                BorderManager.Instance.Reload();
            }
        }

        /// <summary>
        /// Opens the import dialog on the existing border so it is edited in place. The list is
        /// saved only when the dialog returns true, BorderManager is reloaded in both cases, and
        /// the panel is not rebuilt here.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            BorderBar bb = (((sender as Button).Parent as Grid).Parent as System.Windows.Controls.Border).Parent as BorderBar;
            dBorderImport b = new dBorderImport(_border_selectedInput, _border_inputSize, bb.bp);
            b.Width = Width;
            b.Height = Height;
            b.Owner = this;
            if ((bool)b.ShowDialog() == true)
            {
                SaveBorders();
            }
            BorderManager.Instance.Reload();
        }

        private void btnrx1icm_Click(object sender, RoutedEventArgs e)
        {
            ReplaceICM(PrinterTypes.RX);
        }

        /// <summary>
        /// The input-profile button passes PrinterTypes.None, which ReplaceICM maps to input.icm.
        /// </summary>
        private void btninputicm_Click(object sender, RoutedEventArgs e)
        {
            ReplaceICM(PrinterTypes.None);
        }

        private void btnds80icm_Click(object sender, RoutedEventArgs e)
        {
            ReplaceICM(PrinterTypes.DS80);
        }

        private void btnds40icm_Click(object sender, RoutedEventArgs e)
        {
            ReplaceICM(PrinterTypes.DS40);
        }

        /// <summary>
        /// Lets the user pick one .icm file and copies it over the profile for the given printer
        /// type in ./DLL/ICM/default, with PrinterTypes.None meaning input.icm. The dialog title
        /// shows "Input" for None and the enum name for any other type.
        /// </summary>
        private void ReplaceICM(PrinterTypes pt)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "ICM Files : " + (pt == PrinterTypes.None ? "Input" : pt.ToString());
            ofd.Multiselect = false;
            ofd.Filter = "ICM|*.icm";
            ofd.DefaultExt = ".icm";

            if (ofd.ShowDialog() == true)
            {
                string selectedICM = ofd.FileName;
                string assignedICM = @"./DLL/ICM/default/" + (pt == PrinterTypes.None ? "input.icm" : ICMHelper.DefaultIcmFileName(pt));

                // A file picked from any folder named default is ignored, in either separator
                // style and any letter case, so the target folder cannot be used as a source.
                if (!selectedICM.ToLower().Contains("\\default\\") && !selectedICM.ToLower().Contains("/default/"))
                {
                    // File.Copy without overwrite fails when the target exists, so an existing
                    // profile is deleted first. If the picked file does not exist, nothing
                    // changes.
                    if (File.Exists(assignedICM) && File.Exists(selectedICM))
                    {
                        File.Delete(assignedICM);
                        File.Copy(selectedICM, assignedICM);
                    }
                    else if (File.Exists(selectedICM))
                    {
                        File.Copy(selectedICM, assignedICM);
                    }
                }

            }
        }

        /// <summary>
        /// Restores the RX, DS40, DS80, DS620 and input profiles from ./DLL/ICM/backup into
        /// ./DLL/ICM/default. For each one, the current file is deleted before copying because
        /// File.Copy does not overwrite, and when a backup is missing, the current profile is left
        /// as it is.
        /// </summary>
        private void bResetICMS_Click(object sender, RoutedEventArgs e)
        {
            string backupICM = @"./DLL/ICM//backup/" + ICMHelper.DefaultIcmFileName(PrinterTypes.RX);
            string useICM = @"./DLL/ICM//default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.RX);
            if (File.Exists(useICM) && File.Exists(backupICM))
            {
                File.Delete(useICM);
                File.Copy(backupICM, useICM);
            }
            else if (File.Exists(backupICM))
            {
                File.Copy(backupICM, useICM);
            }


            backupICM = @"./DLL/ICM//backup/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS40);
            useICM = @"./DLL/ICM//default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS40);

            if (File.Exists(useICM) && File.Exists(backupICM))
            {
                File.Delete(useICM);
                File.Copy(backupICM, useICM);
            }
            else if (File.Exists(backupICM))
            {
                File.Copy(backupICM, useICM);
            }

            backupICM = @"./DLL/ICM//backup/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS80);
            useICM = @"./DLL/ICM//default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS80);

            if (File.Exists(useICM) && File.Exists(backupICM))
            {
                File.Delete(useICM);
                File.Copy(backupICM, useICM);
            }
            else if (File.Exists(backupICM))
            {
                File.Copy(backupICM, useICM);
            }

            backupICM = @"./DLL/ICM//backup/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS620);
            useICM = @"./DLL/ICM//default/" + ICMHelper.DefaultIcmFileName(PrinterTypes.DS620);

            if (File.Exists(useICM) && File.Exists(backupICM))
            {
                File.Delete(useICM);
                File.Copy(backupICM, useICM);
            }
            else if (File.Exists(backupICM))
            {
                File.Copy(backupICM, useICM);
            }

            backupICM = @"./DLL/ICM//backup/input.icm";
            useICM = @"./DLL/ICM//default/input.icm";
            if (File.Exists(useICM) && File.Exists(backupICM))
            {
                File.Delete(useICM);
                File.Copy(backupICM, useICM);
            }
            else if (File.Exists(backupICM))
            {
                File.Copy(backupICM, useICM);
            }
        }

        /// <summary>
        /// Returns every colour setting to neutral values (offsets, contrast and brightness 0,
        /// gamma 1 on each channel, saturation 1.0 and sharpen 0) and saves them at once, without
        /// waiting for the save button.
        /// </summary>
        private void bResetColors_Click(object sender, RoutedEventArgs e)
        {
            colorMods.bblue = colorMods.blue = colorMods.cblue = 0;
            colorMods.gblue = 1;

            colorMods.bgreen = colorMods.green = colorMods.cgreen = 0;
            colorMods.ggreen = 1;

            colorMods.bred = colorMods.red = colorMods.cred = 0;
            colorMods.gred = 1;

            colorMods.saturation = 1.0f;
            colorMods.sharpen = 0.0f;

            colorMods.Save();

            // RGB is selected, so the branch below shows the RGB offsets, which are now 0.
            cbColorOption.SelectedIndex = 3; // RGB
            if (cbColorOption.SelectedIndex != 0)
            {
                sliderB.Value = colorMods.blue;
                sliderR.Value = colorMods.red;
                sliderG.Value = colorMods.green;
            }
            else if (cbColorOption.SelectedIndex == 0) //Gamma
            {
                sliderB.Value = colorMods.gblue;
                sliderR.Value = colorMods.gred;
                sliderG.Value = colorMods.ggreen;
            }

            // 100 is the slider form of a saturation of 1.0, and a sharpen of 0 is 0 in either
            // form.
            sliderChroma.Value = 100;
            sliderSharpen.Value = colorMods.sharpen;
            UpdateColorPreview();
        }

        /// <summary>
        /// The server, port and user fields are editable only while online logging is on.
        /// </summary>
        private void tbOnlineLogging_Checked(object sender, RoutedEventArgs e)
        {
            tbOnlineLogging.Content = (bool)tbOnlineLogging.IsChecked == true ? "On" : "Off";
            tbServerIP.IsEnabled = true;
            tbServerPort.IsEnabled = true;
            tbUserID.IsEnabled = true;
        }

        private void tbOnlineLogging_Unchecked(object sender, RoutedEventArgs e)
        {
            tbOnlineLogging.Content = (bool)tbOnlineLogging.IsChecked == true ? "On" : "Off";
            tbServerIP.IsEnabled = false;
            tbServerPort.IsEnabled = false;
            tbUserID.IsEnabled = false;
        }

        /// <summary>
        /// Writes the online-logging fields and saves all settings. ValidateValues checks the copy
        /// count and the paper-minimum boxes, so those must hold whole numbers before anything here
        /// is saved.
        /// </summary>
        private void btnOnlineLogging_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateValues() == true)
            {
                Settings.Instance.SetBool("UseOnlineLogging", (bool)tbOnlineLogging.IsChecked);
                Settings.Instance.SetString("ServerIPAddress", tbServerIP.Text);
                Settings.Instance.SetString("ServerPortNumber", tbServerPort.Text);
                Settings.Instance.SetString("UserKey1", tbUserID.Text);
                //allow for generation of unique key without restarting app
                if (Settings.Instance.GetString("UserKey2") == "5000")
                {
                    // Whole seconds since midnight, rounded: at 13:30:15 the key becomes 48615.
                    // After the replacement the check no longer matches, so the key stays fixed.
                    Settings.Instance.SetString("UserKey2", Convert.ToInt32(DateTime.Now.TimeOfDay.TotalSeconds).ToString());
                }
                Settings.Instance.Save();
            }
        }

        /// <summary>
        /// Returns true only when the copy count and both paper-minimum boxes are non-empty and
        /// parse as Int32. A value like "12a", or one outside the Int32 range, makes
        /// Convert.ToInt32 throw, which is caught and turned into false. The parsed numbers are
        /// discarded.
        /// </summary>
        private bool ValidateValues()
        {
            bool ret = true;

            try
            {
                if (tbPrintCount.Text.Length == 0 || tbMinPaperForError.Text.Length == 0 || tbMinPaperForWarning.Text.Length == 0)
                {
                    ret = false;
                }
                Convert.ToInt32(tbPrintCount.Text);
                Convert.ToInt32(tbMinPaperForError.Text);
                Convert.ToInt32(tbMinPaperForWarning.Text);
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Lets a typed character through only when Char.IsNumber accepts it, so signs, spaces and
        /// decimal points are rejected as they are typed; Handled set to true stops the text from
        /// reaching the box.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Char inputChar = Convert.ToChar(e.Text);
            if (Char.IsNumber(inputChar) == true)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Keeps the save button disabled while any numeric box fails ValidateValues.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            bSaveSettings.IsEnabled = ValidateValues();
        }

        /// <summary>
        /// Stores the position of the chosen control in printsizeStackPanel; sendtoprinterThread
        /// reads the hot folder from the control at that position.
        /// </summary>
        private void ps_PrintSizeSelectedEvent(PrintSizeControl psc)
        {
            PrintSizeIndex = printsizeStackPanel.Children.IndexOf(psc);
            btFindImage.IsEnabled = true;
        }

        /// <summary>
        /// Starts the copying on a worker thread, then releases the preview bitmap and closes the
        /// window through DialogResult. The wait overlay is shown and laid out first, so it appears
        /// before the work begins.
        /// </summary>
        private void bPrint_Click(object sender, RoutedEventArgs e)
        {
            bPrint.IsEnabled = false;
            PleaseWait.Visibility = System.Windows.Visibility.Visible;
            PleaseWait.UpdateLayout();
            Thread t = new Thread(new ParameterizedThreadStart(sendtoprinterThread));
            t.Start();
            ColorTestBitmap.Dispose();
            ColorTestBitmap = null;
            DialogResult = true;
        }

        /// <summary>
        /// The worker only hands the delegate to the Dispatcher at Render priority, and Invoke
        /// blocks until the delegate finishes. The file copying therefore runs on the UI thread,
        /// where it can read the panels.
        /// </summary>
        private void sendtoprinterThread(object obj)
        {
            UpdateScreenDel updatescreen = new UpdateScreenDel(delegate ()
                    {
                        // Whole seconds since midnight, truncated, shared by every file of one
                        // batch; at 12:30:00 it is 45000.
                        int seconds = (int)((DateTime.Now.TimeOfDay.TotalSeconds));
                        // The hot folder text is lowercased, so the size tokens below match in any
                        // letter case; the lowercased string is also the destination prefix.
                        string hotfolder = ((PrintSizeControl)printsizeStackPanel.Children[PrintSizeIndex]).hotfolder;
                        hotfolder = hotfolder.ToLower();
                        bool simulatefuji = false;

                        // The order number rises once per batch, not once per picture.
                        ordernumber++;

                        // Hot folders whose path contains one of these size tokens get the longer
                        // naming scheme, flagged by simulatefuji.
                        if (hotfolder.Contains("8x10d") ||
                            hotfolder.Contains("8x10_50d") ||
                            hotfolder.Contains("8x10_75d") ||
                            hotfolder.Contains("8x4x3d") ||
                            hotfolder.Contains("8x6x2d") ||
                            hotfolder.Contains("8x12d") ||
                            hotfolder.Contains("4x4x2x3d"))
                        {
                            simulatefuji = true;
                        }


                        // Pictures are taken from the thumbnail panel, not from filenames, so only
                        // pictures that produced a thumbnail are copied.
                        for (int i = 0; i < wpFilenames.Children.Count; i++)
                        {
                            string f = ((ThumbnailContainer)wpFilenames.Children[i]).filename;
                            // ext keeps the dot, for example ".jpg".
                            string ext = f.Substring(f.LastIndexOf('.'));
                            string dest = "";

                            if (simulatefuji == true)
                            {
                                // With seconds 45000, the second of three pictures and order 2,
                                // this gives Print45000_KID0001_P2_PO3_OID2.jpg, appended directly
                                // to the hot folder string.
                                dest = hotfolder + "Print" + seconds + "_KID0001_P" + (i + 1) + "_PO" + wpFilenames.Children.Count + "_OID" + ordernumber + ext;
                            }
                            else
                            {
                                // The first picture at 45000 seconds becomes Print_45000_0000.jpg;
                                // the index is padded to four digits.
                                dest = hotfolder + "Print_" + seconds + "_" + i.ToString("D4") + ext;
                            }

                            // When a file of that name already exists, it is kept and this copy is
                            // skipped.
                            if (!File.Exists(dest))
                            {
                                File.Copy(f, dest);
                            }
                        }

                        // Print and the overlay are restored at the end of the batch.
                        bPrint.IsEnabled = true;
                        PleaseWait.Visibility = System.Windows.Visibility.Collapsed;
                        PleaseWait.UpdateLayout();
                    });

            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, updatescreen);
            }
            catch (Exception ex)
            {
                log.Error("UpdateScreenDel: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the chosen pictures to filenames, skipping paths already there, and rebuilds the
        /// thumbnails on a worker thread behind the wait overlay. FilterIndex counts from 1, so 5
        /// preselects All Graphics Types.
        /// </summary>
        private void btFindImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "BMP|*.bmp|JPG|*.jpg;*.jpeg|PNG|*.png|TIFF|*.tif;*.tiff|All Graphics Types|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
            ofd.Multiselect = true;
            ofd.FilterIndex = 5;

            if (ofd.ShowDialog() == true)
            {
                for (int i = 0; i < ofd.FileNames.Length; i++)
                {
                    if (!filenames.Contains(ofd.FileNames[i]))
                    {
                        filenames.Add(ofd.FileNames[i]);
                    }
                }

                PleaseWait.Visibility = System.Windows.Visibility.Visible;
                PleaseWait.UpdateLayout();

                Thread t = new Thread(new ThreadStart(PopulateThumbs));
                t.Start();

            }

        }

        /// <summary>
        /// As in sendtoprinterThread, the worker only forwards the delegate to the Dispatcher,
        /// which rebuilds the whole thumbnail panel from filenames on the UI thread. Each
        /// ThumbnailContainer keeps its file path, and the print step copies from that path. Print
        /// is enabled as soon as the list holds at least one path.
        /// </summary>
        private void PopulateThumbs()
        {
            UpdateScreenDel updatescreen = new UpdateScreenDel(delegate ()
                    {
                        wpFilenames.Children.Clear();

                        if (filenames.Count > 0)
                        {
                            for (int i = 0; i < filenames.Count; i++)
                            {
                                try
                                {
                                    ThumbnailContainer tc = new ThumbnailContainer();
                                    tc.thumb.Source = MediaControl.MediaTools.CreateImage(MediaControl.MediaTools.LoadImageData(filenames[i]), 100, 0);
                                    tc.filename = filenames[i];
                                    tc.AllowDrop = true;
                                    wpFilenames.Children.Add(tc);
                                }
                                catch (Exception ex)
                                {
                                    // A picture that can't be decoded gets no thumbnail, so it is
                                    // not printed; the others are listed and the overlay closes.
                                    log.Error("PopulateThumbs: " + filenames[i] + ": " + ex.Message);
                                }
                            }
                            bPrint.IsEnabled = true;
                        }

                        PleaseWait.Visibility = System.Windows.Visibility.Collapsed;
                        PleaseWait.UpdateLayout();
                    });

            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, updatescreen);
            }
            catch (Exception ex)
            {
                log.Error("UpdateScreenDel: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the link's absolute URI through Process.Start and marks the event handled, so the
        /// window does not navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessStartInfo proc = new ProcessStartInfo(e.Uri.AbsoluteUri);
            System.Diagnostics.Process.Start(proc);
            e.Handled = true;
        }

        /// <summary>
        /// Works like the other profile buttons, here for the DS620 profile.
        /// </summary>
        private void btnds620icm_Click(object sender, RoutedEventArgs e)
        {
            ReplaceICM(PrinterTypes.DS620);
        }
    }
}
