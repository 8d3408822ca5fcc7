/*
 * Moves scale item and hot-key data between SQL Server tables and views and reports when that data
 * has changed. Each method opens its own connection from ConnectonString and runs one
 * parameterised statement, either once or once per item. On any exception it logs through
 * CreateErrorLog.InsertErrorLog and returns a fallback value instead of throwing. The timestamp
 * readers return max(LastUpdate) as text, the change checks compare LastUpdate with a given time,
 * and InsertLastSendItems and InsertLastSendKey record a time for a scale's IP. GetHolooPLU reads
 * items from ViewProductScale in a form that InsertHolooItems can write into DORBEVIK_ViewPlu, and
 * the connection string is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using DorbevikLabelScale;


namespace PelroZa
{
    public partial class PelroZa
    {
        /// <summary>
        /// Returns 0 when at least one DORBEVIK_ViewKey row has a LastUpdate later than Times and
        /// an ItemClassCode equal to groups. It returns 1 otherwise, and also on error. The
        /// selected columns are never read.
        /// </summary>
        public Int32 GetAutoHotKeysAclas(string groups, string Times)
        {
            // 1 is the "nothing newer" answer, and the catch block returns it too, so a database
            // failure looks the same as no changes.
            Int32 result = 1;
            try
            {
                string query = "select PageNo, KeyNo,PluNo from DORBEVIK_ViewKey where LastUpdate > @Times and ItemClassCode = @ItemClassCode;";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        // A null Times is sent as DBNull, and no comparison with NULL is true in
                        // SQL, so a null Times always yields 1. A non-null string goes as an
                        // nvarchar parameter, which SQL Server must convert to LastUpdate's type
                        // before comparing.
                        cmd.Parameters.AddWithValue("@Times", (object)Times ?? DBNull.Value);
                        // A null group becomes the empty string, which matches only rows whose
                        // ItemClassCode is empty.
                        cmd.Parameters.AddWithValue("@ItemClassCode", groups ?? "");
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            // Every row is read only to set the same flag, so the number of
                            // matching rows does not change the result.
                            while (dr.Read())
                            {
                                result = 0;
                            }
                        }
                        con.Close();
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetAutoHotKeysAclas", "", e.Message);
                return result;
            }
        }
        /// <summary>
        /// Same change check as GetAutoHotKeysAclas, but over the keys of every group. It decides
        /// from HasRows alone, without reading any rows.
        /// </summary>
        public Int32 GetHotKeysWithoutGroup(string Times)
        {
            Int32 result = 1;
            try
            {
                string query = "select PageNo, KeyNo,PluNo from DORBEVIK_ViewKey where LastUpdate > @Times ;";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@Times", (object)Times ?? DBNull.Value);
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            result = 0;
                        }
                        con.Close();
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetHotKeysWithoutGroup", "", e.Message);
                return result;
            }
        }
        /// <summary>
        /// Same result as GetHotKeysWithoutGroup, reached by reading every matching row. It returns
        /// 0 when any key's LastUpdate is later than Times, and 1 otherwise or on error.
        /// </summary>
        public Int32 GetHotKeysAclasWithoutGroup(string Times)
        {
            Int32 result = 1;
            try
            {
                string query = "select PageNo, KeyNo, PluNo from DORBEVIK_ViewKey where LastUpdate > @Times ;";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@Times", (object)Times ?? DBNull.Value);
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                result = 0;
                            }
                        }
                        con.Close();
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetHotKeysAclasWithoutGroup", "", e.Message);
                return result;
            }
        }
        /// <summary>
        /// Stores LastUpdate in the LastSendItem column of the DORBEVIK_Scale row whose ScaleIP
        /// equals IP.
        /// </summary>
        public Int32 InsertLastSendItems(string LastUpdate,string IP)
        {
            try
            {
                string strcom = "update DORBEVIK_Scale set LastSendItem = @LastSendItem where ScaleIP = @ScaleIP";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(strcom, con))
                    {
                        con.Open();
                        // Null arguments become empty strings, so the statement always has a value
                        // for each parameter.
                        cmd.Parameters.AddWithValue("@LastSendItem", LastUpdate ?? "");
                        cmd.Parameters.AddWithValue("@ScaleIP", IP ?? "");
                        // The affected-row count is ignored, so an IP with no matching row still
                        // returns Messages.Done. Only an exception gives Messages.CannotAccessSQL.
                        cmd.ExecuteNonQuery();
                        con.Close();
                        return (int)Messages.Done;
                    }
                }

            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("InsertLastSendItems", "", e.Message);
                return (int)Messages.CannotAccessSQL;
            }
        }
        /// <summary>
        /// Same as InsertLastSendItems but writes the LastSendKey column. It also returns
        /// Messages.Done when no scale row has that IP.
        /// </summary>
        public Int32 InsertLastSendKey(string LastUpdate,string IP)
        {
            try
            {
                string strcom = "update DORBEVIK_Scale set LastSendKey = @LastSendKey where ScaleIP = @ScaleIP";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(strcom, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@LastSendKey", LastUpdate ?? "");
                        cmd.Parameters.AddWithValue("@ScaleIP", IP ?? "");
                        cmd.ExecuteNonQuery();
                        con.Close();
                        return (int)Messages.Done;
                    }
                }

            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("InsertLastSendKey", "", e.Message);
                return (int)Messages.CannotAccessSQL;
            }
        }
        /// <summary>
        /// Returns the latest LastUpdate among the DORBEVIK_ViewPlu rows of one group, as text. It
        /// returns the empty string both when the group has no rows and when the query fails.
        /// </summary>
        public string GetMaxItemTimeStamp(string Group)
        {
            string timeStamp = "";
            try
            {
                string query = "Select max(LastUpdate) from DORBEVIK_ViewPlu where ItemClassCode = @ItemClassCode";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@ItemClassCode", Group ?? "");
                        SqlDataReader dr = cmd.ExecuteReader();

                        // An aggregate without GROUP BY always yields exactly one row, so on
                        // success this branch is always taken. When nothing matches, max is NULL
                        // and DBNull's ToString gives "", so timeStamp stays empty.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            // The text comes from the column value's own ToString, so for a date
                            // type it follows the process's current culture. Passing it back as a
                            // Times argument then relies on SQL Server parsing that text.
                            timeStamp = dr[0].ToString();
                        }
                        con.Close();
                    }

                }
                return timeStamp;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetMaxItemTimeStamp", "", e.Message);
                return timeStamp;
            }
        }
        /// <summary>
        /// Same as GetMaxItemTimeStamp across all groups: returns the newest LastUpdate of any
        /// DORBEVIK_ViewPlu row, or "" for an empty view or an error.
        /// </summary>
        public string GetMaxItemTimeStampWithoutGroup()
        {
            string timeStamp = "";
            try
            {
                string query = "Select max(LastUpdate) from DORBEVIK_ViewPlu ";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            dr.Read();

                            timeStamp = dr[0].ToString();
                        }
                        con.Close();
                    }

                }
                return timeStamp;
            }
            catch (Exception e)
            {

                CreateErrorLog.InsertErrorLog("GetMaxItemTimeStampWithoutGroup", "", e.Message);
                return timeStamp;
            }
        }
        /// <summary>
        /// Returns the latest LastUpdate among the DORBEVIK_ViewKey rows of one group, as text. It
        /// returns "" when the group has no keys or the query fails, and a null Group is matched as
        /// "".
        /// </summary>
        public string GetMaxKeyTimeStamp(string Group)
        {
            string timeStamp = "";
            try
            {
                string query = "select max(LastUpdate) from DORBEVIK_ViewKey where ItemClassCode = @ItemClassCode";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@ItemClassCode", Group ?? "");
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            dr.Read();

                            timeStamp = dr[0].ToString();
                        }
                        con.Close();
                    }

                }
                return timeStamp;
            }
            catch (Exception e)
            {

                CreateErrorLog.InsertErrorLog("GetMaxKeyTimeStamp", "", e.Message);
                return timeStamp;
            }
        }
        /// <summary>
        /// Returns the latest LastUpdate over every row of DORBEVIK_ViewKey, as text, or "" when
        /// the view is empty or the query fails.
        /// </summary>
        public string GetMaxKeyTimeStampWithoutGroup()
        {
            string timeStamp = "";
            try
            {
                string query = "select max(LastUpdate) from DORBEVIK_ViewKey ";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(query, con))
                    {
                        con.Open();
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            dr.Read();

                            timeStamp = dr[0].ToString();
                        }
                        con.Close();
                    }

                }
                return timeStamp;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetMaxKeyTimeStampWithoutGroup", "", e.Message);
                return timeStamp;
            }
        }
        /// <summary>
        /// Returns the highest FID logged in DORBEVIK_Logs for the given Identify, as text, falling
        /// back to "0".
        /// </summary>
        public string GetLastFID(string IPP)
        {
            // Starts at "0" so that an exception before the read also yields "0".
            string LastFID = "0";
            try
            {
                string lastid = "select max(FID) from DORBEVIK_Logs where Identify = @Identify";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(lastid, con))
                    {
                        con.Open();
                        cmd.Parameters.AddWithValue("@Identify", IPP ?? "");
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr.HasRows)
                        {
                            dr.Read();
                            LastFID = dr[0].ToString();
                        }
                        dr.Close();
                        con.Close();
                    }
                }
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetLastFID", "", e.Message);
            }
            // max over no rows is NULL, whose ToString is "", and that case is normalised here.
            // For example, an Identify with no log entries gives "" and then "0", while rows with
            // FID 17 and 42 give "42".
            if (LastFID == "")
                LastFID = "0";
            return LastFID;
        }
        /// <summary>
        /// Converts each ViewProductScale row into a PluItems; the SQL already skips rows with Code
        /// 0. On error it logs and returns the items converted up to that point.
        /// </summary>
        public List<PluItems> GetHolooPLU()
        {
            List<PluItems> holoo = new List<PluItems>();
            try
            {
                string sl = "select Name, Code, Price, ItemType from ViewProductScale where Code <>0";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(sl, con))
                    {
                        con.Open();
                        SqlDataReader dr = cmd.ExecuteReader();

                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                PluItems item = new PluItems();
                                // Columns are read by position in select-list order: 0 is Name, 1
                                // is Code, 2 is Price and 3 is ItemType.
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                    item.PluName = dr[0].ToString();
                                else
                                    item.PluName = "";
                                // An empty or NULL Code ends the whole loop, so this row and every
                                // row after it are left out. Int32.Parse throws on text such as
                                // "12.5" or a number beyond Int32 range, which jumps to the catch
                                // and returns the partial list.
                                if (!string.IsNullOrEmpty(dr[1].ToString()))
                                    item.PluNo = Int32.Parse(dr[1].ToString());
                                else
                                    break;
                                // Price must be integer text: "2500" sets UnitPrice to 2500, but
                                // "2500.00" fails TryParse and leaves UnitPrice unassigned. Only
                                // an empty or NULL price sets it to 0 explicitly.
                                if(!string.IsNullOrEmpty(dr[2].ToString()))
                                {
                                    int price = 0;
                                    if (Int32.TryParse(dr[2].ToString(), out price))
                                        item.UnitPrice = price;
                                }
                                else
                                    item.UnitPrice = 0;
                                // ItemType is parsed and cast to PluUnitType without a range
                                // check, so a number with no named member still becomes the
                                // PluUnit. InsertHolooItems later compares that raw number with
                                // its weightunit and pcsunit arguments. An empty or NULL ItemType
                                // becomes EACH, and a non-numeric one throws into the catch.
                                if (!string.IsNullOrEmpty(dr[3].ToString()))
                                    item.PluUnit = (PluUnitType)Int32.Parse(dr[3].ToString());
                                else
                                    item.PluUnit = PluUnitType.EACH;
                                holoo.Add(item);
                            }
                        }
                        dr.Close();
                        con.Close();
                    }
                }
                return holoo;
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetHolooPLU", "", e.Message);
                return holoo;
            }
        }
        /// <summary>
        /// Maps each item's unit onto the scale's unit code: 1 when it equals weightunit, 2 when
        /// it equals pcsunit and 0 otherwise, so callers pass the accounting system's numbers for
        /// those two units.
        /// </summary>
        public Int32 InsertHolooItems(List<PluItems> items, int weightunit, int pcsunit)
        {
            // unit is reassigned in every branch for each item, so no value carries over from the
            // previous item.
            int unit = 0;
            try
            {
                // The match is on PluNo only. New rows get ItemClassCode '0', and the update
                // branch leaves ItemClassCode untouched, so an existing row keeps whatever group
                // it already has.
                string updatestring = "if not exists (select PluNo from DORBEVIK_ViewPlu where PluNo = @PluNo)" +
                                            "insert into DORBEVIK_ViewPlu (ItemClassCode, PluNo, PluUnit, UnitPrice, PluName, ItemCode) values ('0', @PluNo, @PluUnit, @UnitPrice, @PluName, @ItemCode)" +
                                            "else update DORBEVIK_ViewPlu set PluUnit=@PluUnit, UnitPrice=@UnitPrice, PluName=@PluName, ItemCode=@ItemCode where PluNo = @PluNo ";
                
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(updatestring, con))
                    {
                        con.Open();
                        foreach (PluItems item in items)
                        {
                            // Example with weightunit 3 and pcsunit 5: PluUnit 3 gives unit 1, 5
                            // gives 2 and 7 gives 0. If both arguments are equal, the weight
                            // branch is tested first and wins.
                            if ((int)item.PluUnit == weightunit)
                                unit = 1;
                            else if ((int)item.PluUnit == pcsunit)
                                unit = 2;
                            else
                                unit = 0;

                            cmd.Parameters.AddWithValue("@PluNo", item.PluNo);
                            // ItemCode is filled with the PLU number, so the two columns hold the
                            // same value for every row written here.
                            cmd.Parameters.AddWithValue("@ItemCode", item.PluNo);
                            cmd.Parameters.AddWithValue("@PluUnit", unit);
                            cmd.Parameters.AddWithValue("@UnitPrice", item.UnitPrice);
                            cmd.Parameters.AddWithValue("@PluName", item.PluName);

                            cmd.ExecuteNonQuery();
                            // The same command object is reused for every item. Clearing here
                            // stops AddWithValue from adding a second @PluNo, which would make the
                            // next execution fail.
                            cmd.Parameters.Clear();
                        }
                        // No transaction wraps the loop. If one item throws, the items before it
                        // stay written and the rest are skipped.
                        con.Close();
                        return (int)Messages.Done;
                    }
                }
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("InsertHolooItems", "", e.Message);
                return (int)Messages.CannotAccessSQL;
            }
        }

        /// <summary>
        /// Upsert keyed on PluNo that writes every column of DORBEVIK_ViewPlu; the update branch
        /// rewrites all of them except PluNo. Returns 0 on success and 1 on the first exception.
        /// </summary>
        public Int32 InsertSavePLUs(List<PluItems> items)
        {
            try
            {
                // The match is on PluNo, so a later item in the list with the same PluNo
                // overwrites the earlier one within a single call.
                string updatestring = "if not exists (select PluNo from DORBEVIK_ViewPlu where PluNo = @PluNo) " +
                    "INSERT INTO [dbo].[DORBEVIK_ViewPlu] " +
                    "([ItemClassCode],[PluNo],[PluUnit],[UnitPrice],[PrintFormat],[PluCost],[BarFormat],[BarFlags],[ItemCode],[IndexBarcode],[Tare],[ShelfDate],[ShelfDatePrint],[SaleDatePrint],[SaleTimePrint],[OnlyTare],[TaxRate],[PluName],[Text1],[Text2],[Text3],[Text4],[Text5],[Text6],[Text7],[DeleteFlag]) " +
                    " VALUES(@ItemClassCode, @PluNo, @PluUnit, @UnitPrice, @PrintFormat, @PluCost, @BarFormat, @BarFlags, @ItemCode, @IndexBarcode, @Tare, @ShelfDate, @ShelfDatePrint, @SaleDatePrint, @SaleTimePrint, @OnlyTare, @TaxRate, @PluName, @Text1, @Text2, @Text3, @Text4, @Text5, @Text6, @Text7, @DeleteFlag) " +
                    "else UPDATE [dbo].[DORBEVIK_ViewPlu] SET [ItemClassCode] = @ItemClassCode, [PluUnit] = @PluUnit ,[UnitPrice] = @UnitPrice ,[PrintFormat] = @PrintFormat ,[PluCost] = @PluCost ,[BarFormat] = @BarFormat" +
                    " ,[BarFlags] = @BarFlags ,[ItemCode] = @ItemCode ,[IndexBarcode] = @IndexBarcode ,[Tare] = @Tare ,[ShelfDate] = @ShelfDate ,[ShelfDatePrint] = @ShelfDatePrint ,[SaleDatePrint] = @SaleDatePrint" +
                    " ,[SaleTimePrint] = @SaleTimePrint ,[OnlyTare] = @OnlyTare ,[TaxRate] = @TaxRate ,[PluName] = @PluName ,[Text1] = @Text1 ,[Text2] = @Text2 ,[Text3] = @Text3 ,[Text4] = @Text4 ,[Text5] = @Text5 ,[Text6] = @Text6 ,[Text7] = @Text7 ,[DeleteFlag] = @DeleteFlag WHERE PluNo = @PluNo ";

                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(updatestring, con))
                    {
                        con.Open();
                        foreach (PluItems item in items)
                        {
                            // A field left null gives a parameter whose value is null, and
                            // SqlClient treats such a parameter as not supplied. That item's
                            // statement then fails, the loop stops there and the catch returns
                            // Messages.CannotAccessSQL.
                            cmd.Parameters.AddWithValue("@PluNo", item.PluNo);
                            cmd.Parameters.AddWithValue("@ItemClassCode", item.Group);
                            // PluUnit is passed as the enum value unchanged, unlike
                            // InsertHolooItems, which maps it to 1, 2 or 0.
                            cmd.Parameters.AddWithValue("@PluUnit", item.PluUnit);
                            cmd.Parameters.AddWithValue("@UnitPrice", item.UnitPrice);
                            cmd.Parameters.AddWithValue("@PrintFormat", item.PrintFormat);
                            cmd.Parameters.AddWithValue("@PluCost", item.PluCost);
                            cmd.Parameters.AddWithValue("@BarFormat", item.BarFormat);
                            cmd.Parameters.AddWithValue("@BarFlags", item.BarFlags);
                            cmd.Parameters.AddWithValue("@ItemCode", item.ItemCode);
                            cmd.Parameters.AddWithValue("@IndexBarcode", item.IndexBarcode);
                            cmd.Parameters.AddWithValue("@Tare", item.Tare);
                            cmd.Parameters.AddWithValue("@ShelfDate", item.ShelfDate);
                            cmd.Parameters.AddWithValue("@ShelfDatePrint", item.ShelfDatePrint);
                            cmd.Parameters.AddWithValue("@SaleDatePrint", item.SaleDatePrint);
                            cmd.Parameters.AddWithValue("@SaleTimePrint", item.SaleTimePrint);
                            // The OnlyTare column receives item.PluMode.
                            cmd.Parameters.AddWithValue("@OnlyTare", item.PluMode);
                            cmd.Parameters.AddWithValue("@TaxRate", item.TaxRate);
                            cmd.Parameters.AddWithValue("@PluName", item.PluName);
                            cmd.Parameters.AddWithValue("@Text1", item.Text1);
                            cmd.Parameters.AddWithValue("@Text2", item.Text2);
                            cmd.Parameters.AddWithValue("@Text3", item.Text3);
                            cmd.Parameters.AddWithValue("@Text4", item.Text4);
                            cmd.Parameters.AddWithValue("@Text5", item.Text5);
                            cmd.Parameters.AddWithValue("@Text6", item.Text6);
                            cmd.Parameters.AddWithValue("@Text7", item.Text7);
                            cmd.Parameters.AddWithValue("@DeleteFlag", item.DeleteFlag);
                            cmd.ExecuteNonQuery();
                            // Cleared so that each item's AddWithValue calls start from an empty
                            // collection on the reused command.
                            cmd.Parameters.Clear();
                        }
                        con.Close();
                        return (int)Messages.Done;
                    }
                }
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("InsertSavePLUs", "", e.Message);
                return (int)Messages.CannotAccessSQL;
            }

        }
        /// <summary>
        /// Upsert like InsertSavePLUs, but keyed on IndexBarcode. A barcode not yet present inserts
        /// a row, and an existing one has every other column rewritten, including PluNo.
        /// </summary>
        public Int32 InsertSavePLUsHyper(List<PluItems> items)
        {
            try
            {
                // Because the match is on IndexBarcode, two items with different barcodes but the
                // same PluNo produce two rows with that PluNo. If several rows already share a
                // barcode, the update rewrites all of them.
                string updatestring = "if not exists (select IndexBarcode from DORBEVIK_ViewPlu where IndexBarcode = @IndexBarcode) " +
                    "INSERT INTO [dbo].[DORBEVIK_ViewPlu] " +
                    "([ItemClassCode],[PluNo],[PluUnit],[UnitPrice],[PrintFormat],[PluCost],[BarFormat],[BarFlags],[ItemCode],[IndexBarcode],[Tare],[ShelfDate],[ShelfDatePrint],[SaleDatePrint],[SaleTimePrint],[OnlyTare],[TaxRate],[PluName],[Text1],[Text2],[Text3],[Text4],[Text5],[Text6],[Text7],[DeleteFlag]) " +
                    " VALUES(@ItemClassCode, @PluNo, @PluUnit, @UnitPrice, @PrintFormat, @PluCost, @BarFormat, @BarFlags, @ItemCode, @IndexBarcode, @Tare, @ShelfDate, @ShelfDatePrint, @SaleDatePrint, @SaleTimePrint, @OnlyTare, @TaxRate, @PluName, @Text1, @Text2, @Text3, @Text4, @Text5, @Text6, @Text7, @DeleteFlag) " +
                    "else UPDATE [dbo].[DORBEVIK_ViewPlu] SET [ItemClassCode] = @ItemClassCode, [PluUnit] = @PluUnit ,[UnitPrice] = @UnitPrice ,[PrintFormat] = @PrintFormat ,[PluCost] = @PluCost ,[BarFormat] = @BarFormat" +
                    " ,[BarFlags] = @BarFlags ,[ItemCode] = @ItemCode ,[PluNo] = @PluNo ,[Tare] = @Tare ,[ShelfDate] = @ShelfDate ,[ShelfDatePrint] = @ShelfDatePrint ,[SaleDatePrint] = @SaleDatePrint" +
                    " ,[SaleTimePrint] = @SaleTimePrint ,[OnlyTare] = @OnlyTare ,[TaxRate] = @TaxRate ,[PluName] = @PluName ,[Text1] = @Text1 ,[Text2] = @Text2 ,[Text3] = @Text3 ,[Text4] = @Text4 ,[Text5] = @Text5 ,[Text6] = @Text6 ,[Text7] = @Text7 ,[DeleteFlag] = @DeleteFlag WHERE IndexBarcode = @IndexBarcode ";

                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(updatestring, con))
                    {
                        con.Open();
                        foreach (PluItems item in items)
                        {
                            cmd.Parameters.AddWithValue("@PluNo", item.PluNo);
                            cmd.Parameters.AddWithValue("@ItemClassCode", item.Group);
                            cmd.Parameters.AddWithValue("@PluUnit", item.PluUnit);
                            cmd.Parameters.AddWithValue("@UnitPrice", item.UnitPrice);
                            cmd.Parameters.AddWithValue("@PrintFormat", item.PrintFormat);
                            cmd.Parameters.AddWithValue("@PluCost", item.PluCost);
                            cmd.Parameters.AddWithValue("@BarFormat", item.BarFormat);
                            cmd.Parameters.AddWithValue("@BarFlags", item.BarFlags);
                            cmd.Parameters.AddWithValue("@ItemCode", item.ItemCode);
                            cmd.Parameters.AddWithValue("@IndexBarcode", item.IndexBarcode);
                            cmd.Parameters.AddWithValue("@Tare", item.Tare);
                            cmd.Parameters.AddWithValue("@ShelfDate", item.ShelfDate);
                            cmd.Parameters.AddWithValue("@ShelfDatePrint", item.ShelfDatePrint);
                            cmd.Parameters.AddWithValue("@SaleDatePrint", item.SaleDatePrint);
                            cmd.Parameters.AddWithValue("@SaleTimePrint", item.SaleTimePrint);
                            cmd.Parameters.AddWithValue("@OnlyTare", item.PluMode);
                            cmd.Parameters.AddWithValue("@TaxRate", item.TaxRate);
                            cmd.Parameters.AddWithValue("@PluName", item.PluName);
                            cmd.Parameters.AddWithValue("@Text1", item.Text1);
                            cmd.Parameters.AddWithValue("@Text2", item.Text2);
                            cmd.Parameters.AddWithValue("@Text3", item.Text3);
                            cmd.Parameters.AddWithValue("@Text4", item.Text4);
                            cmd.Parameters.AddWithValue("@Text5", item.Text5);
                            cmd.Parameters.AddWithValue("@Text6", item.Text6);
                            cmd.Parameters.AddWithValue("@Text7", item.Text7);
                            cmd.Parameters.AddWithValue("@DeleteFlag", item.DeleteFlag);
                            // As in InsertSavePLUs there is no transaction. An exception stops the
                            // loop, keeps the earlier items and returns Messages.CannotAccessSQL.
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                        con.Close();
                        return (int)Messages.Done;
                    }
                }
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("InsertSavePLUsHyper", "", e.Message);
                return (int)Messages.CannotAccessSQL;
            }
        }
        /// <summary>
        /// Counts the DORBEVIK_ViewPlu rows whose IndexBarcode equals barcode, for example 0 for an
        /// unused barcode and 2 when two rows share it.
        /// </summary>
        public Int32 GetDuplicateBarcodeHyper(string barcode)
        {
            try
            {
                string countstring = "Select count(*) from DORBEVIK_ViewPlu where IndexBarcode = @IndexBarcode";
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cmd = new SqlCommand(countstring, con))
                    {
                        con.Open();
                        // Unlike the other methods, a null barcode is not replaced with "". The
                        // parameter then goes unsupplied and the query throws.
                        cmd.Parameters.AddWithValue("@IndexBarcode", barcode);
                        // count(*) always returns exactly one row, so ExecuteScalar yields the
                        // count, and Convert.ToInt32 turns it into an int.
                        int count = Convert.ToInt32(cmd.ExecuteScalar());
                        con.Close();
                        return count;
                    }
                }
            }
            catch (Exception e)
            {
                CreateErrorLog.InsertErrorLog("GetDuplicateBarcodeHyper", "", e.Message);
                // Returning 0 on error matches the "no rows" answer, so a failed lookup cannot be
                // told apart from an unused barcode.
                return 0;
            }
        }
    }
}
