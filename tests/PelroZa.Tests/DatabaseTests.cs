/*
 * Runs the PelroZa methods the way a caller would, each against a TdsServer that belongs to a
 * single test instance, and then checks the rows they leave behind. xUnit builds a new
 * DatabaseTests for every fact and disposes it afterwards, so no server or table is shared between
 * tests. Build creates the tables. Exec seeds rows the way other programs would, and Rows reads
 * back what the library wrote, both over plain SqlConnection with the same connection string. Most
 * tests depend on call order: Build comes first, and timestamps are read before the writes they
 * are compared against.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using DorbevikLabelScale;
using SqlServer;
using Xunit;

namespace PelroZa.Tests
{
    /// <summary>
    /// The library's methods as a caller runs them, each on a fresh database of the stand-in SQL
    /// Server; rows that other programs write are written here with parameterized SQL.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The connection string takes the port from server.Port, not from the value passed here.
        /// </summary>
        private readonly TdsServer server = new TdsServer(0);
        private readonly PelroZa db;

        public DatabaseTests()
        {
            // A wrong port or catalog here makes every library call return its error value, as the
            // unset instance in the failure test shows.
            db = new PelroZa { ConnectonString = $"Data Source=127.0.0.1,{server.Port};Initial Catalog=Test;User ID=sa;Password=x" };
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private void Build()
        {
            // Table 13 is skipped because creating it returns 1 even on an empty database, as the
            // first test asserts; every other table must return 0.
            foreach (int table in Enumerable.Range(1, 16).Where(t => t != 13))
                Assert.Equal(0, db.CreateTables(table, true));
        }

        private void Exec(string sql, params object[] values)
        {
            using (var con = new SqlConnection(db.ConnectonString))
            using (var cmd = new SqlCommand(sql, con))
            {
                con.Open();
                // Values bind by position to @p0, @p1 and so on, so the SQL text must use exactly
                // those names; with no values nothing is added.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of a query, fields joined by commas and rows by semicolons.
        /// </summary>
        private string Rows(string sql)
        {
            var rows = new List<string>();
            using (var con = new SqlConnection(db.ConnectonString))
            using (var cmd = new SqlCommand(sql, con))
            {
                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        rows.Add(string.Join(",", Enumerable.Range(0, dr.FieldCount).Select(i => Convert.ToString(dr[i], CultureInfo.InvariantCulture))));
            }
            // A query with no rows yields "", which the trigger test relies on.
            return string.Join(";", rows);
        }

        private void AddLog(string deviceNo, string identify, int fid, int subId, int unit, double amount)
        {
            // The arguments are passed as amount then unit, so @p4 is Amount and @p5 is Unit,
            // matching the column order. The fixed values SID 7, Salesman 4, PLU 11, UnitPrice
            // 2000 and TotalPrice 5000 reappear in the trigger test as ReceiptNo, ClerkNo, PluNo,
            // Uprice and ActPrice.
            Exec("insert into DORBEVIK_Logs (DeviceNo, Identify, DateTime, FID, SID, Salesman, SubID, TotalPrice, PLU, Class, Dept, Amount, Unit, LogType, Tax, UnitPrice, CoFID, PLUName) " +
                "values (@p0, @p1, '2026-12-13 10:00:00', @p2, 7, 4, @p3, 5000, 11, 0, 0, @p4, @p5, 0, 9, 2000, 0, N'سیب')", deviceNo, identify, fid, subId, amount, unit);
        }

        private static PluItems Plu(int pluNo, string barcode, string name)
        {
            // UnitPrice 1000 + pluNo makes each row recognisable, for example Plu(7, ...) saves
            // 1007. The texts are empty strings because a null text makes InsertSavePLUs fail.
            return new PluItems
            {
                PluNo = pluNo, IndexBarcode = barcode, PluName = name, Group = "0", PluUnit = PluUnitType.EACH, UnitPrice = 1000 + pluNo,
                ItemCode = pluNo.ToString(), Tare = 0.5, TaxRate = 9, Text1 = "", Text2 = "", Text3 = "", Text4 = "", Text5 = "", Text6 = "", Text7 = ""
            };
        }

        [Fact]
        public void CreateTablesBuildsEachTableOnceInBothLayouts()
        {
            for (int table = 1; table <= 16; table++)
                Assert.Equal(table == 13 ? 1 : 0, db.CreateTables(table, true));
            // A second create of an existing table returns 1.
            Assert.Equal(1, db.CreateTables(1, true));
            Exec("drop table DORBEVIK_Total");
            // After DORBEVIK_Total is dropped, creating table 2 with false must succeed again.
            Assert.Equal(0, db.CreateTables(2, false));
        }

        [Fact]
        public void DeleteTriggersStopsTheLogRowsAndCanBeRepeated()
        {
            Build();
            Assert.Equal(0, db.DeleteTriggers());
            // Removing triggers that are already gone still returns 0.
            Assert.Equal(0, db.DeleteTriggers());
            AddLog("12", "scale", 345, 3, 2, 2);
            // With the triggers removed, a log row produces no Total or Detail row.
            Assert.Equal("", Rows("select ItemBarcode from DORBEVIK_Total union all select ItemBarcode from DORBEVIK_Detail"));
        }

        [Fact]
        public void HotKeysReportChangesAfterAStamp()
        {
            Build();
            Exec("insert into DORBEVIK_ItemClass (ItemClassCode, ItemClassName) values ('1', N'میوه')");
            Exec("insert into DORBEVIK_KeyAssignment (ItemClassCode, PageNo, KeyNo, PluNo) values ('0', 1, 1, 10), ('1', 1, 2, 11)");
            // The stamp is read before the update, so only the changed key assignment is newer
            // than it.
            string before = db.GetMaxKeyTimeStampWithoutGroup();
            Exec("update DORBEVIK_KeyAssignment set PluNo = 12 where KeyNo = 2");
            string newest = db.GetMaxKeyTimeStampWithoutGroup();
            // These calls return 0 when rows changed after the stamp are found and 1 when none
            // are. Class "1" holds the updated key and class "0" does not.
            Assert.Equal(0, db.GetHotKeysWithoutGroup(before));
            Assert.Equal(0, db.GetHotKeysAclasWithoutGroup(before));
            Assert.Equal(0, db.GetAutoHotKeysAclas("1", before));
            Assert.Equal(1, db.GetAutoHotKeysAclas("0", before));
            Assert.Equal(1, db.GetHotKeysWithoutGroup(newest));
            Assert.Equal(1, db.GetHotKeysAclasWithoutGroup(newest));
        }

        [Fact]
        public void NewestStampsGrowWithEachChangeAndAreEmptyWithoutRows()
        {
            Build();
            // With no rows, both stamp readers return "" rather than "0".
            Assert.Equal("", db.GetMaxItemTimeStampWithoutGroup());
            Assert.Equal("", db.GetMaxKeyTimeStamp("0"));
            Assert.Equal(0, db.InsertSavePLUs(new List<PluItems> { Plu(1, "111", "a"), Plu(2, "222", "b") }));
            string items = db.GetMaxItemTimeStampWithoutGroup();
            Exec("insert into DORBEVIK_KeyAssignment (ItemClassCode, PageNo, KeyNo, PluNo) values ('0', 1, 1, 1), ('0', 1, 2, 2)");
            string keys = db.GetMaxKeyTimeStampWithoutGroup();
            // Stamps parse as integers and grow across tables, so the key inserts made after the
            // items read higher.
            Assert.True(int.Parse(keys) > int.Parse(items));
            Assert.Equal(keys, db.GetMaxKeyTimeStamp("0"));
            Exec("update DORBEVIK_Item set UnitPrice = 5 where PluNo = 1");
            Assert.True(int.Parse(db.GetMaxItemTimeStamp("0")) > int.Parse(keys));
            // All Plu items are in group "0", so the grouped and ungrouped stamps agree, and group
            // "1" has none.
            Assert.Equal(db.GetMaxItemTimeStamp("0"), db.GetMaxItemTimeStampWithoutGroup());
            Assert.Equal("", db.GetMaxItemTimeStamp("1"));
        }

        [Fact]
        public void LastSendStampsGoIntoThatScaleOnly()
        {
            Build();
            Exec("insert into DORBEVIK_Scale (ScaleID, ScaleIP) values (1, '127.0.0.11'), (2, '127.0.0.12')");
            Assert.Equal(0, db.InsertLastSendItems("41", "127.0.0.11"));
            Assert.Equal(0, db.InsertLastSendKey("42", "127.0.0.11"));
            // Only the scale whose ScaleIP matches is written; scale 2 keeps 0 in both columns.
            Assert.Equal("1,41,42;2,0,0", Rows("select ScaleID, LastSendItem, LastSendKey from DORBEVIK_Scale order by ScaleID"));
        }

        [Fact]
        public void LastFIDIsTheHighestOfTheDevice()
        {
            Build();
            AddLog("12", "scale-a", 5, 1, 2, 1);
            AddLog("12", "scale-a", 9, 1, 2, 1);
            AddLog("13", "scale-b", 20, 1, 2, 1);
            // The 9 comes from the highest FID among rows with Identify "scale-a"; the FID 20 row
            // has another Identify, and an unknown Identify gives "0".
            Assert.Equal("9", db.GetLastFID("scale-a"));
            Assert.Equal("0", db.GetLastFID("scale-c"));
        }

        [Fact]
        public void AccountingProductsAreImportedOnceAndThenUpdated()
        {
            Build();
            Exec("create table ViewProductScale (Name nvarchar(50), Code int, Price float, ItemType int)");
            Exec("insert into ViewProductScale values (@p0, 0, 1, 4), (@p1, 10, 1200, 4), (@p2, 11, 900, 5), (@p3, 12, 500, 6)", "none", "apple", "pear", "plum");
            List<PluItems> items = db.GetHolooPLU();
            // The Code 0 row is left out of the imported list.
            Assert.Equal(new[] { 10, 11, 12 }, items.Select(i => i.PluNo));
            // Per the expected rows, ItemType 4 is saved as PluUnit 1, type 5 as 2 and type 6 as
            // 0.
            Assert.Equal(0, db.InsertHolooItems(items, 4, 5));
            items[0].UnitPrice = 1300;
            // The second import updates the price of PluNo 10 to 1300 instead of adding rows.
            Assert.Equal(0, db.InsertHolooItems(items, 4, 5));
            Assert.Equal("0,10,1,1300,apple,10;0,11,2,900,pear,11;0,12,0,500,plum,12", Rows("select ItemClassCode, PluNo, PluUnit, UnitPrice, PluName, ItemCode from DORBEVIK_Item order by PluNo"));
        }

        [Fact]
        public void SavedPLUsAreKeyedOnPluNoOrOnTheirBarcode()
        {
            Build();
            Assert.Equal(0, db.InsertSavePLUs(new List<PluItems> { Plu(1, "111", "a"), Plu(2, "222", "b") }));
            // InsertSavePLUs matches on PluNo, so row 1 takes barcode 333 and name c.
            Assert.Equal(0, db.InsertSavePLUs(new List<PluItems> { Plu(1, "333", "c") }));
            // InsertSavePLUsHyper matches on barcode, so PLU 7 replaces the row that held 222 and
            // PluNo 2 disappears.
            Assert.Equal(0, db.InsertSavePLUsHyper(new List<PluItems> { Plu(7, "222", "d"), Plu(8, "444", "e") }));
            Assert.Equal("1,333,c,1001,0.5;7,222,d,1007,0.5;8,444,e,1008,0.5", Rows("select PluNo, IndexBarcode, PluName, UnitPrice, Tare from DORBEVIK_Item order by PluNo"));
            Exec("insert into DORBEVIK_Item (PluNo, IndexBarcode) values (9, '444')");
            // Adding a second row with barcode 444 makes the duplicate count 2.
            Assert.Equal(2, db.GetDuplicateBarcodeHyper("444"));
        }

        [Fact]
        public void LogTriggersWriteTotalAndDetailRows()
        {
            Build();
            AddLog("12", "scale", 345, 3, 2, 2);
            AddLog("12", "scale", 346, 1, 3, 1.25);
            // NTrans follows SubID. The ItemBarcode equals the TotalBarcode with two extra digits
            // after the leading 25 taken from SubID (03, 01).
            Assert.Equal("1,12,7,4,3,25012000000345,2503012000000345;2,12,7,4,1,25012000000346,2501012000000346",
                Rows("select TotalID, ScaleID, ReceiptNo, ClerkNo, NTrans, TotalBarcode, ItemBarcode from DORBEVIK_Total order by TotalID"));
            // With Unit 2 the amount lands in QTY, and with Unit 3 it lands in Weight (1.25).
            Assert.Equal("1,2503012000000345,11,2,0,2000,5000;2,2501012000000346,11,0,1.25,2000,5000",
                Rows("select TotalID, ItemBarcode, PluNo, QTY, Weight, Uprice, ActPrice from DORBEVIK_Detail order by TotalID"));
        }

        [Fact]
        public void FailingCallsReturnTheirErrorValueAndLogTheMethod()
        {
            // This instance has no connection string, so each call fails and returns its own error
            // value: 1, "", "0", an empty list or 0.
            var unset = new PelroZa();
            string log = Path.GetDirectoryName(typeof(PelroZa).Assembly.Location) + "\\" + "LogErrors.txt";
            // Reading starts at the log's earlier length, so lines left by previous runs can't
            // satisfy the matches.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            Assert.Equal(1, unset.CreateTables(1, false));
            Assert.Equal(1, unset.DeleteTriggers());
            Assert.Equal(1, unset.GetHotKeysWithoutGroup("0"));
            Assert.Equal("", unset.GetMaxKeyTimeStampWithoutGroup());
            Assert.Equal("0", unset.GetLastFID("scale"));
            Assert.Equal(1, unset.InsertLastSendItems("1", "127.0.0.11"));
            Assert.Empty(unset.GetHolooPLU());
            Assert.Equal(0, unset.GetDuplicateBarcodeHyper("111"));
            string written;
            // FileShare.ReadWrite allows the read while the log is also open for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                written = reader.ReadToEnd();
            }
            foreach (string method in new[] { "CreateTables", "DeleteTriggers", "GetHotKeysWithoutGroup", "GetMaxKeyTimeStampWithoutGroup", "GetLastFID", "InsertLastSendItems", "GetHolooPLU", "GetDuplicateBarcodeHyper" })
                Assert.Matches(@"\d+:\d+:\d+ - \d+/\d+/\d+: Error Happend in " + method + " ,", written);
        }

        [Fact]
        public void APluWithANullTextIsNotSaved()
        {
            Build();
            PluItems item = Plu(1, "111", "a");
            item.Text3 = null;
            // A null Text3 makes the save return 1, and no row with barcode 111 is written.
            Assert.Equal(1, db.InsertSavePLUs(new List<PluItems> { item }));
            Assert.Equal(0, db.GetDuplicateBarcodeHyper("111"));
        }
    }
}
