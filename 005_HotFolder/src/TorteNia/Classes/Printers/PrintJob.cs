using System;
using System.Drawing;
using IXVONO.I18N;
using TorteNia.Classes.Printers.Definitions;
using NLog;
using MessageBox = System.Windows.MessageBox;

namespace TorteNia.Classes.Printers
{
    // trida drzici informace o dani a 
    // data obrazku, ktery napred musi byt konvertovan pomoci PrintImage def.

    public class PrintJob
    {
        public Bitmap Bmp;
        public string Filename;
        public PSize PrintSize; // velikost obrazku
        public int width, height; // velikost obrazku
        public int PaperType; // typ papiru
        /// <summary>
        /// Defaults are one copy at 300.
        /// </summary>
        public int copies = 1, resolution = 300;
        public bool printvertical; //print nejak always vertical
        public int mismatch; // mismatch policy
        public int overcoat;

        public bool applyICM;
        // flags
        public bool duplexFront, duplexBack;
        public int duplexpage, duplexmaxpage;
        public int cutterMode;
        public PrinterInfo Printer;

        //byte array pro zapis na PS ramku
        public byte[] bmpbytes;

        public PrintJob(Bitmap bmp)
        {

            // A null bitmap is allowed; Bmp then stays null and later users must check it.
            if (bmp != null)
            {
                // Clone gives the job its own bitmap, so the caller may dispose or change its
                // bitmap after the job is built.
                Bmp = (Bitmap)bmp.Clone();
            }
            // Creation time is taken from local clock, set once here.
            date = DateTime.Now;
        }//constructor

        public DateTime date { get; private set; }
    }//class printjob 
}//ns printers
