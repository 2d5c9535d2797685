/*
 * Checks PrinterStatusMySql's Connect and UpdatePrintJob against a live database. The instance
 * constructor drops the three hfp_ tables before each test, each test calls Connect before logging
 * anything, and Query then reads the tables back through a connection of its own. PrintPage logs
 * one duplex page for the fixed printer that Printer describes, and the last test checks those
 * values column by column. The static constructor makes sure Settings is loaded before the first
 * Query reads the server address and port from it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.CompilerServices;
using Hot_Folder.Classes.MySQL;
using HotFolderPrints.Commons;
using MySqlConnector;
using TorteNia.Classes.Printers;
using TorteNia.Classes.Printers.Definitions;
using Xunit;

// The test classes share the program folder, the working directory and the Settings singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HotFolder.Tests
{
    /// <summary>
    /// Online logging against the MariaDB (or MySQL) server the settings name (127.0.0.1:3306),
    /// database eddb with the user and password of the config file's DatabaseUser and
    /// DatabasePassword, as .ci/run and the README prepare it. Each test starts without the three
    /// tables.
    /// </summary>
    public class OnlineLoggingTests
    {
        /// <summary>
        /// This runs before the instance constructor's first Query, which already reads
        /// Settings.Instance.
        /// </summary>
        static OnlineLoggingTests()
        {
            // The program folder and Settings (loaded once per process) are HotFolderTests' own.
            RuntimeHelpers.RunClassConstructor(typeof(HotFolderTests).TypeHandle);
        }

        public OnlineLoggingTests()
        {
            // xUnit creates a new instance for each test, so this drop runs before every test. IF
            // EXISTS keeps it from failing on a fresh database or after a test that has already
            // dropped one table.
            Query("DROP TABLE IF EXISTS hfp_users, hfp_user_printers, hfp_user_printjobs");
        }

        /// <summary>
        /// Runs one statement on a connection of its own; returns the rows, each column as text.
        /// </summary>
        private static List<string[]> Query(string sql)
        {
            // The database is fixed to eddb. If DatabaseUser or DatabasePassword is missing from
            // the config, string.Format writes an empty value in its place.
            string cn = string.Format("server={0};port={1};user={2};password={3};database=eddb",
                Settings.Instance.GetString(Settings.ServerIPAddress), Settings.Instance.GetString(Settings.ServerPortNumber),
                ConfigurationManager.AppSettings["DatabaseUser"], ConfigurationManager.AppSettings["DatabasePassword"]);
            // Each call opens and disposes its own connection, so nothing is shared with the
            // connection that PrinterStatusMySql holds.
            using (MySqlConnection connection = new MySqlConnection(cn))
            {
                connection.Open();
                // ExecuteReader also runs statements such as DROP TABLE, which return no rows, so
                // the list comes back empty.
                using (MySqlDataReader reader = new MySqlCommand(sql, connection).ExecuteReader())
                {
                    List<string[]> rows = new List<string[]>();
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
                        rows.Add(row);
                    }
                    return rows;
                }
            }
        }

        /// <summary>
        /// These values reappear in the expected row of APrintedPageAddsARowWithTheJobsValues.
        /// </summary>
        private static PrinterInfo Printer()
        {
            PrinterInfo pi = new PrinterInfo();
            pi.Name = "DS80D";
            pi.SerialNumber = "DS80D-0001";
            pi.PaperType = 232;
            pi.LifeCounter = 1234;
            pi.MediaLotNo = "8X12D-0001";
            pi.PrinterType = PrinterTypes.DS80D;
            return pi;
        }

        private static void PrintPage(PrinterStatusMySql mySql, int page, int pages)
        {
            // Only the print size and the two duplex fields are set. For example, page 2 of 4 is
            // stored as printcount 2 and totalprints 4.
            PrintJob pj = new PrintJob(null);
            pj.PrintSize = PSize.s8x10D;
            pj.duplexpage = page;
            pj.duplexmaxpage = pages;
            mySql.UpdatePrintJob(pj, Printer());
        }

        [Fact]
        public void ConnectOnAnEmptyDatabaseCreatesTheTablesAndTheUserRow()
        {
            // Connect returns true on the empty database and leaves all three tables plus exactly
            // one hfp_users row keyed "0001" and "5000".
            Assert.True(new PrinterStatusMySql().Connect());

            List<string> tables = Query("SHOW TABLES").ConvertAll(r => r[0]);
            Assert.Contains("hfp_users", tables);
            Assert.Contains("hfp_user_printers", tables);
            Assert.Contains("hfp_user_printjobs", tables);
            List<string[]> users = Query("SELECT userkey1, userkey2 FROM hfp_users");
            Assert.Single(users);
            Assert.Equal(new[] { "0001", "5000" }, users[0]);
        }

        [Fact]
        public void ASecondConnectFindsTheSameUserRow()
        {
            Assert.True(new PrinterStatusMySql().Connect());
            PrinterStatusMySql second = new PrinterStatusMySql();
            // The second Connect must find the existing user row rather than insert a second one.
            Assert.True(second.Connect());
            PrintPage(second, 1, 2);

            List<string[]> users = Query("SELECT indexnum FROM hfp_users");
            Assert.Single(users);
            // The job logged through the second instance carries the indexnum of the only user
            // row.
            Assert.Equal(users[0][0], Query("SELECT userindex FROM hfp_user_printjobs")[0][0]);
        }

        [Fact]
        public void ConnectCreatesAMissingTableAndKeepsTheOthersRows()
        {
            PrinterStatusMySql first = new PrinterStatusMySql();
            Assert.True(first.Connect());
            PrintPage(first, 1, 2);
            // Only one table is removed, so the next Connect has to create it without touching the
            // user and job rows that are already stored.
            Query("DROP TABLE hfp_user_printers");

            Assert.True(new PrinterStatusMySql().Connect());

            Assert.Contains("hfp_user_printers", Query("SHOW TABLES").ConvertAll(r => r[0]));
            Assert.Single(Query("SELECT indexnum FROM hfp_users"));
            Assert.Single(Query("SELECT indexnum FROM hfp_user_printjobs"));
        }

        /// <summary>
        /// Connect again on the same instance, as after a lost connection: the tables are made
        /// through the new connection.
        /// </summary>
        [Fact]
        public void AReconnectCreatesAMissingTableOnTheNewConnection()
        {
            PrinterStatusMySql mySql = new PrinterStatusMySql();
            Assert.True(mySql.Connect());
            Query("DROP TABLE hfp_user_printers");

            // Connect is called again on the same instance, and the missing table has to appear
            // through that new connection.
            Assert.True(mySql.Connect());

            Assert.Contains("hfp_user_printers", Query("SHOW TABLES").ConvertAll(r => r[0]));
        }

        [Fact]
        public void APrintedPageAddsARowWithTheJobsValues()
        {
            PrinterStatusMySql mySql = new PrinterStatusMySql();
            Assert.True(mySql.Connect());
            // Together with the one second added at the end, this margin keeps a date stored to
            // whole seconds within the checked range.
            DateTime before = DateTime.Now.AddSeconds(-1);

            PrintPage(mySql, 2, 4);

            // Because hfp_users holds one row, the join pairs the job with that user, and the
            // first column reads "1" when userindex matches indexnum.
            List<string[]> jobs = Query("SELECT u.indexnum = j.userindex, j.serialnumber, j.printsize, j.printcount, j.totalprints, " +
                "j.lifecounter, j.icmused, j.medialotdata, j.printertype, j.date FROM hfp_user_printjobs j, hfp_users u");
            Assert.Single(jobs);
            // The icmused column follows the UseICM setting. The first nine columns are compared
            // here, and the date is checked on its own below.
            Assert.Equal(new[] { "1", "DS80D-0001", "s8x10D", "2", "4", "1234", Settings.Instance.GetBool(Settings.UseICM) ? "1" : "0",
                "8X12D-0001", "DS80D" }, new ArraySegment<string>(jobs[0], 0, 9));
            DateTime date = DateTime.Parse(jobs[0][9]);
            Assert.InRange(date, before, DateTime.Now.AddSeconds(1));
        }
    }
}
