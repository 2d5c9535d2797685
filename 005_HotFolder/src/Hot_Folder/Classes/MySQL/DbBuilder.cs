using System;
using System.Collections.Generic;

namespace Hot_Folder.Classes.MySQL
{
    /// <summary>
    /// Builds one CREATE TABLE statement from the columns added. A primary column is NOT NULL and
    /// becomes the table's PRIMARY KEY, so that a later ALTER can make it AUTO_INCREMENT. A table
    /// that already exists is left as it is (IF NOT EXISTS), so only the missing ones are created.
    /// </summary>
    class DbBuilder
    {
        public enum ColTypes
        {
            ctint,
            ctvarchar,
            ctdatetime
        }

        private string tableName;
        private List<DbColumn> columns = new List<DbColumn>();

        public void StartTable(string name)
        {
            tableName = name;
            columns.Clear();
        }

        public void AddColumn(ColTypes type, string columnName, bool isIndex, bool isPrimary, int charlen, bool isnull)
        {
            // A primary key is an index too, which makes an int column NOT NULL.
            columns.Add(new DbColumn(type, columnName, isIndex || isPrimary, isPrimary, charlen, isnull));
        }

        public string BuildSQL()
        {
            List<string> parts = new List<string>();
            foreach (DbColumn col in columns)
                parts.Add("`" + col.colName + "`" + col.ColType);
            foreach (DbColumn col in columns)
            {
                if (col.isPrimary)
                    parts.Add("PRIMARY KEY (`" + col.colName + "`)");
            }
            return "CREATE TABLE IF NOT EXISTS `" + tableName + "` (" + String.Join(", ", parts) + ")";
        }
    }
}
