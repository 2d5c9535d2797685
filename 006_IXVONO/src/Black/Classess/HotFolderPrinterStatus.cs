/*
 * Reads printer entries from a fixed status file into a list of key/value dictionaries. The
 * constructor checks once whether the file exists, and UpdateStatus rereads it only if it did.
 * Each read parses into a new list and swaps it into Printers only when a closing "]" line is
 * reached. Any exception during the read is caught and the reader is closed, so a failed or
 * partial read leaves the previous list in place.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace IXVONO.Black.Classess
{
    public class HotFolderPrinterStatus
    {
        private bool UseStatus = false;
        private List<printerdata> Printers = new List<printerdata>();

        public HotFolderPrinterStatus()
        {
            if (File.Exists("C:\\IXVONO\\Hot Folder\\Log\\printer_status.txt"))
            {
                UseStatus = true;
            }
        }
        public void UpdateStatus()
        {
            if (UseStatus)
            {
                ReadStatus();
            }
        }
        private void ReadStatus()
        {
            StreamReader reader = null;
            var readPrinters = new List<printerdata>();
            try
            {
                var alllines = new List<string>();
                if (File.Exists("C:\\IXVONO\\Hot Folder\\Log\\printer_status.txt"))
                {
                    reader = File.OpenText("C:\\IXVONO\\Hot Folder\\Log\\printer_status.txt");
                    while (!reader.EndOfStream)
                    {
                        alllines.Add(reader.ReadLine());
                    }
                    reader.Close();
                    reader.Dispose();
                    reader = null;

                    printerdata entry = null;

                    // Parsing starts at the third line. A "{" line starts an entry, a "}" or "},"
                    // line adds it, and a "]" line ends the list.
                    for (int i = 2; i < alllines.Count; i++)
                    {
                        if (alllines[i].Trim() == "{")
                        {
                            entry = new printerdata();
                        }
                        else if (alllines[i].Trim().TrimEnd(',') == "}")
                        {
                            readPrinters.Add(entry);
                        }
                        else if (alllines[i].StartsWith("\""))
                        {
                            // For example, "name":"P1", becomes  name,P1 , and then name,P1 once
                            // the trailing comma and spaces go, which splits into key name and
                            // value P1.
                            var newdata = alllines[i].Replace("\":\"", ",");
                            newdata = newdata.Replace("\"", " ");
                            if (newdata.EndsWith(","))
                            {
                                newdata = newdata.Substring(0, newdata.Length - 1);
                            }
                            newdata = newdata.Trim();
                            var keyAndValue = newdata.Split(',');
                            // A repeated key makes Dictionary.Add throw, which the catch below
                            // absorbs, leaving Printers unchanged.
                            entry.Elements.Add(keyAndValue[0], keyAndValue[1]);
                        }
                        else if (alllines[i].Trim() == "]")
                        {
                            Printers.Clear();
                            Printers = readPrinters;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
            }
        }

        private class printerdata
        {
            public Dictionary<string, string> Elements = new Dictionary<string, string>();
        }
    }
}
