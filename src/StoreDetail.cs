namespace PelroZa
 {
    /// <summary>
    /// Properties carry the same names as the DORBEVIK_Store columns.
    /// </summary>
    public class StoreDetail
    {
        public StoreDetail()
        {

        }
        public string StoreCode { get; set; }
        public string StoreName { get; set; }
        public string Descriptions { get; set; }
    }
}
