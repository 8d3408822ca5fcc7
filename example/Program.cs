using System;
using System.Collections.Generic;
using DorbevikLabelScale;

namespace Example
{
    /// <summary>
    /// Builds a shop's database, saves two PLUs and reads back what changed.
    /// Usage: dotnet run --project example -- "CONNECTION STRING"
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var shop = new PelroZa.PelroZa { ConnectonString = args[0] };
            // Table 13 only drops a trigger that a new database does not have.
            for (int table = 1; table <= 16; table++)
                if (table != 13)
                    Console.WriteLine("Table " + table + ": " + PelroZa.Result.GetResult(shop.CreateTables(table, true)));
            var plus = new List<PluItems>
            {
                new PluItems { PluNo = 1, PluName = "سیب", Group = "0", PluUnit = PluUnitType.EACH, UnitPrice = 120000,
                    ItemCode = "1", IndexBarcode = "6260000000011",
                    Text1 = "", Text2 = "", Text3 = "", Text4 = "", Text5 = "", Text6 = "", Text7 = "" },
                new PluItems { PluNo = 2, PluName = "پرتقال", Group = "0", PluUnit = PluUnitType.EACH, UnitPrice = 90000,
                    ItemCode = "2", IndexBarcode = "6260000000028",
                    Text1 = "", Text2 = "", Text3 = "", Text4 = "", Text5 = "", Text6 = "", Text7 = "" }
            };
            Console.WriteLine("Save PLUs: " + (shop.InsertSavePLUs(plus) == 0 ? "done" : "failed"));
            Console.WriteLine("Newest item stamp: " + shop.GetMaxItemTimeStampWithoutGroup());
            Console.WriteLine("Rows with barcode 6260000000011: " + shop.GetDuplicateBarcodeHyper("6260000000011"));
        }
    }
}
