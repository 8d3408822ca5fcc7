namespace PelroZa
{
    /// <summary>
    /// Plain holder for one product group record; setters do no validation, so null or over-length
    /// names pass through.
    /// </summary>
    public class GroupDetail
    {
        /// <summary>
        /// Full Code of Groupnames eg: 1111
        /// </summary>
        private string itemClassCode;
        /// <summary>
        /// Full group code kept as text, so leading zeros survive.
        /// </summary>
        public string ItemClassCode
        {
            get { return itemClassCode; }
            set { itemClassCode = value; }
        }

        /// <summary>
        /// Name of Groupnames eg: مرکبات
        /// DataType: Nvarchar(60)
        /// </summary>
        private string itemClassName;
        /// <summary>
        /// Meant for an Nvarchar(60) column; longer names are not trimmed here.
        /// </summary>
        public string ItemClassName
        {
            get { return itemClassName; }
            set { itemClassName = value; }
        }
        /// <summary>
        /// Name of Groupnames eg: GROUPNAME
        /// DataType: Nvarchar(60)
        /// </summary>
        private string descriptions;
        public string Descriptions
        {
            get { return descriptions; }
            set { descriptions = value; }
        }
    }
}
