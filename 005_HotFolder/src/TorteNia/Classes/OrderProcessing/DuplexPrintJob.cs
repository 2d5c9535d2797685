/*
 * Plain data holders for duplex printing: DuplexPrintJob groups an order's page files with its
 * kiosk, order and page-progress fields, and DuplexFileData ties one file path to its page number
 * and InputItem.
 */
using System.Collections.Generic;
using HotFolderPrint.Classes.InputManagement;


namespace TorteNia.Classes.OrderProcessing
{
    public class DuplexFileData
    {
        public InputItem input;
        public int page;
        public string file;

        public DuplexFileData() { }

        /// <summary>
        /// Copies the field values, so the copy shares the same InputItem reference.
        /// </summary>
        public DuplexFileData(DuplexFileData dfd) {
            input = dfd.input;
            page = dfd.page;
            file = dfd.file;
        }
    }

    public class DuplexPrintJob
    {
        public List<DuplexFileData> files = new List<DuplexFileData>();
        public int kioskid;
        public int maxpages;
        public int orderid;
        public bool ready;
        public bool working;
        public int onpage;
        public bool multicut;

        public DuplexPrintJob() { }

        /// <summary>
        /// Copies only the scalar fields, so the copy starts with its own empty files list.
        /// </summary>
        public DuplexPrintJob(DuplexPrintJob dj)
        {
            kioskid = dj.kioskid;
            maxpages = dj.maxpages;
            orderid = dj.orderid;
            ready = dj.ready;
            working = dj.working;
            onpage = dj.onpage;
            multicut = dj.multicut;
        }
    }
}
