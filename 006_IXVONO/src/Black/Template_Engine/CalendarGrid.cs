/*
 * Draws a one-month calendar onto a bitmap. BuildCalendarGrid reads the year, month, font and
 * colors from a ProductCalendarPanel, then calls BuildCalendar to fill the shared cdata with the
 * title, the day count and the weekday column of the 1st. It then paints the background, the
 * bordered grid, the header band, the title, the weekday names and the day numbers in that order.
 * AppropriateFont scales a font so a string fits a box, and is used for the title. cdata is
 * overwritten on every call, so BuildCalendar must run before any drawing reads it.
 */
using System;
using System.Linq;
using System.Drawing;

using IXVONO.Black.Configs;
using IXVONO.Black.Template_Engine;

namespace IXVONO.Black.Template_Engine
{
    class CalendarGrid
    {
        public DateTime Today = DateTime.Now;
        /// <summary>
        /// The empty first entry lets month values 1 to 12 index this array directly; any month
        /// outside 1 to 12 throws in BuildCalendar.
        /// </summary>
        public string[] Months = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        /// <summary>
        /// The order matches the startday values 0 to 6, so the columns run Sunday to Saturday.
        /// </summary>
        public string[] days = {"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

        public class ClendarData
        {
            public string pagetitle = "";
            public int daysInMonth;
            public int startday;
        }
        ClendarData cdata = new ClendarData();

        public void BuildCalendarGrid(Bitmap dest, ProductCalendarPanel pcp, int pageid, int panelid, double dpi)
        {
            int year = pcp.Year;
            int month = pcp.Month;


            BuildCalendar(year, month);

            // Multiplies every pen width and font size here; at 1 the sizes are used unscaled.
            float f = 1;

            Graphics g = Graphics.FromImage(dest);

            SolidBrush fBrush = new SolidBrush(Color.FromArgb(pcp.TextColor.Alpha, pcp.TextColor.Red, pcp.TextColor.Green, pcp.TextColor.Blue));
            SolidBrush gBrush = new SolidBrush(Color.FromArgb(pcp.GridColor.Alpha, pcp.GridColor.Red, pcp.GridColor.Green, pcp.GridColor.Blue));
            SolidBrush bBrush = new SolidBrush(Color.FromArgb(pcp.BackgroundColor.Alpha, pcp.BackgroundColor.Red, pcp.BackgroundColor.Green, pcp.BackgroundColor.Blue));

            // clear background
            g.FillRectangle(bBrush, new Rectangle(0, 0, dest.Width, dest.Height));

            Pen p = new Pen(gBrush, 3 * f);

            // prepare grid startpoint using margins
            int startx = (int)(dest.Width * 0.01);
            // The margins are 1% on the left, 10% on top and 1% on the right and bottom. Example:
            // on a 1000x800 bitmap, startx is 10, starty 80, gridw 980 and gridh 712.
            int starty = (int)(dest.Height * 0.1);

            // prepare grid dimensions using margins deducted from dimensions
            int gridw = (int)(dest.Width * 0.99 - startx);
            int gridh = (int)(dest.Height * 0.99 - starty);

            // draw the grid margin
            g.DrawRectangle(p, new Rectangle(startx, starty, gridw, gridh));

            // The 5% header band holds the weekday names (40 px in the example).
            int headerh = (int)(dest.Height * 0.05);

            // fill the top line with grid color
            g.FillRectangle(gBrush, startx, starty, gridw, headerh);

            // Dispose the 3 px border pen before the variable is reused for the 1 px inner lines.
            p.Dispose();

            // create the same pen but now make it ligher
            p = new Pen(gBrush, 1 * f);

            int cellw = gridw / 7;
            // There are six rows because a month can span six weeks (31 days starting Friday needs
            // 5 + 31 = 36 cells). Integer division leaves any remainder unused; in the example
            // cellw is 140 and cellh is (712 - 40) / 6 = 112.
            int cellh = (gridh - headerh) / 6;

            // draw the horizontal and vertical lines
            for (int k = 1; k < 7; k++)
            {
                // The six vertical lines run the full height, through the header. Only k below 6
                // draws a horizontal line, giving five lines between the six rows, measured from
                // the bottom of the header.
                g.DrawLine(p, startx + (cellw * k), starty, startx + (cellw * k), starty + gridh);
                    if(k<6)
                        g.DrawLine(p, startx, starty + headerh + (cellh * k), startx + gridw, starty + headerh + (cellh * k));
            }

            // setup the title font
            float fs = 30;
            Font titleFont = new Font(pcp.FontName, fs * f);

            // setup the title rectangle and text format
            int titleX = (int)(dest.Width * 0.0);
            int titleWidth = (int)(dest.Width * 1f);
            int titleY = (int)(dest.Height * 0.03f);

            int titleHeight = (int)(dest.Height * 0.08f);

            RectangleF titleRect = new RectangleF(titleX, titleY, titleWidth, titleHeight);

            StringFormat centerformat = new StringFormat();
            centerformat.Alignment = StringAlignment.Center;

            // add the page title (Month Year) at the top of the grid


            // get the proper font
            SizeF extent;
            // A minimum of 1 and a maximum of 0 mean no upper bound, so the 30 pt font is only a
            // measuring base and is scaled to fill the title box.
            Font f2 = AppropriateFont(g, 1, 0, new Size(titleWidth, titleHeight), cdata.pagetitle, titleFont, out extent);


            g.DrawString(cdata.pagetitle, f2, fBrush, titleRect, centerformat);

            f2.Dispose();
            f2 = null;

            // fix the color schema
            Brush b3 = Brushes.White;

            // Start at 40 and shrink in 0.5 steps while any weekday name is wider than cellw - 5.
            // Because all seven names are checked in turn, the final size fits the widest one.
            float fs2 = 40;
            titleFont.Dispose();
            titleFont = null;
            titleFont = new Font(pcp.FontName, fs2 * f);

            // loop through the 7 days
            for (int k = 0; k < 7; k++)
            {
                // be sure the text can fit within the cell
                while (g.MeasureString(days[k] ?? "", titleFont).Width > cellw - 5 * f)
                {
                    fs2 -= .5f;
                    titleFont.Dispose();
                    titleFont = null;
                    titleFont = new Font(pcp.FontName, fs2 * f);
                }
            }

            // add the days labelsin the first row
            for (int k = 0; k < 7; k++)
            {
                // Each label box is inset 2 px right and 4 px down inside its column of the header
                // band.
                RectangleF r1 = new RectangleF(startx + 2 + (cellw * k), starty + 4, cellw - 5 * f, cellh);
                // The labels are drawn in white, not in TextColor, over the grid-colored header
                // band.
                g.DrawString(days[k], titleFont, b3, r1, centerformat);
            }
            titleFont.Dispose();
            titleFont = null;


            // setup the font to display the days
            titleFont = new Font(pcp.FontName, (int)(cellh * 0.2));

            // cday is the column and crow the row; numbering starts in the column of the 1st's
            // weekday.
            int cday = cdata.startday;
            int crow = 0;

            // add the days in the month
            for (int k = 1; k <= cdata.daysInMonth; k++)
            {
                string s = "" + k;

                int x = startx + (cellw * cday);
                int y = starty + headerh + (cellh * crow);


                g.DrawString(s, titleFont, fBrush, x + 3, y + 3);

                // At column 7 the position wraps to the next row. Example: with startday 6, day 1
                // lands at column 6 of row 0 and day 2 at column 0 of row 1.
                cday++;

                // got to the end of the week then advance to the next row
                if (cday == 7)
                {
                    cday = 0;
                    crow++;
                }

            }

            // dispose of all objects

            centerformat.Dispose();
            titleFont.Dispose();
            p.Dispose();
            fBrush.Dispose();
            gBrush.Dispose();
            bBrush.Dispose();
            g.Dispose();
        }

        private void BuildCalendar(int year, int month)
        {
            cdata.pagetitle = Months[month] + " " + year;
            cdata.daysInMonth = DateTime.DaysInMonth(year, month);

            DateTime d = new DateTime(year, month, 1);

            // Each case maps a DayOfWeek to a grid column, with Sunday as column 0.
            switch (d.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    cdata.startday = 0;
                    break;
                case DayOfWeek.Monday:
                    cdata.startday = 1;
                    break;
                case DayOfWeek.Tuesday:
                    cdata.startday = 2;
                    break;
                case DayOfWeek.Wednesday:
                    cdata.startday = 3;
                    break;
                case DayOfWeek.Thursday:
                    cdata.startday = 4;
                    break;
                case DayOfWeek.Friday:
                    cdata.startday = 5;
                    break;
                case DayOfWeek.Saturday:
                    cdata.startday = 6;
                    break;
            }
        }

        /// <summary>
        /// Best fit font size for a given len, with min and max values
        /// </summary>
        /// <param name="g"></param>
        /// <param name="minFontSize"></param>
        /// <param name="maxFontSize"></param>
        /// <param name="layoutSize"></param>
        /// <param name="s"></param>
        /// <param name="f"></param>
        /// <param name="extent"></param>
        /// <returns></returns>
        public static Font AppropriateFont(Graphics g, float minFontSize, float maxFontSize, Size layoutSize, string s, Font f, out SizeF extent)
        {
            // When min equals max, the font is replaced by one at that fixed size.
            if (maxFontSize == minFontSize)
            {
                f = new Font(f.FontFamily, minFontSize, f.Style);
            }

            extent = g.MeasureString(s, f);

            // A positive maximum at or below the minimum returns the font unscaled, which keeps
            // the fixed size set above.
            if (maxFontSize > 0 && maxFontSize <= minFontSize)
                return f;

            float hRatio = layoutSize.Height / extent.Height;
            float wRatio = layoutSize.Width / extent.Width;
            // Take the smaller ratio so the text fits both ways. Example: a 1000x64 box with a
            // 400x46 extent gives ratios 2.5 and 1.39, so 30 pt becomes about 41.7 pt.
            float ratio = (hRatio < wRatio)
                    ? hRatio
                    : wRatio;

            float newSize = f.Size * ratio;

            if (newSize < minFontSize)
                newSize = minFontSize;

            // A maximum of 0 or less means no cap.
            if (maxFontSize > 0 && newSize > maxFontSize)
                newSize = maxFontSize;

            // The returned font is new and the caller must dispose it; the font passed in is left
            // undisposed. extent is measured again at the final size.
            f = new Font(f.FontFamily, newSize, f.Style);
            extent = g.MeasureString(s, f);

            return f;
        }



    }
}
