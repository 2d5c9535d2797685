/*
 * Resolves a print job's paper type, buffer size and orientation from two XML files under ./Res. A
 * requested print size id is looked up in PrintSizeMapping.xml, whose size element lists candidate
 * paper elements in order. The first paper the spooler supports is taken, together with its
 * mismatch value. The buffer lookup and the orientation switch use the mismatch code when it is
 * nonzero, otherwise the paper type. Each call reopens and parses its file, and a failed lookup
 * gives -1 or a 0x0 size with a warning.
 */
using System;
using System.Linq;
using TorteNia.Classes.Printers.Definitions;
using System.Xml.XPath;
using NLog;
using System.Drawing;

namespace TorteNia.Classes.Printers.Helpers
{
    public class MediaType
    {
        //Gets the paper type from PrintSizeMapping.xml
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();
        private static readonly System.Drawing.Size s3x5_300dpi = new System.Drawing.Size(1548, 1088);
        private static readonly System.Drawing.Size s4x6_300dpi = new System.Drawing.Size(1844, 1240);
        private static readonly System.Drawing.Size s5x7_300dpi = new System.Drawing.Size(1548, 2138);
        private static readonly System.Drawing.Size s6x8_300dpi = new System.Drawing.Size(1844, 2436);
        private static readonly System.Drawing.Size s6x9_300dpi = new System.Drawing.Size(1844, 2740);
        private static readonly System.Drawing.Size s8x4_300dpi = new System.Drawing.Size(2448, 1236);
        private static readonly System.Drawing.Size s8x5_300dpi = new System.Drawing.Size(2448, 1536);
        private static readonly System.Drawing.Size s8x6_300dpi = new System.Drawing.Size(2448, 1836);
        private static readonly System.Drawing.Size s8x8_300dpi = new System.Drawing.Size(2448, 2436);
        private static readonly System.Drawing.Size s8x10_300dpi = new System.Drawing.Size(2448, 3036);
        private static readonly System.Drawing.Size s8x12_300dpi = new System.Drawing.Size(2448, 3636);

        /// <summary>
        /// Writes into the job instead of returning a value. If size 5 lists papers 2 then 31 and
        /// the spooler supports only 31, PaperType becomes 31 with that entry's mismatch. With no
        /// supported candidate, both become -1.
        /// </summary>
        public static void GetPrintSize(PrintJob pj, PrinterSpool p)
        {
            XPathDocument doc = new XPathDocument("./Res/" + "PrintSizeMapping" + ".xml");
            XPathNavigator nav = doc.CreateNavigator();

            // The id is formatted into the XPath as text, so it matches the attribute's string
            // form of the integer.
            var papers = nav.Select(String.Format("//PrintSizeMapping/size[@id='{0}']/paper", (int)pj.PrintSize));
            while (papers.MoveNext())
            {
                // GetAttribute returns an empty string when the attribute is missing, and
                // Convert.ToInt16 throws on that or on any value outside the Int16 range.
                int paperType = Convert.ToInt16(papers.Current.GetAttribute("id", ""));
                int mismatch = Convert.ToInt16(papers.Current.GetAttribute("mismatch", ""));

                if (p.IsPaperSupported(paperType))
                {
                    pj.PaperType = paperType;
                    pj.mismatch = mismatch;
                    return;
                }
            }

            pj.PaperType = -1;
            pj.mismatch = -1;
            log.Warn("Unable to locate PrintSize for: {0}", pj.PrintSize);
        }

        /// <summary>
        /// Walks the same candidates but returns only the first supported paper type, or -1; the
        /// mismatch value is read and not returned.
        /// </summary>
        public static int GetPrintSize(int printsize, PrinterSpool p)
        {
            XPathDocument doc = new XPathDocument("./Res/" + "PrintSizeMapping" + ".xml");
            XPathNavigator nav = doc.CreateNavigator();

            var papers = nav.Select(String.Format("//PrintSizeMapping/size[@id='{0}']/paper", printsize));
            while (papers.MoveNext())
            {
                int paperType = Convert.ToInt16(papers.Current.GetAttribute("id", ""));
                int mismatch = Convert.ToInt16(papers.Current.GetAttribute("mismatch", ""));

                if (p.IsPaperSupported(paperType))
                {
                    return paperType;
                }
            }

            log.Warn("Unable to locate PrintSize for: {0}", printsize);
            return -1;
        }

        /// <summary>
        /// Ignores printer support and returns the first paper listed for the size, or -1 when the
        /// size has no paper entries.
        /// </summary>
        public static int GetPaperType(int printsize)
        {
            XPathDocument doc = new XPathDocument("./Res/" + "PrintSizeMapping" + ".xml");
            XPathNavigator nav = doc.CreateNavigator();

            var papers = nav.Select(String.Format("//PrintSizeMapping/size[@id='{0}']/paper", printsize));
            while (papers.MoveNext())
            {
                int paperType = Convert.ToInt16(papers.Current.GetAttribute("id", ""));
                int mismatch = Convert.ToInt16(papers.Current.GetAttribute("mismatch", ""));
                return paperType;
            }

            log.Warn("Unable to locate Paper Type for: {0}", printsize);
            return -1;
        }

