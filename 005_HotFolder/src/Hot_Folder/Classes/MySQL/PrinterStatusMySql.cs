/*
 * Records hot-folder printer status and print jobs in the MySQL database eddb, inserting one row
 * per call and tagging each row with the indexnum of the hfp_users row that matches two configured
 * user keys. Connect opens a fresh connection and then calls LoadTables. LoadTables lists the
 * tables, creates the three hfp_ tables when any is missing, and finds or inserts the user row,
 * storing its indexnum in userindx. UpdatePrinter and UpdatePrintJob do nothing until userindx is
 * set, and they reset it to -1 after a failed insert. Exec and GetData share one lazily created
 * command, and DbColumn renders the SQL type text for a single column.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using TorteNia.Classes.Printers;
using HotFolderPrints.Commons;
using MySqlConnector;
using NLog;

namespace Hot_Folder.Classes.MySQL
{
    public class PrinterStatusMySql
    {

        /// <summary>
        /// The live connection; each Connect replaces it, and Disconnect closes it but does not
        /// clear it.
        /// </summary>
        private MySqlConnection myConnection;
        private MySqlCommand command;

        private Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The constructor replaces serverip and portnumber from Settings; user and password come
        /// from the program's config file (appSettings DatabaseUser and DatabasePassword).
        /// </summary>
        private string serverip = "203.0.113.10";
        private string portnumber = "3306";
        /// <summary>
        /// Read once, when the object is constructed; a missing appSettings key leaves the value
        /// null, which string.Format writes as empty text in the connection string.
        /// </summary>
        private string user = ConfigurationManager.AppSettings["DatabaseUser"];
        private string password = ConfigurationManager.AppSettings["DatabasePassword"];

        /// <summary>
        /// Together the two keys select this program's row in hfp_users; the constructor fills them
        /// from Settings.
        /// </summary>
        private string userkey1 = "";
        private string userkey2 = "";
        /// <summary>
        /// Index of the matching hfp_users row, or -1 while none is known; both insert methods
        /// check it and refuse to write while it is -1.
        /// </summary>
        private int userindx = -1;

        /// <summary>
        /// Table names returned by SHOW TABLES during the last LoadTables, cleared before each
        /// refill.
        /// </summary>
        private List<string> myTables = new List<string>();
   
        /// <summary>
        /// Only reads settings and opens no connection, so Connect must succeed before any query
        /// method is used.
        /// </summary>
        public PrinterStatusMySql() 
        {
            userkey1 = Settings.Instance.GetString("UserKey1");
            userkey2 = Settings.Instance.GetString("UserKey2");
            serverip = Settings.Instance.GetString("ServerIPAddress");
            portnumber = Settings.Instance.GetString("ServerPortNumber");
        }

        /// <summary>
        /// Closes the connection but keeps the object and the cached command, so query calls made
        /// before the next Connect run against a closed connection.
        /// </summary>
        public void Disconnect()
        {
            if (myConnection != null) myConnection.Close();
        }

        /// <summary>
        /// Returns true once the connection has opened and LoadTables has returned. LoadTables logs
        /// its own MySqlException, so a failure to create tables or find the user still yields
        /// true, with userindx left at -1 or at its previous value.
        /// </summary>
        public bool Connect()
        {
            bool valid = false;

            // Closing first keeps a repeated Connect from leaving the previous connection open.
            Disconnect();
            // pooling=false opens a new physical connection on every Connect. Convert Zero
            // Datetime returns DateTime.MinValue for zero dates instead of throwing. IgnorePrepare
            // keeps Prepare a no-op, as the commands below call it before adding their parameters.
            string cn = string.Format("server={0};port={1};user={2}; password={3}; database=eddb; pooling=false;Allow Zero Datetime=False;Convert Zero Datetime=True;IgnorePrepare=true"
               , serverip, portnumber, user, password);

            try
            {
                myConnection = new MySqlConnection(cn);
                command = null;
                myConnection.Open();

                LoadTables();

                valid = true;
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught here; the error is logged and false is returned.
                log.Error("Error when connecting to the server of MySQL: " + ex.Message, "Error when connecting");
            }

            return valid;

        }

        /// <summary>
        /// Must run on an open connection; Connect calls it right after Open.
        /// </summary>
        private void LoadTables()
        {
            MySqlDataReader reader = null;
            MySqlCommand cmd = new MySqlCommand("SHOW TABLES", myConnection);

            try
            {
                reader = cmd.ExecuteReader();
                // The list is cleared only after the reader has been obtained, so a failing SHOW
                // TABLES leaves the previous list intact.
                myTables.Clear();

                while (reader.Read())
                {
                    myTables.Add(reader.GetString(0));
                }
                // The reader is closed before CreateTables and FindUser run their own commands,
                // because a connection serves only one open reader at a time; the finally block
                // covers the case where an exception comes before this line.
                if (reader != null) reader.Close();

                // The required Tables
                if (!myTables.Contains("hfp_users") || !myTables.Contains("hfp_user_printers") ||
                    !myTables.Contains("hfp_user_printjobs"))
                {
                    // A single missing table triggers CreateTables, which issues the statements
                    // for all three tables.
                    CreateTables();
                }

                // When the keys have no row yet, one is inserted and then looked up again, so
                // userindx picks up the auto-increment indexnum it received; if the insert fails,
                // userindx stays as it was.
                if (!FindUser())
                    if ( CreateUser() ) FindUser();

                // Logs -1 when no user row could be found or created.
                log.Info("Online Logging UserID: " + userindx);
            }
            catch (MySqlException ex)
            {
                log.Error("Error when obtaining databases of MySQL: " + ex.Message, "Error when obtaining catalogues");
            }
            finally
            {
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Builds each table's CREATE statement with DbBuilder, runs it through Exec, and then
        /// alters indexnum to AUTO_INCREMENT so that inserts omitting indexnum get a generated
        /// value. A MySqlException propagates to LoadTables, which then skips the remaining
        /// statements and the user lookup.
        /// </summary>
        private bool CreateTables()
        {
            var build = new DbBuilder();
            build.StartTable("hfp_users");
            build.AddColumn(DbBuilder.ColTypes.ctint, "indexnum", false, true, 0, false);
            build.AddColumn(DbBuilder.ColTypes.ctvarchar, "userkey1", false, false, 10, true);
            build.AddColumn(DbBuilder.ColTypes.ctvarchar, "userkey2", false, false, 10, true);

            var qbase = build.BuildSQL();
            Exec(qbase);

            qbase = "ALTER TABLE hfp_users MODIFY COLUMN indexnum INT NOT NULL AUTO_INCREMENT";
            Exec(qbase);

            var build2 = new DbBuilder();
            build2.StartTable("hfp_user_printers");
            build2.AddColumn(DbBuilder.ColTypes.ctint, "indexnum", false, true, 0, false);
            build2.AddColumn(DbBuilder.ColTypes.ctint, "userindex", false, false, 0, true);
 
            // Apart from indexnum, userindex and the two datetime columns, every column here is
            // varchar, so UpdatePrinter sends counters and readings as strings.
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "name", false, false, 20, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "remainingmedia", false, false, 5, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "statusstring", false, false, 50, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "serialnumber", false, false, 30, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "papertype", false, false, 5, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "lifecounter", false, false, 12, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "firmware", false, false, 30, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "colordataver", false, false, 30, true);
            build2.AddColumn(DbBuilder.ColTypes.ctdatetime, "laststatus", false, false, 0, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "rawstatus", false, false, 20, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "printertype", false, false, 5, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "counterl", false, false, 12, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "countera", false, false, 12, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "counterb", false, false, 12, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "counterm", false, false, 12, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "temp", false, false, 5, true);
            build2.AddColumn(DbBuilder.ColTypes.ctvarchar, "humidity", false, false, 5, true);
            build2.AddColumn(DbBuilder.ColTypes.ctdatetime, "date", false, false, 0, true);

            qbase = build2.BuildSQL();
            Exec(qbase);

            qbase = "ALTER TABLE hfp_user_printers MODIFY COLUMN indexnum INT NOT NULL AUTO_INCREMENT";
            Exec(qbase);

            var build3 = new DbBuilder();
            build3.StartTable("hfp_user_printjobs");
            build3.AddColumn(DbBuilder.ColTypes.ctint, "indexnum", false, true, 0, false);
            build3.AddColumn(DbBuilder.ColTypes.ctint, "userindex", false, false, 0 , true);
            build3.AddColumn(DbBuilder.ColTypes.ctdatetime, "date", false, false, 0, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "serialnumber", false, false, 30, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "printsize", false, false, 10, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "printcount", false, false, 12, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "totalprints", false, false, 12, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "lifecounter", false, false, 12, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "icmused", false, false, 4 , true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "medialotdata", false, false, 30, true);
            build3.AddColumn(DbBuilder.ColTypes.ctvarchar, "printertype", false, false, 6, true);

            qbase = build3.BuildSQL();
            Exec(qbase);

            qbase = "ALTER TABLE hfp_user_printjobs MODIFY COLUMN indexnum INT NOT NULL AUTO_INCREMENT";
            Exec(qbase);

            // Every path that reaches this line returns true; failures surface only as exceptions
            // from Exec.
            return true;
        }

        /// <summary>
        /// Uses the shared command, so the caller owns the returned reader and must close it before
        /// anything else runs on this connection.
        /// </summary>
        public MySqlDataReader GetData(string myQuery)
        {
            Command.CommandText = myQuery;
            return Command.ExecuteReader();
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery; the shared command carries no
        /// parameters, so the query text must be complete.
        /// </summary>
        public int Exec(string myQuery)
        {
            Command.CommandText = myQuery;
            return Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Created on first use and bound to the connection held at that moment; Connect drops it,
        /// so the next use binds the new connection.
        /// </summary>
        public MySqlCommand Command
        {
            get
            {
                if (command == null) {
                    command = new MySqlCommand();
                    command.Connection = myConnection;
                }
                return command;
            }
        }

        /// <summary>
        /// Selects the hfp_users rows whose keys equal userkey1 and userkey2, passing both as
        /// parameters; when several rows match, the last row read sets userindx. Any exception is
        /// logged and reported as false, and userindx changes only when a row is read.
        /// </summary>
        public bool FindUser()
        {
            bool found = false;

            try
            {
                string query = "SELECT * FROM hfp_users WHERE userkey1=@userkey1 AND userkey2=@userkey2";

                MySqlCommand cmd = new MySqlCommand(query, myConnection);
                cmd.Parameters.AddWithValue("@userkey1", userkey1);
                cmd.Parameters.AddWithValue("@userkey2", userkey2);
                MySqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        userindx = reader.GetInt32("indexnum");
                        found = true;
                    }
                }

                reader.Close();
            }
            catch (Exception ex)
            {
                log.Error("Find User: " + ex.Message);
                found = false;
            }

            return found;
        }

        /// <summary>
        /// Inserts a new hfp_users row for the current keys without checking for an existing one,
        /// and returns false after logging any exception. The new indexnum is not read here, so
        /// callers follow this with FindUser.
        /// </summary>
        public bool CreateUser()
        {
            bool valid = true;

            try
            {
                // This local variable hides the command field, so the shared Command is left
                // untouched.
                MySqlCommand command = new MySqlCommand();
                command.Connection = myConnection;

                command.CommandText = "INSERT INTO hfp_users (userkey1,userkey2) VALUES (@userkey1,@userkey2);";
                command.Prepare();

                command.Parameters.AddWithValue("@userkey1", userkey1);
                command.Parameters.AddWithValue("@userkey2", userkey2);

                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                log.Error("Create User: " + ex.Message);
                valid = false;
            } 

            return valid;
     
        }

        /// <summary>
        /// On every call, appends a new hfp_user_printers row with the printer's current readings
        /// instead of changing an existing row; while userindx is -1 it returns false without
        /// writing.
        /// </summary>
        public bool UpdatePrinter(PrinterInfo pi)
        {
            if (userindx == -1) return false; // we haven't loaded the user yet

            bool valid = true;

            try
            {
                string cols = "userindex,name,remainingmedia,statusstring,serialnumber,papertype,lifecounter,firmware,colordataver,laststatus,rawstatus,printertype,counterl,countera,counterb,counterm,temp,humidity,date";
                string values = "@userindex,@name,@remainingmedia,@statusstring,@serialnumber,@papertype,@lifecounter,@firmware,@colordataver,@laststatus,@rawstatus,@printertype,@counterl,@countera,@counterb,@counterm,@temp,@humidity,@date";
                var command = new MySqlCommand();
                command.Connection = myConnection;

                // Only the constant column lists are concatenated into the text; every value
                // enters through a parameter.
                command.CommandText = "INSERT INTO hfp_user_printers (" + cols + ") VALUES (" + values + ");";
                command.Prepare();
                
                command.Parameters.AddWithValue("@userindex", userindx);
                command.Parameters.AddWithValue("@name", pi.Name);
                command.Parameters.AddWithValue("@remainingmedia", pi.RemainingMedia);
                // The status is stored as text that DeviceStatusConverter localizes under the
                // DEVICE_STATUS key, in the culture of the currently selected language, so the
                // same status can be stored with different wording under different languages.
                command.Parameters.AddWithValue("@statusstring", TorteNia.Classes.Converters.DeviceStatusConverter.Instance.GetString("DEVICE_STATUS", "" + pi.Status, TorteNia.Classes.Langs.SupportedLangs.Instance.SelectedLang.CultureInfo));
                command.Parameters.AddWithValue("@serialnumber", pi.SerialNumber);
                // Prefixing with an empty string turns each value into its ToString text, and a
                // null reference into an empty string, to suit the varchar columns.
                command.Parameters.AddWithValue("@papertype", "" + pi.PaperType);
                command.Parameters.AddWithValue("@lifecounter", "" + pi.LifeCounter);
                command.Parameters.AddWithValue("@firmware", pi.FirmwareVer);
                command.Parameters.AddWithValue("@colordataver", pi.ColorDataVer);
                command.Parameters.AddWithValue("@laststatus", pi.LastPrinterStatusChange);
                command.Parameters.AddWithValue("@rawstatus", "" + pi.RawStatus);
                command.Parameters.AddWithValue("@printertype", "" + pi.PrinterType);
                command.Parameters.AddWithValue("@counterl", "" + pi.CounterL);
                command.Parameters.AddWithValue("@countera", "" + pi.CounterA);
                command.Parameters.AddWithValue("@counterb", "" + pi.CounterB);
                command.Parameters.AddWithValue("@counterm", "" + pi.CounterM);
                command.Parameters.AddWithValue("@temp", "" + pi.temp);
                command.Parameters.AddWithValue("@humidity", "" + pi.humidity);
                // DateTime.Now is already local time, so ToLocalTime leaves it unchanged.
                command.Parameters.AddWithValue("@date", DateTime.Now.ToLocalTime());

                command.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                log.Error("Update Printer: " + ex.Message);
                // After a failure, later calls return false at once until FindUser succeeds again,
                // which in this code happens through Connect.
                userindx = -1; // Maybe user was deleted so, lookup user again.
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Appends one hfp_user_printjobs row per job. While userindx is -1 it returns without
        /// writing, and a failed insert is only logged, after which userindx is reset.
        /// </summary>
        public void UpdatePrintJob(PrintJob pj, PrinterInfo pi)
        {
            if (userindx == -1) return; // we haven't loaded the user yet

            string cols = "userindex,date,serialnumber,printsize,printcount,totalprints,lifecounter,icmused,medialotdata,printertype";
            string values = "@userindex,@date,@serialnumber,@printsize,@printcount,@totalprints,@lifecounter,@icmused,@medialotdata,@printertype";

            try
            {
                var command = new MySqlCommand();
                command.Connection = myConnection;

                command.CommandText = "INSERT INTO hfp_user_printjobs (" + cols + ") VALUES (" + values + ");";
                command.Prepare();

                command.Parameters.AddWithValue("@userindex", userindx);
                command.Parameters.AddWithValue("@date", DateTime.Now.ToLocalTime());
                command.Parameters.AddWithValue("@serialnumber", pi.SerialNumber);
                command.Parameters.AddWithValue("@printsize", pj.PrintSize.ToString());
                // A duplex job records its page and maximum page; otherwise both counts fall back
                // to the PrintCopies setting. Example: duplexpage 0, duplexmaxpage 0 and
                // PrintCopies 3 store 3 and 3, while duplexpage 2 and duplexmaxpage 4 store 2 and
                // 4.
                command.Parameters.AddWithValue("@printcount", (pj.duplexpage > 0) ? pj.duplexpage : Settings.Instance.GetInt("PrintCopies"));
                command.Parameters.AddWithValue("@totalprints", (pj.duplexmaxpage > 0) ? pj.duplexmaxpage : Settings.Instance.GetInt("PrintCopies"));
                command.Parameters.AddWithValue("@lifecounter", pi.LifeCounter.ToString());
                // The UseICM flag is passed as a bool parameter into the varchar column icmused.
                command.Parameters.AddWithValue("@icmused", Settings.Instance.GetBool("UseICM"));
                command.Parameters.AddWithValue("@medialotdata", pi.MediaLotNo);
                command.Parameters.AddWithValue("@printertype", pi.PrinterType.ToString());

                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error("Update Print Job" + ex.Message);
                userindx = -1;
            }
 
        }
    }

    

    /// <summary>
    /// Holds one column definition and renders its SQL type clause; the nullability text comes from
    /// isNull, except for int columns, where IsIndex decides it.
    /// </summary>
    class DbColumn
    {
        private DbBuilder.ColTypes colType;
        private bool  isnull;

        public string colName { get; set; }
        public int charLen = 0;
        public bool IsIndex { get; set; }
        public bool isPrimary { get; set; }

        /// <summary>
        /// Returns " not null" or " null ", including the leading space that the ColType formats
        /// rely on.
        /// </summary>
        public string isNull
        {
            get
            {
              if ( !isnull ) return" not null";
                return " null ";
            }
        }
        
        public string ColType
        {
            get
            {
                // Example: a varchar column with charLen 10 and isnull true yields " varchar(10)
                // null ", an index int yields " int(11) not null ", and an unlisted type yields an
                // empty string.
                switch ( colType )
                {
                    case DbBuilder.ColTypes.ctint:
                        // The isnull flag plays no part here, so a non-index int is always
                        // rendered nullable.
                        return " int(11) " +   (IsIndex ? "not null " : "null");
                    case DbBuilder.ColTypes.ctvarchar:
                        return String.Format( " varchar({0}) {1}" , charLen , isNull );
                    case DbBuilder.ColTypes.ctdatetime: 
                        return "datetime " + isNull; 
                    default: return "";
                }
            }
        }

        public DbColumn(DbBuilder.ColTypes type ,string columnName ,bool isIndex = false, bool isPrimary = false, int charlen = 0, bool isnull = true )
        {
            colType = type;
            colName = columnName;
            IsIndex = isIndex;
            charLen = charlen;
            this.isnull = isnull;
            this.isPrimary = isPrimary;

        }
    }
}
