namespace DorbevikLabelScale
{
    /// <summary>
    /// One product as the scale keeps it; each property carries a DORBEVIK_Item column's value.
    /// </summary>
    public class PluItems
    {
        private int pluNo;
        /// <summary>
        /// PLU number on the scale; the key of InsertSavePLUs.
        /// </summary>
        public int PluNo
        {
            get { return pluNo; }
            set { pluNo = value; }
        }

        private string pluName;
        /// <summary>
        /// Product name, written to PluName nvarchar(100).
        /// </summary>
        public string PluName
        {
            get { return pluName; }
            set { pluName = value; }
        }

        private int unitPrice;
        /// <summary>
        /// Whole price per unit, written to the int UnitPrice column.
        /// </summary>
        public int UnitPrice
        {
            get { return unitPrice; }
            set { unitPrice = value; }
        }

        private PluUnitType pluUnit;
        /// <summary>
        /// Unit of sale, stored as its int code in PluUnit.
        /// </summary>
        public PluUnitType PluUnit
        {
            get { return pluUnit; }
            set { pluUnit = value; }
        }

        private string group;
        /// <summary>
        /// Item class code, written to ItemClassCode; it must name a DORBEVIK_ItemClass row.
        /// </summary>
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        private int printFormat;
        public int PrintFormat
        {
            get { return printFormat; }
            set { printFormat = value; }
        }

        private int pluCost;
        public int PluCost
        {
            get { return pluCost; }
            set { pluCost = value; }
        }

        private int barFormat;
        public int BarFormat
        {
            get { return barFormat; }
            set { barFormat = value; }
        }

        private int barFlags;
        public int BarFlags
        {
            get { return barFlags; }
            set { barFlags = value; }
        }

        private string itemCode;
        /// <summary>
        /// Written to ItemCode varchar(10).
        /// </summary>
        public string ItemCode
        {
            get { return itemCode; }
            set { itemCode = value; }
        }

        private string indexBarcode;
        /// <summary>
        /// Purchase barcode as text; the key of InsertSavePLUsHyper.
        /// </summary>
        public string IndexBarcode
        {
            get { return indexBarcode; }
            set { indexBarcode = value; }
        }

        private double tare;
        public double Tare
        {
            get { return tare; }
            set { tare = value; }
        }

        private int shelfDate;
        public int ShelfDate
        {
            get { return shelfDate; }
            set { shelfDate = value; }
        }

        private int shelfDatePrint;
        public int ShelfDatePrint
        {
            get { return shelfDatePrint; }
            set { shelfDatePrint = value; }
        }

        private int saleDatePrint;
        public int SaleDatePrint
        {
            get { return saleDatePrint; }
            set { saleDatePrint = value; }
        }

        private int saleTimePrint;
        public int SaleTimePrint
        {
            get { return saleTimePrint; }
            set { saleTimePrint = value; }
        }

        private int pluMode;
        /// <summary>
        /// Written to the OnlyTare column.
        /// </summary>
        public int PluMode
        {
            get { return pluMode; }
            set { pluMode = value; }
        }

        private double taxRate;
        public double TaxRate
        {
            get { return taxRate; }
            set { taxRate = value; }
        }

        private string text1;
        public string Text1
        {
            get { return text1; }
            set { text1 = value; }
        }

        private string text2;
        public string Text2
        {
            get { return text2; }
            set { text2 = value; }
        }

        private string text3;
        public string Text3
        {
            get { return text3; }
            set { text3 = value; }
        }

        private string text4;
        public string Text4
        {
            get { return text4; }
            set { text4 = value; }
        }

        private string text5;
        public string Text5
        {
            get { return text5; }
            set { text5 = value; }
        }

        private string text6;
        public string Text6
        {
            get { return text6; }
            set { text6 = value; }
        }

        private string text7;
        public string Text7
        {
            get { return text7; }
            set { text7 = value; }
        }

        private int deleteFlag;
        public int DeleteFlag
        {
            get { return deleteFlag; }
            set { deleteFlag = value; }
        }
    }
}