        /// <summary>
        /// With PaperType 31 and mismatch 0, this searches paper_type='31'; with mismatch 40, it
        /// searches '40'. Only the first matching buffer is used, and a miss returns a 0x0 size.
        /// </summary>
        public static System.Drawing.Size GetBufferSize(PrintJob pj)
        {
            int result = (pj.mismatch == 0) ? pj.PaperType : pj.mismatch;

            XPathDocument doc = new XPathDocument("./Res/buffer.xml");
            XPathNavigator nav = doc.CreateNavigator();

            var buffers = nav.Select(String.Format("//buffers/buffer[@paper_type='{0}']", result));
            while (buffers.MoveNext())
            {
                int width = Convert.ToInt16(buffers.Current.GetAttribute("width", ""));
                int height = Convert.ToInt16(buffers.Current.GetAttribute("height", ""));
                return new System.Drawing.Size(width, height);
            }

            log.Warn("Unable to locate Buffer for: {0}", pj.PrintSize);
            return new System.Drawing.Size(0,0);
        }

        /// <summary>
        /// Performs the same lookup with the paper type and mismatch passed in directly.
        /// </summary>
        public static System.Drawing.Size GetBufferSize(int pt, int mismatch)
        {
            int result = (mismatch == 0) ? pt : mismatch;

            XPathDocument doc = new XPathDocument("./Res/buffer.xml");
            XPathNavigator nav = doc.CreateNavigator();

            var buffers = nav.Select(String.Format("//buffers/buffer[@paper_type='{0}']", result));
            while (buffers.MoveNext())
            {
                int width = Convert.ToInt16(buffers.Current.GetAttribute("width", ""));
                int height = Convert.ToInt16(buffers.Current.GetAttribute("height", ""));
                return new System.Drawing.Size(width, height);
            }

            log.Warn("Unable to locate Buffer for: {0}", pt);
            return new System.Drawing.Size(0, 0);
        }

        /// <summary>
        /// Codes that fall in none of the groups, such as CSP_8X4 or -1, leave pj.printvertical as
        /// it was.
        /// </summary>
        public static void GetPrintSizeAspect(PrintJob pj)
        {
            int type = (pj.mismatch == 0) ? pj.PaperType : pj.mismatch;

            switch (type)
            {
                //Vertical Paper
                case PaperTypes.CSP_2L:
                case PaperTypes.CSP_A5:
                case PaperTypes.CSP_A5W:
                // The vertical group covers the 2L and A5 sizes and the 8x10 and 8x12 families,
                // plain, cut and both duplex sides.
                case PaperTypes.CSP_8X10:
                case PaperTypes.CSP_8X12:
                case PaperTypes.CSP_8x10_CutPaper:
                case PaperTypes.CSP_8x12_CutPaper:
                case PaperTypes.CSP_8x10_50_CutPaper:
                case PaperTypes.CSP_8x10_75_CutPaper:
                case PaperTypes.CSP_8x10_DuplexCutPaper_F:
                case PaperTypes.CSP_8x12_DuplexCutPaper_F:
                case PaperTypes.CSP_8x10_50_DuplexCutPaper_F:
                case PaperTypes.CSP_8x10_75_DuplexCutPaper_F:
                case PaperTypes.CSP_8x10_DuplexCutPape_R:
                case PaperTypes.CSP_8x12_DuplexCutPaper_R:
                case PaperTypes.CSP_8x10_50_DuplexCutPaper_R:
                case PaperTypes.CSP_8x10_75_DuplexCutPaper_R:
                    pj.printvertical = true;
                    break;

                //horizontal
                case PaperTypes.CSP_L:
                case PaperTypes.CSP_PC:
                case PaperTypes.CSP_PCx2:
                case PaperTypes.CSP_Lx2:
                case PaperTypes.CSP_8X6:
                case TorteNia.Classes.Printers.Definitions.PaperTypes.CSP_8X5X2:
                case PaperTypes.CSP_8X6X2:
                    pj.printvertical = false;
                    break;

                //cut print
                case PaperTypes.CSP_8x6x2_CutPaper:
                // These multi-up cut layouts get the same horizontal result as the group above.
                case PaperTypes.CSP_8x4x3_CutPaper:
                case PaperTypes.CSP_8x6x2_DuplexCutPaper_F:
                case PaperTypes.CSP_8x4x3_DuplexCutPaper_F:
                case PaperTypes.CSP_8x6x2_DuplexCutPaper_R:
                case PaperTypes.CSP_8x4x3_DuplexCutPaper_R:
                    pj.printvertical = false;
                    break;
            }
        }
       
    }
}
