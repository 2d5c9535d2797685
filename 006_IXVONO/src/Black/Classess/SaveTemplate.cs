/*
 * Saves the design being edited as a new catalogue product plus a template file. Save picks an ID
 * above every existing product ID, adds a Product built from Globals.CurrentProduct to
 * Globals.Products and to the matching category lists in Globals.VHPProducts, rewrites
 * Products.xml from the whole product list, then writes the pages and panels of
 * Globals.CurrentTemplate to Product_Templates\<id>.xml. The ID is held in a field so the product
 * entry and the template file name agree. While panels are written, their media files are copied
 * into a UserData\Images folder named by the instance's creation time, and each panel's MediaItem
 * is repointed at the copies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using IXVONO.Black.Configs;
using IXVONO.Black.Controls;

namespace IXVONO.Black.Classess
{
    class SaveTemplate
    {
        /// <summary>
        /// File time taken once in the constructor; it names the folder media is copied into, so
        /// every Save on one instance shares that folder.
        /// </summary>
        long saveTime;
        /// <summary>
        /// ID chosen by the latest Save; CreateProduct and WriteTemplate both read it, so it must
        /// be set before either runs.
        /// </summary>
        int newid;
        public SaveTemplate()
        {
            saveTime = DateTime.Now.ToFileTime();
        }

        /// <summary>
        /// The order matters: the ID must exist before the product and template are built, and the
        /// product must be in Globals.Products before WriteProducts serialises that list, or the
        /// new entry would be missing from Products.xml. A failure part way, for example in
        /// WriteTemplate, leaves the earlier steps done: the in-memory lists and Products.xml
        /// already hold the new product.
        /// </summary>
        public void Save(string templatename, int catid)
        {
            newid = GetNextID();
            CreateProduct(templatename, catid);
            WriteProducts();
            WriteTemplate(templatename);
        }

        /// <summary>
        /// Only the new catid goes into Cats, so the outer loop runs once; each VHPProducts entry
        /// whose ID equals that category gets its own VHPProductInfo, and a category with no match
        /// leaves the product only in Globals.Products. Price, PrintSize, Thumbnail and Availible
        /// are taken from the product being edited.
        /// </summary>
        private void CreateProduct(string templatename, int catid)
        {
            Product p = new Product();
            p.ID = newid;
            p.Name = templatename;
            p.Price = Globals.CurrentProduct.Price;
            p.PrintSize = Globals.CurrentProduct.PrintSize;
            p.Thumbnail = Globals.CurrentProduct.Thumbnail;
            p.Availible = Globals.CurrentProduct.Availible;
            p.Cats.Add(catid);
            Globals.Products.Add(p);

            VHPProductInfo vhp = new VHPProductInfo();
            vhp.objectinfo = p;
            vhp.labeltext = p.Name;
            vhp.Thumbnail = p.Thumbnail;
            for (int x = 0; x < p.Cats.Count; x++)
            {
                VHPProductInfo nvhp = new VHPProductInfo();
                nvhp.objectinfo = p;
                nvhp.labeltext = p.Name;
                nvhp.Thumbnail = p.Thumbnail;
                for (int y = 0; y < Globals.VHPProducts.Count; y++)
                {
                    if (Globals.VHPProducts[y].ID == p.Cats[x])
                    {
                        Globals.VHPProducts[y].ProductList.Add(nvhp);
                    }
                }
            }
        }

        /// <summary>
        /// Serialises every product in Globals.Products, not just the new one, so the file is
        /// replaced wholesale. Name and Thumbnail go in CDATA so characters such as &amp; or &lt;
        /// need no escaping; other values use their default string form. A product with no Price
        /// gets no Pricing element, and each category is written inside its own Categories element.
        /// </summary>
        private void WriteProducts()
        {
            StringBuilder sbx = new StringBuilder();
            sbx.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sbx.AppendLine("<Products>");
            for (int x = 0; x < Globals.Products.Count; x++)
            {
                sbx.AppendLine("   <Product>");
                sbx.AppendLine("      <Name><![CDATA[" + Globals.Products[x].Name + "]]></Name>");
                sbx.AppendLine("      <PrintSize>" + Globals.Products[x].PrintSize + "</PrintSize>");
                sbx.AppendLine("      <Thumbnail><![CDATA[" + Globals.Products[x].Thumbnail + "]]></Thumbnail>");
                sbx.AppendLine("      <ID>" + Globals.Products[x].ID + "</ID>");
                sbx.AppendLine("      <Availible>" + Globals.Products[x].Availible + "</Availible>");
                for (int cat = 0; cat < Globals.Products[x].Cats.Count; cat++)
                {
                    sbx.AppendLine("      <Categories>");
                    sbx.AppendLine("         <Category>" + Globals.Products[x].Cats[cat] + "</Category>");
                    sbx.AppendLine("      </Categories>");
                }
                if (Globals.Products[x].Price != null)
                {
                    sbx.AppendLine("      <Pricing>");
                    sbx.AppendLine("         <BasePrice>" + Globals.Products[x].Price.BasePrice + "</BasePrice>");
                    for (int t = 0; t < Globals.Products[x].Price.Tiers.Count; t++)
                    {
                        sbx.AppendLine("            <Tier>");
                        sbx.AppendLine("               <LessThen>" + Globals.Products[x].Price.Tiers[t].LessThen + "</LessThen>");
                        sbx.AppendLine("               <Discount>" + Globals.Products[x].Price.Tiers[t].Discount + "</Discount>");
                        sbx.AppendLine("            </Tier>");
                    }
                    sbx.AppendLine("      </Pricing>");
                }

                sbx.AppendLine("   </Product>");
            }
            sbx.AppendLine("</Products>");

            string fname = "Configs\\Xmls\\Products.xml";
            string newfname = fname + "." + DateTime.Now.ToFileTime();
            File.Move(fname, newfname);

            // The rebuilt XML is written at the original name, relative to the working directory.
            StreamWriter sw = File.CreateText(fname);
            sw.Write(sbx.ToString());
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Optional parts (split mode, background image, panel colour, border, media, text,
        /// calendar) are written only when present or set, and booleans as the literal strings True
        /// and False.
        /// </summary>
        private void WriteTemplate(string templatename)
        {
            StringBuilder sbx = new StringBuilder();
            sbx.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sbx.AppendLine("<Template>");
            sbx.AppendLine("  <Version>1.0</Version>");
            sbx.AppendLine("  <Product>");
            sbx.AppendLine("    <Name><![CDATA[" + templatename + "]]></Name>");
            // Same ID as the new product entry, which also names the output file.
            sbx.AppendLine("    <ID>" + newid + "</ID>");
            sbx.AppendLine("    <Panoramic>" + (Globals.CurrentTemplate.Panoramic ? "True" : "False") + "</Panoramic>");
            sbx.AppendLine("    <Pages>");
            for (int p = 0; p < Globals.CurrentTemplate.Pages.Count; p++)
            {
                sbx.AppendLine("       <Page>");

                // Only a split page carries SplitPage, holding its SplitMode; its absence marks an
                // unsplit page.
                if (Globals.CurrentTemplate.Pages[p].SplitPage)
                {
                    sbx.AppendLine("          <SplitPage>" + Globals.CurrentTemplate.Pages[p].SplitMode + "</SplitPage>");
                }

                sbx.AppendLine("          <BackgroundColor>");
                sbx.AppendLine("             <Alpha>" + Globals.CurrentTemplate.Pages[p].BackgroundColor.Alpha + "</Alpha>");
                sbx.AppendLine("             <Red>" + Globals.CurrentTemplate.Pages[p].BackgroundColor.Red + "</Red>");
                sbx.AppendLine("             <Green>" + Globals.CurrentTemplate.Pages[p].BackgroundColor.Green + "</Green>");
                sbx.AppendLine("             <Blue>" + Globals.CurrentTemplate.Pages[p].BackgroundColor.Blue + "</Blue>");
                sbx.AppendLine("          </BackgroundColor>");

                if (Globals.CurrentTemplate.Pages[p].Background != null)
                {
                    sbx.AppendLine("          <BackgroundImage>");
                    sbx.AppendLine("             <FullSize><![CDATA[" + Globals.CurrentTemplate.Pages[p].Background.Fullsize + "]]></FullSize>");
                    sbx.AppendLine("             <Preview><![CDATA[" + Globals.CurrentTemplate.Pages[p].Background.Fullsize + "]]></Preview>");
                    sbx.AppendLine("          </BackgroundImage>");
                }
                sbx.AppendLine("          <Width>" + Globals.CurrentTemplate.Pages[p].Width + "</Width>");
                sbx.AppendLine("          <Height>" + Globals.CurrentTemplate.Pages[p].Height + "</Height>");
                sbx.AppendLine("          <OutputDPI>" + Globals.CurrentTemplate.Pages[p].OutputDPI + "</OutputDPI>");
                sbx.AppendLine("          <MaxImages>" + Globals.CurrentTemplate.Pages[p].MaxImages + "</MaxImages>");

                for (int pnl = 0; pnl < Globals.CurrentTemplate.Pages[p].Panels.Count; pnl++)
                {
                    sbx.AppendLine("          <Panel>");
                    sbx.AppendLine("             <Xpos>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].XPos + "</Xpos>");
                    sbx.AppendLine("             <Ypos>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].YPos + "</Ypos>");
                    sbx.AppendLine("             <Width>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Width + "</Width>");
                    sbx.AppendLine("             <Height>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Height + "</Height>");
                    sbx.AppendLine("             <Locked>" + (Globals.CurrentTemplate.Pages[p].Panels[pnl].Locked ? "True" : "False") + "</Locked>");
                    sbx.AppendLine("             <CropCenterX>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].CropCenterX + "</CropCenterX>");
                    sbx.AppendLine("             <CropCenterY>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].CropCenterY + "</CropCenterY>");
                    sbx.AppendLine("             <CropScale>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].CropScale + "</CropScale>");
                    sbx.AppendLine("             <Rotate>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Rotate + "</Rotate>");
                    sbx.AppendLine("             <Scale>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Scale + "</Scale>");
                    sbx.AppendLine("             <FlipOrientation>" + (Globals.CurrentTemplate.Pages[p].Panels[pnl].FlipOrientation ? "True" : "False") + "</FlipOrientation>");
                    if (Globals.CurrentTemplate.Pages[p].Panels[pnl].PanelColor != null)
                    {
                        sbx.AppendLine("             <PanelColor>");
                        sbx.AppendLine("                <Alpha>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].PanelColor.Alpha + "</Alpha>");
                        sbx.AppendLine("                <Red>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].PanelColor.Red + "</Red>");
                        sbx.AppendLine("                <Green>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].PanelColor.Green + "</Green>");
                        sbx.AppendLine("                <Blue>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].PanelColor.Blue + "</Blue>");
                        sbx.AppendLine("             </PanelColor>");
                    }

                    if (Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder != null)
                    {
                        sbx.AppendLine("             <ColorBorder>");
                        sbx.AppendLine("                <Width>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder.Width + "</Width>");
                        sbx.AppendLine("                <Color>");
                        sbx.AppendLine("                   <Alpha>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder.BorderColor.Alpha + "</Alpha>");
                        sbx.AppendLine("                   <Red>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder.BorderColor.Red + "</Red>");
                        sbx.AppendLine("                   <Green>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder.BorderColor.Green + "</Green>");
                        sbx.AppendLine("                   <Blue>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].ColorBorder.BorderColor.Blue + "</Blue>");
                        sbx.AppendLine("                </Color>");
                        sbx.AppendLine("             </ColorBorder>");
                    }

                    // CopyOffMediaFiles runs first because it repoints mi.Filename and
                    // mi.Thumbnail at the copies, so the lines below record the copied paths
                    // rather than the originals.
                    if (Globals.CurrentTemplate.Pages[p].Panels[pnl].mi != null)
                    {
                        CopyOffMediaFiles(Globals.CurrentTemplate.Pages[p].Panels[pnl].mi);
                        sbx.AppendLine("             <MediaItem>");
                        sbx.AppendLine("                <FullSize><![CDATA[" + Globals.CurrentTemplate.Pages[p].Panels[pnl].mi.Filename + "]]></FullSize>");
                        sbx.AppendLine("                <Thumbnail><![CDATA[" + Globals.CurrentTemplate.Pages[p].Panels[pnl].mi.Thumbnail + "]]></Thumbnail>");
                        sbx.AppendLine("             </MediaItem>");
                    }

                    if (Globals.CurrentTemplate.Pages[p].Panels[pnl].Text != null)
                    {
                        sbx.AppendLine("             <Text>");
                        sbx.AppendLine("                <FontFace><![CDATA[" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.FontFace + "]]></FontFace>");
                        sbx.AppendLine("                <String><![CDATA[" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Text + "]]></String>");
                        sbx.AppendLine("                <DropShadow><![CDATA[" + (Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.DropShadow ? "True" : "False") + "]]></DropShadow>");
                        sbx.AppendLine("                <Bold><![CDATA[" + (Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Bold ? "True" : "False") + "]]></Bold>");
                        sbx.AppendLine("                <Italic><![CDATA[" + (Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Italic ? "True" : "False") + "]]></Italic>");
                        sbx.AppendLine("                <FontSize><![CDATA[" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.FontSize + "]]></FontSize>");
                        sbx.AppendLine("                <Color>");
                        sbx.AppendLine("                   <Alpha>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Color.Alpha + "</Alpha>");
                        sbx.AppendLine("                   <Red>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Color.Red + "</Red>");
                        sbx.AppendLine("                   <Green>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Color.Green + "</Green>");
                        sbx.AppendLine("                   <Blue>" + Globals.CurrentTemplate.Pages[p].Panels[pnl].Text.Color.Blue + "</Blue>");
                        sbx.AppendLine("                </Color>");
                        sbx.AppendLine("             </Text>");
                    }

                    // The calendar panel, in the form Globals.LoadTemplate reads.
                    ProductCalendarPanel cal = Globals.CurrentTemplate.Pages[p].Panels[pnl].Calendar;
                    if (cal != null)
                    {
                        sbx.AppendLine("             <Calendar>");
                        // The three calendar colours go through one loop, each written as an
                        // element named by its key with the same Alpha, Red, Green and Blue
                        // children.
                        foreach (KeyValuePair<string, ProductColor> color in new Dictionary<string, ProductColor> { { "GridColor", cal.GridColor }, { "TextColor", cal.TextColor }, { "BackgroundColor", cal.BackgroundColor } })
                        {
                            sbx.AppendLine("                <" + color.Key + ">");
                            sbx.AppendLine("                   <Alpha>" + color.Value.Alpha + "</Alpha>");
                            sbx.AppendLine("                   <Red>" + color.Value.Red + "</Red>");
                            sbx.AppendLine("                   <Green>" + color.Value.Green + "</Green>");
                            sbx.AppendLine("                   <Blue>" + color.Value.Blue + "</Blue>");
                            sbx.AppendLine("                </" + color.Key + ">");
                        }
                        sbx.AppendLine("                <FontName><![CDATA[" + cal.FontName + "]]></FontName>");
                        sbx.AppendLine("                <Year>" + cal.Year + "</Year>");
                        sbx.AppendLine("                <Month>" + cal.Month + "</Month>");
                        sbx.AppendLine("             </Calendar>");
                    }

                    sbx.AppendLine("          </Panel>");
                }

                sbx.AppendLine("       </Page>");
            }
            sbx.AppendLine("    </Pages>");
            sbx.AppendLine("  </Product>");
            sbx.AppendLine("</Template>");

            // File.CreateText replaces any file already named by this ID.
            StreamWriter sw = File.CreateText("Configs\\Xmls\\Product_Templates\\" + newid + ".xml");
            sw.Write(sbx.ToString());
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Returns 10 above the highest ID met while walking the list, which ends up greater than
        /// every ID. Example: IDs 5, 30, 12 give 0 to 15 (5 is at least 0), then 15 to 40 (30 is at
        /// least 15), then 12 is below 40 and skipped, so 40. An empty list gives 0. The local
        /// newid hides the field; Save stores the result.
        /// </summary>
        int GetNextID()
        {
            int newid = 0;
            for (int x = 0; x < Globals.Products.Count; x++)
            {
                if (Globals.Products[x].ID >= newid)
                {
                    newid = Globals.Products[x].ID + 10;
                }
            }
            return newid;
        }

        /// <summary>
        /// Copies a panel's full-size image and thumbnail into UserData\Images\&lt;saveTime&gt; and
        /// rewrites the MediaItem paths to the copies, changing the live template object itself.
        /// </summary>
        private void CopyOffMediaFiles(MediaItem mediaItem)
        {
            // Copy off media.
            string path;
            // Keeps the leading backslash, so C:\pics\a.jpg gives \a.jpg and path + image forms a
            // full path; a name with no backslash makes LastIndexOf return -1 and Substring throw.
            string image = mediaItem.Filename.Substring(mediaItem.Filename.LastIndexOf('\\'));
            path = @"UserData\Images\" + saveTime;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // A file of that name from another folder is copied under a numbered name, e.g.
            // "\1_a.jpg"; a MediaItem already pointing into the folder is left as it is.
            if (mediaItem.Filename != path + image)
            {
                string newimage = path + image;
                // Counts up until a free name appears: with a.jpg and 1_a.jpg already in the
                // folder, the copy becomes 2_a.jpg.
                for (int n = 1; File.Exists(newimage); n++)
                {
                    newimage = path + "\\" + n + "_" + image.Substring(1);
                }
                File.Copy(mediaItem.Filename, newimage);
                mediaItem.Filename = newimage;
            }

            // The thumbnail is handled the same way but separately, so D:\x\a.jpg with thumbnail
            // D:\x\thumbs\a.jpg lands as a.jpg and 1_a.jpg in the same folder.
            image = mediaItem.Thumbnail.Substring(mediaItem.Thumbnail.LastIndexOf('\\'));
            if (mediaItem.Thumbnail != path + image)
            {
                string newimage = path + image;
                for (int n = 1; File.Exists(newimage); n++)
                {
                    newimage = path + "\\" + n + "_" + image.Substring(1);
                }
                File.Copy(mediaItem.Thumbnail, newimage);
                mediaItem.Thumbnail = newimage;
            }
        }
    }
}
