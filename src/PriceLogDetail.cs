using System;

namespace PelroZa
{
    /// <summary>
    /// One price change of a weighed product, holding both old and new price.
    /// </summary>
    public class PriceLogDetail
    {

        private int  pluNo;
        /// <summary>
        /// Numeric product number; the barcode below identifies the same item as text.
        /// </summary>
        public int  PluNo
        {
            get { return pluNo; }
            set { pluNo = value; }
        }

        /// <summary>
        /// کد خرید کالا eg:9910546445129
        /// </summary>
        private string indexBarcode;
        /// <summary>
        /// Kept as a string because a 13-digit barcode overflows int.
        /// </summary>
        public string IndexBarcode
        {
            get { return indexBarcode; }
            set { indexBarcode = value; }
        }

        /// <summary>
        /// Last Price of Weight Product
        /// </summary>
        private int lastPrice;
        /// <summary>
        /// Prices are whole numbers in int, so fractional amounts cannot be stored.
        /// </summary>
        public int LastPrice
        {
            get { return lastPrice; }
            set { lastPrice = value; }
        }
        /// <summary>
        /// New Price of Weight Product
        /// </summary>
        private int newPrice;
        public int NewPrice
        {
            get { return newPrice; }
            set { newPrice = value; }
        }
        /// <summary>
        /// PluName of Product
        /// </summary>
        private string pluName;
        public string PluName
        {
            get { return pluName; }
            set { pluName = value; }
        }

        /// <summary>
        /// User Name that Changed in 3000
        /// </summary>
        private string user;
        public string User
        {
            get { return user; }
            set { user = value; }
        }

        private string dateTime;
        /// <summary>
        /// Named like System.DateTime, so inside this class that type must be written fully
        /// qualified; the value is free text.
        /// </summary>
        public string DateTime
        {
            get { return dateTime; }
            set { dateTime = value; }
        }
    }
}
