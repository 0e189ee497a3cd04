/*
 * Tests dbSqlite against a new database file for each test. The constructor creates the file from
 * the embedded schema and points DBFile at it, and Dispose closes the connection before deleting
 * the file. The tests cover the seed rows, scalar defaults, column typing and order, blob round
 * trips, reconnecting when the setting changes, and errors reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EasyInvoice;
using Xunit;

namespace EasyInvoice.Tests
{
    /// <summary>
    /// Each test works on its own new database, created as the Database dialog creates one.
    /// </summary>
    public class DbSqliteTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named file in
        /// the temp folder.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        public DbSqliteTests()
        {
            dbSqlite.CreateDatabase(file);
            // Connection() compares this path with the file it last opened, so changing the path
            // makes the next query connect here.
            EasyInvoice.Properties.Settings.Default.DBFile = file;
        }

        public void Dispose()
        {
            // The connection is closed first because it would otherwise keep the file open and the
            // delete could fail.
            dbSqlite.CloseConnection();
            File.Delete(file);
        }

        [Fact]
        public void NewDatabaseHoldsWhatTheStartNeeds()
        {
            // Login compares the Base64 of the typed password; the README's first password is "admin".
            DataTable users = dbSqlite.ExecuteReader("SELECT * FROM tblusers WHERE Username = 'Admin';");
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("admin")), users.Rows[0]["UserPassword"]);
            Assert.Equal("1", users.Rows[0]["AccessAdmin"].ToString());

            // Settings rows are read by position: currency first, refund days second.
            DataRow[] rows = dbSqlite.ExecuteReader("SELECT * FROM tblsettings;").Select("SettingsID > 0");
            Assert.Equal(5, rows.Length);
            Assert.Equal("$", rows[0]["SettingValue"]);
            Assert.Equal("MaxDaysToRefund", rows[1]["SettingName"]);
            Assert.Equal(0.0, (double)rows[4]["SettingPercent"]);

            // The logo of company row 1 is a PNG whose image data inflates to one white pixel.
            byte[] logo = (byte[])dbSqlite.ExecuteReader("SELECT CoLogo FROM tblcompany WHERE CoID=1;").Rows[0][0];
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, logo.Take(4));
            // Finds the IDAT chunk by its type name and takes its length from the two bytes just
            // before it, the low half of PNG's four-byte big-endian length. The zlib data starts
            // right after the four-letter type.
            int idat = Encoding.ASCII.GetString(logo).IndexOf("IDAT");
            int length = (logo[idat - 2] << 8) | logo[idat - 1];
            using (var inflated = new ZLibStream(new MemoryStream(logo, idat + 4, length), CompressionMode.Decompress))
            using (var pixels = new MemoryStream())
            {
                inflated.CopyTo(pixels);
                // The inflated data is one scanline: filter byte 0, then red, green and blue at
                // 255.
                Assert.Equal(new byte[] { 0, 255, 255, 255 }, pixels.ToArray());
            }
        }

        [Fact]
        public void MaxOfAnEmptyTableIsZero()
        {
            // The first refund voucher is MAX(ID) + 1.
            Assert.Equal(0, dbSqlite.ExecuteScalar<int>("SELECT MAX(ID) FROM tblrefundvouchers;"));
            dbSqlite.ExecuteNonQuery("INSERT INTO tblrefundvouchers (RefundVoucher) VALUES ('R001-261214-00001');");
            Assert.Equal(1, dbSqlite.ExecuteScalar<int>("SELECT MAX(ID) FROM tblrefundvouchers;"));
        }

        [Fact]
        public void ReaderGivesTypedColumnsInSelectOrderAndCanBeExtended()
        {
            int count = dbSqlite.ExecuteNonQuery("INSERT INTO tblinventory (ItemUPC, ItemQty, ItemPrice) VALUES ('1', 3, 2.5), ('2', 1, 4);");
            Assert.Equal(2, count);

            DataTable dt = dbSqlite.ExecuteReader("SELECT ItemPrice, ItemUPC, ItemQty FROM tblinventory ORDER BY ItemUPC;");
            Assert.Equal(new[] { "ItemPrice", "ItemUPC", "ItemQty" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The adapter fills typed columns, so a price reads back as a double rather than as
            // text.
            Assert.IsType<double>(dt.Rows[0][0]);
            Assert.Equal(2.5, (double)dt.Rows[0]["ItemPrice"]);

            // Invoices and InvoiceDetails add RefundQty to an invoice's lines and set it on every row.
            dbSqlite.ExecuteNonQuery("INSERT INTO tblpos (ItemInv, ItemUPC, ItemQty) VALUES ('001-261214-00001', '1', 3);");
            DataTable lines = dbSqlite.ExecuteReader("SELECT * FROM tblpos WHERE ItemInv = '001-261214-00001';");
            // A column added without a type holds strings, so the 0 assigned below reads back as
            // "0".
            lines.Columns.Add("RefundQty");
            foreach (DataRow row in lines.Rows)
            {
                row["RefundQty"] = 0;
            }
            Assert.Equal("0", lines.Rows[0]["RefundQty"]);
        }

        [Fact]
        public void AttachmentComesBackWhole()
        {
            // Stored as ExpenseAttachement stores it: code and bytes as parameters.
            byte[] document = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            // The 70,000 bytes go past 65,535, and i * 7 wraps so their values vary; the array
            // goes in as a parameter, not as SQL text.
            dbSqlite.ExecuteNonQuery("INSERT INTO tblexpenseattachements (ExpenseCode, ExpenseAttachment, FileName) VALUES (@code, @photo, 'scan.pdf')",
                new Dictionary<string, object> { ["@code"] = "Exp-1", ["@photo"] = document });

            DataTable dt = dbSqlite.ExecuteReader("SELECT * FROM tblexpenseattachements WHERE ExpenseCode='Exp-1';");
            Assert.Equal("scan.pdf", dt.Rows[0][3]);
            Assert.Equal(document, (byte[])dt.Rows[0]["ExpenseAttachment"]);
        }

        [Fact]
        public void ConnectionFollowsTheSettingAndClosesTwice()
        {
            Assert.Equal(1, dbSqlite.ExecuteScalar<int>("SELECT COUNT(*) FROM tblusers;"));

            string other = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            dbSqlite.CreateDatabase(other);
            EasyInvoice.Properties.Settings.Default.DBFile = other;
            // This runs on the other file only, since the setting now names it.
            dbSqlite.ExecuteNonQuery("DELETE FROM tblusers;");
            Assert.Equal(0, dbSqlite.ExecuteScalar<int>("SELECT COUNT(*) FROM tblusers;"));

            dbSqlite.CloseConnection();
            // A second close does nothing, because the connection is already null.
            dbSqlite.CloseConnection();
            EasyInvoice.Properties.Settings.Default.DBFile = file;
            // Back on the first file, the seeded user is still there, so the delete touched only
            // the other file.
            Assert.Equal(1, dbSqlite.ExecuteScalar<int>("SELECT COUNT(*) FROM tblusers;"));
            File.Delete(other);
        }

        [Fact]
        public void SavedOrdersAreDeletedThroughTheReader()
        {
            dbSqlite.ExecuteNonQuery("INSERT INTO tblsavedorders (Ref, UPC, Qty) VALUES ('S-141226093000', '1', 2), ('S-141226213000', '2', 1);");
            // Fill runs the statement even though it returns no rows, so the delete happens and an
            // empty table comes back.
            dbSqlite.ExecuteReader("DELETE FROM tblsavedorders WHERE Ref='S-141226093000'");
            Assert.Equal("S-141226213000", dbSqlite.ExecuteScalar<string>("SELECT Ref FROM tblsavedorders;"));
        }

        [Fact]
        public void SqlErrorsReachTheCaller()
        {
            // ExecuteReader has no catch, so the error from the missing table reaches the test.
            Assert.ThrowsAny<Exception>(() => dbSqlite.ExecuteReader("SELECT * FROM tblnothing;"));
        }
    }
}
