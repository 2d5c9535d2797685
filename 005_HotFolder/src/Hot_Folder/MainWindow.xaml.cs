/*
 * Runs the main window of a hot-folder print service. The constructor loads settings, connects a
 * MySQL status logger when online logging is on, localises the labels and discovers printers
 * through PrinterSpool; when printers are found it creates an OrderProcessor and builds one
 * PrinterPanel per printer. When discovery fails and no unsupported printer was reported, a
 * background thread retries every three seconds. Once panels exist, a status thread wakes each
 * second, refreshes the panels on the UI thread, writes a JSON status file every tenth tick and
 * sends printers to MySQL every sixtieth tick. PrinterList is shared by all these threads, and its
 * indexes must match printersStackPanel.Children and each panel's ID; clearing _keepGoing in
 * Closing ends both loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Hot_Folder.Classes.MySQL;
using HotFolderPrint.UI;
using HotFolderPrints.Commons;
using TorteNia.Classes.Converters;
using TorteNia.Classes.Langs;
using TorteNia.Classes.OrderProcessing;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using NLog;

namespace Hot_Folder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parameterless callback that background threads pass to Dispatcher.Invoke so their UI
        /// work runs on the window's thread.
        /// </summary>
        private delegate void UpdateScreenDel();
        private Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set inside the unsupported-printer handler during the first discovery. Because
        /// Dispatcher.Invoke blocks until the dialog closes, the flag is already set when the
        /// constructor decides whether to start polling.
        /// </summary>
        private bool _unsupported = false;
        /// <summary>
        /// Loop condition for both the polling thread and the status thread. It is cleared only in
        /// MainWindow_Closing, and each loop sees the change after its current sleep.
        /// </summary>
        private bool _keepGoing = true;
        /// <summary>
        /// Stays null until at least one printer is found, so the Start, Stop and Closing handlers
        /// all check for null before using it.
        /// </summary>
        private OrderProcessor processor;
        /// <summary>
        /// Background thread created and started by PopulatePrinterData; it runs
        /// UpdatePrinterStatusThread until _keepGoing is cleared.
        /// </summary>
        private Thread UpdatePrinterStatus;
        #region lists
        /// <summary>
        /// Working copy of the discovered printers. Each position is also the panel's ID and its
        /// index in printersStackPanel.Children, so entries must not be reordered or removed while
        /// panels exist.
        /// </summary>
        private List<PrinterInfo> PrinterList = new List<PrinterInfo>();
        #endregion
        #region colors
        /// <summary>
        /// Filled from window resources in the constructor, with fixed fallback colours when a
        /// lookup fails.
        /// </summary>
        private SolidColorBrush printerStatusOk;
        private SolidColorBrush printerStatusWarning;
        private SolidColorBrush printerStatusError;
        private SolidColorBrush printerStatusPrintting;
        /// <summary>
        /// Remaining-media thresholds, read from Settings in the constructor and again after
        /// AdminWindow closes. With 1 and 21: 0 sheets gives the error colour, 20 gives the warning
        /// colour, and 21 or more gives OK.
        /// </summary>
        private int paperMinForError = 1;
        private int paperMinForWarning = 21;

        private bool useOnlineLogging = false; // Do we log printer status to data,base
        /// <summary>
        /// Created and connected only when UseOnlineLogging is true. Otherwise it stays null and is
        /// handed to the processor as null.
        /// </summary>
        private PrinterStatusMySql psMySql; // Used to log printer status

        /// <summary>
        /// Index into PrinterList of the printer whose details are shown, or -1 before any panel is
        /// clicked. The status thread refreshes the detail rows only for this index.
        /// </summary>
        private int SelectedStatusPrinter = -1;
        #endregion
        public MainWindow()
        {
            InitializeComponent();
            // Must run before any Settings.Instance.GetBool or GetInt call below.
            Settings.Instance.Initialize();
            useOnlineLogging = Settings.Instance.GetBool("UseOnlineLogging");
            if (useOnlineLogging)
            {
                psMySql = new PrinterStatusMySql();
                psMySql.Connect();
            }
            paperMinForError = Settings.Instance.GetInt("PaperMinForError");
            paperMinForWarning = Settings.Instance.GetInt("PaperMinForWarning");

            // Stays hidden until a printer panel is clicked; btnCloseInfo_Click hides it again.
            gPrinterInfo.Visibility = Visibility.Collapsed;

            // Each detail row's key label is looked up in the PRINTER_INFO section for the
            // selected culture. The value labels are filled later by the click handler and the
            // status thread.
            sp1.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "Printer",
                                                            SupportedLangs.Instance.SelectedLang.CultureInfo);
            sp2.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "Status",
                                                            SupportedLangs.Instance.SelectedLang.CultureInfo);
            sp3.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "Sheets",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp4.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "SerialNumber",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp5.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "Firmware",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp6.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "CVD",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp7.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "MediaType",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp8.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "LifeCounter",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp9.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "HeadTemp",
                                                            SupportedLangs.Instance.SelectedLang.
                                                                CultureInfo);
            sp10.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "Humidity",
                                                             SupportedLangs.Instance.SelectedLang.
                                                                 CultureInfo);
            sp11.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "MatCounter",
                                                             SupportedLangs.Instance.SelectedLang.
                                                                 CultureInfo);
            sp12.lbKey.Text = UIConverter.Instance.GetString("PRINTER_INFO", "ICMFile", SupportedLangs.Instance.SelectedLang.CultureInfo);
            lbPrinters.Text = UIConverter.Instance.GetString("MAIN_WINDOW", "Printers",
                                                                SupportedLangs.Instance.SelectedLang.
                                                                    CultureInfo);
            lbPrinterStatus.Text = UIConverter.Instance.GetString("MAIN_WINDOW", "PrinterStatus",
                                                                SupportedLangs.Instance.SelectedLang.
                                                                    CultureInfo);
            // The status grid and its heading appear on a panel click; the printer list heading
            // appears in PopulatePrinterData.
            printerStatusPanelGrid.Visibility = Visibility.Collapsed;
            lbPrinterStatus.Visibility = Visibility.Collapsed;
            lbPrinters.Visibility = Visibility.Collapsed;
            // If any of the four resources is missing or is not a SolidColorBrush, FindResource or
            // the cast throws. All four then fall back to fixed colours, including any that had
            // already loaded.
            try
            {
                printerStatusOk = (SolidColorBrush)FindResource("printerStatusOk");
                printerStatusWarning = (SolidColorBrush)FindResource("printerStatusWarning");
                printerStatusError = (SolidColorBrush)FindResource("printerStatusError");
                printerStatusPrintting = (SolidColorBrush)FindResource("printerStatusPrintting");
            }
            catch
            {
                printerStatusOk = new SolidColorBrush(Colors.LightGreen);
                printerStatusWarning = new SolidColorBrush(Colors.Yellow);
                printerStatusError = new SolidColorBrush(Colors.Red);
                printerStatusPrintting = new SolidColorBrush(Colors.Green);
            }
            #region height/width adjustments
            // Grows the window to half the work-area width and keeps its aspect ratio, but never
            // shrinks it. Example: an 800x600 window on a 1920-wide work area gives w = 960 and h
            // = 720; on a 1280-wide area w = 640 is below 800, so the size stays.
            double aspectRatio = Height / Width;
            double w = SystemParameters.WorkArea.Width * 0.50;
            double h = w * aspectRatio;
            if (w > Width)
            {
                Width = w;
                Height = h;
            }
            #endregion
            #region get printers
            // Handler for PrinterSpool's unsupported-printer event. It marshals a modal dialog to
            // the UI thread through Dispatcher.Invoke, which waits until the dialog closes, and it
            // logs rather than rethrows any failure.
            PrinterSpool.UnsupportedPrinterFound foundDelegate =
                () =>
                {
                    UpdateScreenDel updater = () =>
                    {
                        _unsupported = true;
                        dUnsupportedPrinter ups = new dUnsupportedPrinter();
                        ups.ShowDialog();
                    };
                    try
                    {
                        Dispatcher.Invoke(DispatcherPriority.Render, updater);
                    }
                    catch (Exception e)
                    {
                        log.Error("UpdateScreenDel: {0}", e.Message);
                    }
                };
            // Subscribed only around the first PopulatePrinters call and removed after it. Later
            // calls from PollForPrinters therefore never show the dialog or set _unsupported.
            PrinterSpool.Instance.UnSupportedPrinterEvent += foundDelegate;
            // On success the printers are copied into PrinterList. The processor is created only
            // if the copy holds at least one printer.
            if (PrinterSpool.Instance.PopulatePrinters())
            {
                foreach (PrinterInfo pi in PrinterSpool.Instance.Printers)
                {
                    PrinterList.Add(pi);
                }

                if (PrinterSpool.Instance.Printers.Length > 0)
                {
                    // The processor receives psMySql after Initialize; it is null when online
                    // logging is off.
                    processor = new OrderProcessor();
                    processor.Initialize();
                    processor.mySql = psMySql; // For logging purpose
                    tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "Running",
                                                                   SupportedLangs.Instance.SelectedLang
                                                                                 .CultureInfo);
                    // Running state: only Stop is enabled, which matches the toggling done by
                    // bStart_Click and bStop_Click.
                    bStart.IsEnabled = false;
                    bStop.IsEnabled = true;
                }
                else
                {
                    tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "NoPrinter",
                                                                   SupportedLangs.Instance.SelectedLang
                                                                                 .CultureInfo);
                    bStart.IsEnabled = false;
                    bStop.IsEnabled = false;
                }
                // PopulatePrinterData runs even when the list is empty. It then builds no panels
                // but still starts the status thread.
                log.Info("{0} printers found", PrinterList.Count);
                PopulatePrinterData();
            }
            else
            {
                tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "NoPrinter",
                                                               SupportedLangs.Instance.SelectedLang
                                                                             .CultureInfo);
                bStart.IsEnabled = false;
                bStop.IsEnabled = false;
                // Polling starts only when discovery failed and no unsupported printer was
                // reported during it.
                if (!_unsupported) new Thread(PollForPrinters).Start();
            }
            PrinterSpool.Instance.UnSupportedPrinterEvent -= foundDelegate;
            #endregion
            // The minimised start is applied before StateChanged is subscribed, so it does not
            // trigger the resize and re-centring handler.
            Closing += MainWindow_Closing;
            if (Settings.Instance.GetBool("StartMinimized"))
                WindowState = WindowState.Minimized;
            StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// When the window returns to Normal, applies the same grow-only sizing as the constructor
        /// and centres the window in the work area. Example: a 1920x1040 area and a 960x720 window
        /// give Top = 520 - 360 = 160 and Left = 960 - 480 = 480.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                #region height/width adjustments
                double aspectRatio = Height / Width;
                Rect r = SystemParameters.WorkArea;
                double w = r.Width * 0.50;
                double h = w * aspectRatio;
                if (w > Width)
                {
                    Width = w;
                    Height = h;
                }
                #endregion
                Top = SystemParameters.WorkArea.Height * 0.50 - Height * 0.50;
                Left = SystemParameters.WorkArea.Width * 0.50 - Width * 0.50;
            }
        }

        /// <summary>
        /// Runs on its own thread and retries discovery every three seconds. The sleep comes first,
        /// so the first retry happens three seconds after start, and a close is noticed within one
        /// sleep. The loop ends once PrinterList holds a printer or _keepGoing is false.
        /// </summary>
        private void PollForPrinters()
        {
            log.Info("Polling for printers started");

            UpdateScreenDel updater = null;
            do
            {
                Thread.Sleep(3000);
                if (PrinterSpool.Instance.PopulatePrinters())
                {
                    // PrinterList is filled from this background thread; the UI reads it only
                    // inside the updater invoked below.
                    foreach (PrinterInfo pi in PrinterSpool.Instance.Printers)
                    {
                        PrinterList.Add(pi);
                    }

                    if (PrinterSpool.Instance.Printers.Length > 0)
                    {
                        // Printers found late get their panels and status thread through the
                        // updater below, on the UI thread.
                        processor = new OrderProcessor();
                        processor.Initialize();

                        processor.mySql = psMySql; // For logging purpose
                    }

                    log.Info("{0} printers found", PrinterList.Count);

                    // The updater is built once and reused. It reads
                    // PrinterSpool.Instance.Printers each time it runs, so it reflects the latest
                    // discovery.
                    if (updater == null)
                        updater = () =>
                        {
                            // Runs on the UI thread. With printers present it shows the running
                            // state, builds the panels and starts the status thread through
                            // PopulatePrinterData.
                            if (PrinterSpool.Instance.Printers.Length > 0)
                            {
                                tbStatus.Text = UIConverter.Instance.GetString(
                                    "PROC_STATUS", "Running",
                                    SupportedLangs.Instance.SelectedLang.CultureInfo);
                                bStart.IsEnabled = false;
                                bStop.IsEnabled = true;
                                PopulatePrinterData();
                            }
                            else
                            {
                                tbStatus.Text = UIConverter.Instance.GetString(
                                    "PROC_STATUS", "NoPrinter",
                                    SupportedLangs.Instance.SelectedLang.CultureInfo);
                                bStart.IsEnabled = false;
                                bStop.IsEnabled = false;
                            }
                        };
                    try
                    {
                        // Invoke blocks this thread until the updater finishes. A failure is
                        // logged and the loop goes on checking its condition.
                        Dispatcher.Invoke(DispatcherPriority.Render, updater);
                    }
                    catch (Exception e)
                    {
                        log.Error("UpdateScreenDel: {0}", e.Message);
                    }
                }
            } while (PrinterList.Count == 0 && _keepGoing);
        }

        /// <summary>
        /// Pauses order processing but leaves the status thread running, so the panels keep
        /// updating. With no processor, only the buttons and the status text change.
        /// </summary>
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            bStart.IsEnabled = true;
            bStop.IsEnabled = false;
            if (processor != null)
                processor.Pause();
            tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "Paused",
                                                           SupportedLangs.Instance.SelectedLang
                                                                         .CultureInfo);
        }

        /// <summary>
        /// Resumes the processor paused by bStop_Click and swaps the enabled buttons back.
        /// </summary>
        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            bStart.IsEnabled = false;
            bStop.IsEnabled = true;
            if (processor != null)
                processor.Start();
            tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "Running",
                                                           SupportedLangs.Instance.SelectedLang
                                                                         .CultureInfo);
        }

        /// <summary>
        /// Must run on the UI thread. It adds one panel per PrinterList entry with ID equal to the
        /// index, which links clicks and status updates back to the right printer, and then starts
        /// a new status thread. Each call appends panels and starts another thread.
        /// </summary>
        private void PopulatePrinterData()
        {
            lbPrinters.Visibility = Visibility.Visible;
            for (int index = 0; index < PrinterList.Count; index++)
            {
                PrinterPanel pp = new PrinterPanel();
                pp.lbPrinterName.Text = PrinterList[index].Name;
                // The size text comes from the Media_Types_Size section, keyed by the PaperType
                // enum name.
                pp.lbPrinterSize.Text = MediaTypeConverter.Instance.GetString("Media_Types_Size",
                                                                              PrinterList[index]
                                                                                  .PaperType.ToString
                                                                                  (),
                                                                              SupportedLangs.
                                                                                  Instance.
                                                                                  SelectedLang.
                                                                                  CultureInfo);
                pp.lbPrinterPaperCount.Text = "" + PrinterList[index].RemainingMedia;
                // Clicking a panel selects that printer for the detail grid through its ID.
                pp.PreviewMouseUp += pp_PreviewMouseUp;
                pp.ID = index;
                printersStackPanel.Children.Add(pp);
            }

            UpdatePrinterStatus = new Thread(UpdatePrinterStatusThread);
            UpdatePrinterStatus.Start();
        }

        /// <summary>
        /// Started with Thread.Start() and no argument, so obj is null. Each loop pass sleeps one
        /// second; the time spent in Invoke makes every tick slightly longer than a second.
        /// </summary>
        private void UpdatePrinterStatusThread(object obj)
        {
            // Tick counters. counter reaches 10 on the tenth pass, triggers the status file and
            // resets; netLogCounter reaches 60 on the sixtieth pass, triggers the MySQL update and
            // resets.
            int counter = 0;
            int netLogCounter = 0;
            #region update counters
            UpdateScreenDel counterUpdater = null;
            UpdateScreenDel screenUpdater = null;
            while (_keepGoing)
            {
                Thread.Sleep(1000);

                netLogCounter++;
                counter++;
                if (counter == 10) // Write the printer status file every 10 seconds
                {
                    counter = 0;
                    // The lambda is created once and reused on every tenth tick.
                    if (counterUpdater == null)
                        counterUpdater = () =>
                        {
                            BuildStatusFile();
                        };
                    try
                    {
                        // BuildStatusFile runs on the UI thread because it reads
                        // printersStackPanel.Children, which belongs to that thread.
                        Dispatcher.Invoke(DispatcherPriority.Render, counterUpdater);
                    }
                    catch (Exception e)
                    {
                        log.Error("UpdateScreenDel: {0}", e.Message);
                    }
                }

                #region log status to network database
                // The MySQL updates run directly on this background thread, not through the
                // dispatcher, so a slow call delays that tick's screen refresh.
                if (netLogCounter == 60) // Send to mysql every 60 seconds
                {
                    netLogCounter = 0;
                    if (useOnlineLogging)
                        for (int index = 0; index < PrinterList.Count; index++)
                        {
                            // psMySql is non-null here because useOnlineLogging is set only in the
                            // constructor, which creates psMySql whenever the setting is true.
                            psMySql.UpdatePrinter(PrinterList[index]);
                        }
                }
                #endregion
                // This updater is built once and invoked on every tick, so panel texts and colours
                // refresh about once a second.
                if (screenUpdater == null)
                    screenUpdater = () =>
                    {
                        for (int index = 0; index < PrinterList.Count; index++)
                        {
                            // The loop index is used both as the child index and as the
                            // PrinterList index. The as cast yields null for a child that is not a
                            // PrinterPanel, and that printer is then skipped.
                            PrinterPanel pp = printersStackPanel.Children[index] as PrinterPanel;
                            if (pp != null)
                            {
                                // The detail rows are refreshed only for the selected printer
                                // while the status grid is visible. They get the same fields that
                                // pp_PreviewMouseUp fills on a click.
                                if (SelectedStatusPrinter == index && printerStatusPanelGrid.Visibility == Visibility.Visible)
                                {
                                    sp1.lbValue.Text = PrinterList[index].Name;
                                    sp2.lbValue.Text = DeviceStatusConverter.Instance.GetString("DEVICE_STATUS", PrinterList[index].Status.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo);
                                    sp3.lbValue.Text = "" + PrinterList[index].RemainingMedia;
                                    sp4.lbValue.
                                        Text = PrinterList[index].SerialNumber == null
                                                   ? ""
                                                   : PrinterList[index].SerialNumber;
                                    sp5.lbValue.
                                        Text = PrinterList[index].FirmwareVer == null
                                                   ? ""
                                                   : PrinterList[index].FirmwareVer;
                                    sp6.lbValue.
                                        Text = PrinterList[index].ColorDataVer == null
                                                   ? ""
                                                   : PrinterList[index].ColorDataVer;
                                    // Looks up the short media name and uses an empty string when
                                    // the lookup returns null; the lookup is done a second time
                                    // for the value itself.
                                    sp7.lbValue.
                                        Text = MediaTypeConverter.Instance.GetString("Media_Types_Short", PrinterList[index].PaperType.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo) == null
                                                   ? ""
                                                   : MediaTypeConverter.
                                                         Instance.
                                                         GetString("Media_Types_Short",
                                                                   PrinterList[index].
                                                                       PaperType.ToString(),
                                                                   SupportedLangs.
                                                                       Instance.
                                                                       SelectedLang.CultureInfo);
                                    sp8.lbValue.Text = "" + PrinterList[index].LifeCounter;
                                    // Head temperature and humidity are shown as integers through
                                    // Convert.ToInt32.
                                    sp9.lbValue.Text = "" + Convert.ToInt32(PrinterList[index].temp);
                                    sp10.lbValue.Text = "" + Convert.ToInt32(PrinterList[index].humidity);
                                    sp11.lbValue.Text = "" + (PrinterList[index].CounterM);
                                    sp12.lbValue.Text = TorteNia.Classes.Printers.Helpers.ICMHelper.GetICM(PrinterList[index]);
                                }
                                pp.lbPrinterPaperCount.Text = "" + PrinterList[index].RemainingMedia;
                                pp.lbPrinterStatus.
                                    Text = DeviceStatusConverter.Instance.GetString("DEVICE_STATUS",
                                                                                    PrinterList[
                                                                                        index]
                                                                                        .Status.
                                                                                        ToString(),
                                                                                    SupportedLangs
                                                                                        .Instance.
                                                                                        SelectedLang
                                                                                        .
                                                                                        CultureInfo);
                                // The paper count sets the base colour first. A status other than
                                // OK may override it in the switch below.
                                if (PrinterList[index].RemainingMedia < paperMinForError)
                                {
                                    pp.rectStatusColor.Fill = printerStatusError;
                                }
                                else if (PrinterList[index].RemainingMedia < paperMinForWarning)
                                {
                                    pp.rectStatusColor.Fill = printerStatusWarning;
                                }
                                else
                                {
                                    pp.rectStatusColor.Fill = printerStatusOk;
                                }

                                // Listed fault and offline states force the error colour, and
                                // NOBUFFER, MOTCOOLING and PRINTING use the printing colour. Any
                                // other non-OK status keeps the paper-based colour chosen above.
                                if (PrinterList[index].Status !=
                                    PrinterStatus.STATUS_OK)
                                {
                                    switch (PrinterList[index].Status)
                                    {
                                        case PrinterStatus.STATUS_UNKNOWN:
                                        case PrinterStatus.STATUS_NOSTATUS:
                                        case PrinterStatus.STATUS_PAPEROUT:
                                        case PrinterStatus.STATUS_RIBBONOUT:
                                        case PrinterStatus.STATUS_COVEROPEN:
                                        case PrinterStatus.STATUS_RIBBONERR:
                                        case PrinterStatus.STATUS_PAPERERR:
                                        case PrinterStatus.STATUS_PAPERJAM:
                                        case PrinterStatus.STATUS_SCRAPBOXERR:
                                        case PrinterStatus.STATUS_DATAERR:
                                        case PrinterStatus.STATUS_SYSTEMERR:
                                        case PrinterStatus.STATUS_HARDWAREERR:
                                        case PrinterStatus.STATUS_DUNITERROR:
                                        case PrinterStatus.STATUS_NOT_INITIALIZED:
                                        case PrinterStatus.STATUS_OFFLINE:
                                        case PrinterStatus.STATUS_DUNIT_SUPPLYJAM:
                                        case PrinterStatus.STATUS_DUNIT_PASSJAM:
                                        case PrinterStatus.STATUS_DUNIT_SHELLJAM:
                                        case PrinterStatus.STATUS_DUNIT_EJECTJAM:
                                        case PrinterStatus.STATUS_DUNIT_MOTORCAPSTAN:
                                        case PrinterStatus.STATUS_DUNIT_MOTORSHELL:
                                        case PrinterStatus.STATUS_DUNIT_PINCH:
                                        case PrinterStatus.STATUS_DUNIT_PASS_GUIDE:
                                        case PrinterStatus.STATUS_DUNIT_SKEW_GUIDE:
                                        case PrinterStatus.STATUS_DUNIT_SKEW_REJECT:
                                        case PrinterStatus.STATUS_DUNIT_SHELL_ROTATE:
                                        case PrinterStatus.STATUS_DUNIT_LEVER:
                                        case PrinterStatus.STATUS_DUNIT_CUTTER:
                                        case PrinterStatus.STATUS_DUNIT_TRAYOUT:
                                        case PrinterStatus.STATUS_DUNIT_COVER_OUT:
                                            pp.rectStatusColor.Fill = printerStatusError;
                                            break;
                                        case PrinterStatus.STATUS_NOBUFFER:
                                        case PrinterStatus.STATUS_MOTCOOLING:
                                        case PrinterStatus.STATUS_PRINTING:
                                            pp.rectStatusColor.Fill = printerStatusPrintting;
                                            break;
                                    }
                                }
                            }
                        }
                    };
                try
                {
                    // Blocks until the refresh has run on the UI thread. A failure is logged and
                    // the loop carries on at the next tick.
                    Dispatcher.Invoke(DispatcherPriority.Render, screenUpdater);
                }
                catch (Exception e)
                {
                    log.Error("UpdateScreenDel: {0}", e.Message);
                }
            }
            #endregion
        }

        /// <summary>
        /// Writes status of all printers to log
        /// </summary>
        private void BuildStatusFile()
        {

            // With no printers nothing is written, so an existing file keeps its earlier contents.
            if (PrinterList.Count < 1)
                return;
            try
            {
                // JSON is built by hand. Every value is written as a quoted string; the printer's
                // texts have their backslashes and quotes escaped.
                string Json(string v) => v == null ? null : v.Replace("\\", "\\\\").Replace("\"", "\\\"");
                // Hand-built JSON object holding a printers array, with one object per printer
                // whose panel exists.
                StringBuilder s = new StringBuilder();
                s.AppendLine("{");
                s.AppendLine("\"printers\":[");

                for (int index = 0; index < PrinterList.Count; index++)
                {
                    PrinterPanel pp = printersStackPanel.Children[index] as PrinterPanel;
                    if (pp != null)
                    {
                        s.AppendLine("{");
                        s.AppendLine("\"Name\":\"" + Json(PrinterList[index].Name) + "\",");
                        // The localised status text and the numeric, enum and date values are
                        // written without passing through Json.
                        s.AppendLine("\"StatusString\":\"" + DeviceStatusConverter.Instance.GetString("DEVICE_STATUS", PrinterList[index].Status.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo) + "\",");
                        s.AppendLine("\"RemainingMedia\":\"" + PrinterList[index].RemainingMedia + "\",");
                        s.AppendLine("\"SerialNumber\":\"" + Json(PrinterList[index].SerialNumber) + "\",");
                        s.AppendLine("\"PaperType\":\"" + PrinterList[index].PaperType + "\",");
                        s.AppendLine("\"LifeCounter\":\"" + PrinterList[index].LifeCounter + "\",");
                        s.AppendLine("\"FirmwareVer\":\"" + Json(PrinterList[index].FirmwareVer) + "\",");
                        s.AppendLine("\"ColorDataVer\":\"" + Json(PrinterList[index].ColorDataVer) + "\",");
                        // The dates use DateTime's default ToString for the current culture, so
                        // their format depends on the machine's regional settings.
                        s.AppendLine("\"LastPrinterStatusChange\":\"" + PrinterList[index].LastPrinterStatusChange.ToLocalTime() + "\",");
                        s.AppendLine("\"RawStatus\":\"" + PrinterList[index].RawStatus + "\",");
                        s.AppendLine("\"PrinterType\":\"" + (int)PrinterList[index].PrinterType + "\",");
                        s.AppendLine("\"CounterL\":\"" + PrinterList[index].CounterL + "\",");
                        s.AppendLine("\"CounterA\":\"" + PrinterList[index].CounterA + "\",");
                        s.AppendLine("\"CounterB\":\"" + PrinterList[index].CounterB + "\",");
                        s.AppendLine("\"CounterM\":\"" + PrinterList[index].CounterM + "\",");
                        s.AppendLine("\"HeadTemp\":\"" + PrinterList[index].temp + "\",");
                        s.AppendLine("\"Humidity\":\"" + PrinterList[index].humidity + "\",");
                        s.AppendLine("\"Time\":\"" + System.DateTime.Now.ToLocalTime() + "\"");
                        // A comma follows every printer object except the one at the last index.
                        if (index < PrinterList.Count - 1)
                            s.AppendLine("},");
                        else
                            s.AppendLine("}");
                    }
                }
                s.AppendLine("]");
                s.AppendLine("}");
                // The relative path is resolved against the current working directory. The file is
                // replaced whole on each write, and a missing log folder makes the write throw,
                // which is logged below.
                File.WriteAllText("log\\printer_status.txt", s.ToString());
            }
            catch (Exception e)
            {
                log.Error("Write Printer Status Log : " + e.Message);
            }
        }

        /// <summary>
        /// Uses the panel's ID as the PrinterList index. It fills the detail rows at once instead
        /// of waiting up to a second for the status thread, and it shows the grid that the status
        /// thread checks before refreshing.
        /// </summary>
        private void pp_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            PrinterPanel pp = sender as PrinterPanel;
            SelectedStatusPrinter = pp.ID;
            gPrinterInfo.Visibility = Visibility.Visible;
            printerStatusPanelGrid.Visibility = Visibility.Visible;
            lbPrinterStatus.Visibility = Visibility.Visible;
            sp1.lbValue.Text = PrinterList[pp.ID].Name;
            sp2.lbValue.Text = DeviceStatusConverter.Instance.GetString("DEVICE_STATUS", PrinterList[pp.ID].Status.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo);
            sp3.lbValue.Text = "" + PrinterList[pp.ID].RemainingMedia;
            sp4.lbValue.
                Text = PrinterList[pp.ID].SerialNumber == null
                           ? ""
                           : PrinterList[pp.ID].SerialNumber;
            sp5.lbValue.
                Text = PrinterList[pp.ID].FirmwareVer == null
                           ? ""
                           : PrinterList[pp.ID].FirmwareVer;
            sp6.lbValue.
                Text = PrinterList[pp.ID].ColorDataVer == null
                           ? ""
                           : PrinterList[pp.ID].ColorDataVer;
            sp7.lbValue.
                Text = MediaTypeConverter.Instance.GetString("Media_Types_Short", PrinterList[pp.ID].PaperType.ToString(), SupportedLangs.Instance.SelectedLang.CultureInfo) == null
                           ? ""
                           : MediaTypeConverter.
                                 Instance.
                                 GetString("Media_Types_Short",
                                           PrinterList[pp.ID].
                                               PaperType.ToString
                                               (),
                                           SupportedLangs.
                                               Instance.
                                               SelectedLang
                                               .
                                               CultureInfo);
            sp8.lbValue.Text = "" + PrinterList[pp.ID].LifeCounter;
            sp9.lbValue.Text = "" + Convert.ToInt32(PrinterList[pp.ID].temp);
            sp10.lbValue.Text = "" + Convert.ToInt32(PrinterList[pp.ID].humidity);
            sp11.lbValue.Text = "" + PrinterList[pp.ID].CounterM;
            sp12.lbValue.Text = TorteNia.Classes.Printers.Helpers.ICMHelper.GetICM(PrinterList[pp.ID]);
        }

        /// <summary>
        /// Opens the admin window as a modal dialog sized like this one. After it closes, the paper
        /// thresholds are re-read so the next status tick colours panels with the new values.
        /// </summary>
        private void bAdmin_Click(object sender, RoutedEventArgs e)
        {
            AdminWindow aw = new AdminWindow()
                                    {
                                        Width = Width,
                                        Height = Height,
                                        Owner = this
                                    };
            aw.ShowDialog();
            paperMinForError = Settings.Instance.GetInt("PaperMinForError");
            paperMinForWarning = Settings.Instance.GetInt("PaperMinForWarning");
        }

        /// <summary>
        /// Sets the shutting-down text and then closes the window, which raises the Closing event
        /// and runs MainWindow_Closing.
        /// </summary>
        private void bExit_Click(object sender, RoutedEventArgs e)
        {
            tbStatus.Text = UIConverter.Instance.GetString("PROC_STATUS", "ShuttingDown",
                                                           SupportedLangs.Instance.SelectedLang
                                                                         .CultureInfo);
            Close();
        }

        /// <summary>
        /// Shuts the processor down, then clears the loop flag. The status thread stops after its
        /// current one-second sleep and the polling thread after its current three-second sleep.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (processor != null)
                processor.Shutdown();
            _keepGoing = false;
        }

        /// <summary>
        /// Opens the same admin window as bAdmin_Click and re-reads the paper thresholds in the
        /// same way.
        /// </summary>
        private void bPrint_Click(object sender, RoutedEventArgs e)
        {
            AdminWindow aw = new AdminWindow()
            {
                Width = Width,
                Height = Height,
                Owner = this
            };
            aw.ShowDialog();
            paperMinForError = Settings.Instance.GetInt("PaperMinForError");
            paperMinForWarning = Settings.Instance.GetInt("PaperMinForWarning");
        }

        /// <summary>
        /// Minimising does not trigger resizing; the StateChanged handler acts only on a return to
        /// Normal.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Hides only gPrinterInfo. printerStatusPanelGrid stays visible, so the status thread
        /// keeps refreshing the selected printer's detail rows in the background.
        /// </summary>
        private void btnCloseInfo_Click(object sender, RoutedEventArgs e)
        {
            gPrinterInfo.Visibility = Visibility.Collapsed;
        }
    }
}
