// Stand-in for the dye-sublimation photo printers attached by USB and their vendor driver, which
// can't be had here. The attached printers and their state live in a small text file; a print
// writes the page it receives as a PNG file into an output folder and counts the sheets down.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace PhotoPrinters
{
    /// <summary>
    /// The state of one attached printer, as the printer file holds it.
    /// </summary>
    public class PrinterState
    {
        public string Model;
        public string Serial;
        /// <summary>The paper code of the media loaded.</summary>
        public int Paper;
        /// <summary>Sheets left; none left reads as PAPEROUT.</summary>
        public int Sheets;
        public string Firmware;
        public string ColorData;
        public string MediaLot;
        public int LifeCounter;
        public int CounterA;
        public int CounterB;
        /// <summary>Sheets printed with a matte finish.</summary>
        public int CounterM;
        /// <summary>Jobs waiting in the printer's standard queue.</summary>
        public int Queued;
        /// <summary>Duplex fronts printed whose backs are still to come; a back goes on the oldest.</summary>
        public int Fronts;
        public string Temp;
        public string Humidity;
        /// <summary>OK, or a fault such as COVEROPEN or PAPERJAM.</summary>
        public string Status;
    }

    /// <summary>
    /// The printers attached to this machine. The printer file is named by the appSettings key
    /// PhotoPrintersFile (default Res/photoprinters.txt) and the output folder by
    /// PhotoPrintersOutput (default Printed). The file has one [printer] block per printer, each
    /// followed by key=value lines (model, serial, paper, sheets, firmware, colordata, medialot,
    /// lifecounter, countera, counterb, counterm, queued, fronts, temp, humidity, status). It is
    /// read on every call, so it can be edited while the program runs, and written back after each
    /// print.
    /// </summary>
    public class PhotoPrinterPort
    {
        private static readonly object fileLock = new object();

        private readonly string stateFile = ConfigurationManager.AppSettings["PhotoPrintersFile"] ?? "Res/photoprinters.txt";
        private readonly string outputFolder = ConfigurationManager.AppSettings["PhotoPrintersOutput"] ?? "Printed";

        /// <summary>
        /// The number of printers attached; their ports are 0 to Count - 1.
        /// </summary>
        public int Count
        {
            get { lock (fileLock) { return Load().Count; } }
        }

        /// <summary>
        /// The printer's state, or null when no printer is attached at that port.
        /// </summary>
        public PrinterState GetState(int port)
        {
            lock (fileLock)
            {
                List<PrinterState> printers = Load();
                if (port < 0 || port >= printers.Count)
                    return null;
                PrinterState state = printers[port];
                if (String.IsNullOrEmpty(state.Status) || state.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    state.Status = state.Sheets > 0 ? "OK" : "PAPEROUT";
                return state;
            }
        }

        /// <summary>
        /// Prints the page on the printer at the port: counts the copies off the sheets, as many as
        /// are left (then none left reads as paper out), and onto the counters, then writes the page
        /// as a PNG file named after the printer's serial, the life counter of its (last) sheet, the
        /// paper code and the duplex side. A duplex back takes no sheet: it is on the sheet of the
        /// oldest front still waiting for its back. Returns false, printing nothing, when no printer
        /// is there, it is not ready or it has no sheet left for a page that needs one.
        /// </summary>
        public bool Print(int port, Bitmap page, int paper, int copies, int resolution, int overcoat,
                          uint cutterMode, bool duplexFront, bool duplexBack)
        {
            lock (fileLock)
            {
                List<PrinterState> printers = Load();
                if (port < 0 || port >= printers.Count)
                    return false;
                PrinterState state = printers[port];
                bool ready = String.IsNullOrEmpty(state.Status) || state.Status.Equals("OK", StringComparison.OrdinalIgnoreCase);
                int sheets = duplexBack ? 0 : Math.Min(Math.Max(copies, 1), state.Sheets);
                if (!ready || (sheets == 0 && !duplexBack))
                    return false;

                state.Sheets -= sheets;
                state.LifeCounter += sheets;
                state.CounterA += sheets;
                state.CounterB += sheets;
                if (overcoat == 1)
                    state.CounterM += sheets;
                state.Fronts += duplexFront ? sheets : duplexBack && state.Fronts > 0 ? -1 : 0;

                Directory.CreateDirectory(outputFolder);
                string side = duplexFront ? "_front" : duplexBack ? "_back" : "";
                string name = String.Format("{0}_{1:D6}_{2}{3}.png", state.Serial, state.LifeCounter - (duplexBack ? state.Fronts : 0), paper, side);
                page.Save(Path.Combine(outputFolder, name), ImageFormat.Png);
                Save(printers);
                return true;
            }
        }

        /// <summary>
        /// Removes the jobs waiting in the printer's standard queue.
        /// </summary>
        public void ClearQueue(int port)
        {
            lock (fileLock)
            {
                List<PrinterState> printers = Load();
                if (port < 0 || port >= printers.Count)
                    return;
                printers[port].Queued = 0;
                Save(printers);
            }
        }

        private List<PrinterState> Load()
        {
            List<PrinterState> printers = new List<PrinterState>();
            if (!File.Exists(stateFile))
                return printers;
            PrinterState state = null;
            foreach (string raw in File.ReadAllLines(stateFile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.Equals("[printer]", StringComparison.OrdinalIgnoreCase))
                {
                    state = new PrinterState();
                    printers.Add(state);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (state == null || eq < 1)
                    continue;
                string value = line.Substring(eq + 1).Trim();
                if (value.Length == 0)
                    continue;
                switch (line.Substring(0, eq).Trim().ToLowerInvariant())
                {
                    case "model": state.Model = value; break;
                    case "serial": state.Serial = value; break;
                    case "paper": state.Paper = ToInt(value); break;
                    case "sheets": state.Sheets = ToInt(value); break;
                    case "firmware": state.Firmware = value; break;
                    case "colordata": state.ColorData = value; break;
                    case "medialot": state.MediaLot = value; break;
                    case "lifecounter": state.LifeCounter = ToInt(value); break;
                    case "countera": state.CounterA = ToInt(value); break;
                    case "counterb": state.CounterB = ToInt(value); break;
                    case "counterm": state.CounterM = ToInt(value); break;
                    case "queued": state.Queued = ToInt(value); break;
                    case "fronts": state.Fronts = ToInt(value); break;
                    case "temp": state.Temp = value; break;
                    case "humidity": state.Humidity = value; break;
                    case "status": state.Status = value; break;
                }
            }
            return printers;
        }

        private void Save(List<PrinterState> printers)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# Photo printers attached to this machine (PhotoPrinters stand-in).");
            foreach (PrinterState s in printers)
            {
                sb.AppendLine("[printer]");
                sb.AppendLine("model=" + s.Model);
                sb.AppendLine("serial=" + s.Serial);
                sb.AppendLine("paper=" + s.Paper);
                sb.AppendLine("sheets=" + s.Sheets);
                sb.AppendLine("firmware=" + s.Firmware);
                sb.AppendLine("colordata=" + s.ColorData);
                sb.AppendLine("medialot=" + s.MediaLot);
                sb.AppendLine("lifecounter=" + s.LifeCounter);
                sb.AppendLine("countera=" + s.CounterA);
                sb.AppendLine("counterb=" + s.CounterB);
                sb.AppendLine("counterm=" + s.CounterM);
                sb.AppendLine("queued=" + s.Queued);
                sb.AppendLine("fronts=" + s.Fronts);
                sb.AppendLine("temp=" + s.Temp);
                sb.AppendLine("humidity=" + s.Humidity);
                sb.AppendLine("status=" + s.Status);
            }
            File.WriteAllText(stateFile, sb.ToString());
        }

        private static int ToInt(string value)
        {
            int i;
            return Int32.TryParse(value, out i) ? i : 0;
        }
    }
}
