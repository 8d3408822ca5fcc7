/*
 * Builds the SQL Server schema one numbered batch per call: CreateTables picks a DDL batch by
 * number (tables 1–9 and 16, triggers 10–12 on DORBEVIK_Logs, a trigger drop at 13, views 14–15)
 * and runs it over ConnectonString, while DeleteTriggers removes the triggers that can sit on
 * DORBEVIK_Logs. Both methods report through the Messages enum cast to int, and both turn any
 * exception into CannotAccessSQL after passing its message to CreateErrorLog.InsertErrorLog.
 * Foreign keys and triggers fix a call order: ItemClass (1) and Store (3) before KeyAssignment
 * (4), Item (8) and Scale (9); Logs (6), Detail (5) and Total (2) before triggers 10–12; Item and
 * KeyAssignment before views 14 and 15.
 */
using System;
using System.Data.SqlClient;
namespace PelroZa
{
    public partial class PelroZa
    {
        /// <summary>
        /// Shared by CreateTables and DeleteTriggers, each of which opens a fresh SqlConnection
        /// from it; it has to be set before either is called, and a missing or wrong value only
        /// shows up as CannotAccessSQL from the catch blocks.
        /// </summary>
        public string ConnectonString { get; set; }
        /// <summary>
        /// Returns (int)Messages.Done when the chosen batch ran, otherwise
        /// (int)Messages.CannotAccessSQL. Failures are not told apart, so an object that already
        /// exists, a referenced table that is not there yet and an unreachable server give the same
        /// result; the CREATE statements have no existence guard, so running the same number twice
        /// fails the second time.
        /// </summary>
        public int CreateTables(int Table,bool insertwithtriger)
        {
            // Stays empty when Table matches none of 1–16; SqlCommand rejects empty command text
            // at ExecuteNonQuery, so an unknown number also ends in the catch and returns
            // CannotAccessSQL.
            string cmd = "";
            // The row with code '0' has to exist, because DORBEVIK_Item, DORBEVIK_Scale and
            // DORBEVIK_KeyAssignment point here by foreign key, and the first two default
            // ItemClassCode to 0.
            if (Table == 1)
                cmd = "SET ANSI_NULLS ON " +
                "SET QUOTED_IDENTIFIER ON " +
                "CREATE TABLE[dbo].[DORBEVIK_ItemClass](" +
                "[ItemClassCode][varchar](50) NOT NULL," +
                "[ItemClassName] [nvarchar](100) NULL," +
                "[Descriptions][nvarchar](150) NULL," +
                " CONSTRAINT[PK_DORBEVIK_ItemClass] PRIMARY KEY CLUSTERED " +
                "( " +
                "[ItemClassCode] ASC " +
                ") ON[PRIMARY] " +
            ") ON[PRIMARY] " +
            "insert into DORBEVIK_ItemClass(ItemClassCode, ItemClassName, Descriptions) values(0,N'پیشفرض',N'گروه پیشفرض') ";
            // The two layouts differ only in TotalID: false makes it IDENTITY(1,1), true a plain
            // int NOT NULL. Trigger 12 writes TotalID itself, and SQL Server refuses an explicit
            // value for an identity column unless IDENTITY_INSERT is on, so pass true when the
            // triggers will fill this table. The else binds to the inner if, so insertwithtriger
            // is read only when Table is 2.
            if (Table == 2)
                if (!insertwithtriger)
                    cmd =
                    "SET ANSI_NULLS ON " +
                    "SET QUOTED_IDENTIFIER ON " +
                    "CREATE TABLE[dbo].[DORBEVIK_Total](" +
                    "[TotalID][int] IDENTITY(1, 1) NOT NULL," +
                    "[ScaleID] [int] NOT NULL," +
                    "[SaleDateTime] [smalldatetime]NULL," +
                    "[LableStatus][int] NULL CONSTRAINT[DF_DORBEVIK_Total_LableStatus]  DEFAULT((0)), " +
                    "[ReceiptNo][int] NULL," +
                    "[TotalBarcode][varchar](50) NULL," +
                    "[ItemBarcode][varchar](50) NOT NULL," +
                    "[NTrans] [int] NULL," +
                    "[SubDiscAmt][int] NULL CONSTRAINT[DF_DORBEVIK_Total_SubDiscAmt]  DEFAULT((0)), " +
                    "[DiscAmt][int] NULL CONSTRAINT[DF_DORBEVIK_Total_DiscAmt]  DEFAULT((0))," +
                    "[AmtOfATax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_AmtOfATax]  DEFAULT((0))," +
                    "[AmtOfVTax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_AmtOfVTax]  DEFAULT((0)), " +
                    "[PriceWTax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_PriceWTax]  DEFAULT((0))," +
                    "[ClerkNo][int] NULL," +
                   "CONSTRAINT[PK_DORBEVIK_Total] PRIMARY KEY CLUSTERED " +
                    "( " +
                    "[ItemBarcode] ASC " +
                    ") ON[PRIMARY] " +
                    ") ON[PRIMARY] "; 
                else
                    cmd = "SET ANSI_NULLS ON " +
                   "SET QUOTED_IDENTIFIER ON " +
                   "CREATE TABLE[dbo].[DORBEVIK_Total](" +
                   "[TotalID] [int] NOT NULL," +
                   "[ScaleID] [int] NOT NULL," +
                   "[SaleDateTime] [smalldatetime]NULL," +
                   "[LableStatus][int] NULL CONSTRAINT[DF_DORBEVIK_Total_LableStatus]  DEFAULT((0)), " +
                   "[ReceiptNo][int] NULL," +
                   "[TotalBarcode][varchar](50) NULL," +
                   "[ItemBarcode][varchar](50) NOT NULL," +
                   "[NTrans] [int] NULL," +
                   "[SubDiscAmt][int] NULL CONSTRAINT[DF_DORBEVIK_Total_SubDiscAmt]  DEFAULT((0)), " +
                   "[DiscAmt][int] NULL CONSTRAINT[DF_DORBEVIK_Total_DiscAmt]  DEFAULT((0))," +
                   "[AmtOfATax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_AmtOfATax]  DEFAULT((0))," +
                   "[AmtOfVTax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_AmtOfVTax]  DEFAULT((0)), " +
                   "[PriceWTax][int] NULL CONSTRAINT[DF_DORBEVIK_Total_PriceWTax]  DEFAULT((0))," +
                   "[ClerkNo][int] NULL," +
                  "CONSTRAINT[PK_DORBEVIK_Total] PRIMARY KEY CLUSTERED " +
                   "( " +
                   "[ItemBarcode] ASC " +
                   ") ON[PRIMARY] " +
                   ") ON[PRIMARY] "; 
            // Code '0' backs the StoreCode default of DORBEVIK_Scale, whose foreign key points
            // here.
            if (Table == 3)
                cmd = "SET ANSI_NULLS ON " +
                    "SET QUOTED_IDENTIFIER ON " +
                    "CREATE TABLE[dbo].[DORBEVIK_Store]( " +
                    "[StoreCode][varchar](50) NOT NULL, " +
                    "[StoreName] [nvarchar](100) NULL, " +
                    "[Descriptions][nvarchar](150) NULL, " +
                "CONSTRAINT[PK_DORBEVIK_Store] PRIMARY KEY CLUSTERED " +
                    "( " +
                    "[StoreCode] ASC " +
                    ") ON[PRIMARY] " +
                    ") ON[PRIMARY] " +
                    "insert into DORBEVIK_Store(StoreCode, StoreName, Descriptions) values(0,N'پیشفرض',N'شعبه پیشفرض') ";
            // KeyAssignment has no primary key, so the table itself does not reject repeated page
            // and key rows. Its ItemClassCode foreign key needs Table 1 first; the second ALTER
            // enables the constraint added with WITH CHECK. The rowversion TimeStamp column is
            // what view 15 exposes as LastUpdate.
            if (Table == 4)
                cmd = "SET ANSI_NULLS ON " +
                    "SET QUOTED_IDENTIFIER ON " +
                    "CREATE TABLE[dbo].[DORBEVIK_KeyAssignment](" +
                    "[ItemClassCode][varchar](50) NOT NULL, " +                
                    "[PageNo] [int] NOT NULL," +
                    "[KeyNo] [int] NOT NULL," +
                    "[PluNo] [int] NOT NULL, " +
                    "[TimeStamp] [timestamp] NOT NULL " +
                    ") ON[PRIMARY] " +
                    "ALTER TABLE[dbo].[DORBEVIK_KeyAssignment] WITH CHECK ADD CONSTRAINT[FK_DORBEVIK_KeyAssignment_DORBEVIK_ItemClass] FOREIGN KEY([ItemClassCode]) " +
                    "REFERENCES[dbo].[DORBEVIK_ItemClass] ([ItemClassCode]) " +
                    "ALTER TABLE[dbo].[DORBEVIK_KeyAssignment] CHECK CONSTRAINT[FK_DORBEVIK_KeyAssignment_DORBEVIK_ItemClass] ";
            // Rows come only from triggers 10 and 11. Here TotalID holds the ID of the
            // DORBEVIK_Logs row that produced the line.
            if (Table == 5)
                cmd = "SET ANSI_NULLS ON  " +
                   "SET QUOTED_IDENTIFIER ON  " +
                   "CREATE TABLE[dbo].[DORBEVIK_Detail](" +
                   "[DetailID][int] IDENTITY(1, 1) NOT NULL," +
                   "[TotalID] [int] NOT NULL," +
                   "[TotalBarcode] [varchar](50) NULL, " +
                   "[ItemBarcode][varchar](50) NOT NULL," +
                   "[TransNo] [int] NULL," +
                   "[PluNo] [int] NULL," +
                   "[Weight] [float] NULL CONSTRAINT[DF_DORBEVIK_Detail_Weight]  DEFAULT((0)), " +
                   "[QTY] [float] NULL CONSTRAINT[DF_DORBEVIK_Detail_QTY]  DEFAULT((0))," +
                   "[Uprice] [int] NULL," +
                   "[UpriceAfDisc] [int] NULL CONSTRAINT[DF_DORBEVIK_Detail_UpriceAfDisc]  DEFAULT((0)), " +
                   "[StPointDiscStat] [int] NULL CONSTRAINT[DF_DORBEVIK_Detail_StPointDiscStat]  DEFAULT((0))," +
                   "[TTLPriceDiscAmt] [int] NULL CONSTRAINT[DF_DORBEVIK_Detail_TTLPriceDiscAmt]  DEFAULT((0)), " +
                   "[ActPrice] [int] NULL," +
                   "[TaxRtNo] [int] NULL CONSTRAINT[DF_DORBEVIK_Detail_TaxRtNo]  DEFAULT((0))," +
                   "[ItemStatus] [int] NULL," +
               " CONSTRAINT[PK_DORBEVIK_Detail] PRIMARY KEY CLUSTERED " +
                   "( " +
                   "[DetailID] ASC " +
                   ") ON[PRIMARY] " +
                   ") ON[PRIMARY] ";
            // The log table that triggers 10, 11 and 12 watch. DeviceNo is varchar(13), but the
            // triggers multiply it and convert it to int, so only numeric text passes them; a
            // conversion error raised in an AFTER trigger fails the insert into this table as
            // well. The primary key on ID has no explicit constraint name, so SQL Server generates
            // one.
            if (Table == 6)
                cmd = "SET ANSI_NULLS ON  " +
            "SET QUOTED_IDENTIFIER ON  " +
            "CREATE TABLE[dbo].[DORBEVIK_Logs](" +
            "[ID][int] IDENTITY(1, 1) NOT NULL," +
            "[DeviceNo] [varchar](13) NOT NULL," +
            "[Identify] [nvarchar](50) NULL," +
            "[DateTime][datetime] NOT NULL, " +
            "[FID] [int] NOT NULL," +
            "[SID] [int] NOT NULL," +
            "[Salesman] [int] NOT NULL," +
            "[SubID] [int] NOT NULL," +
            "[TotalPrice] [float] NOT NULL," +
            "[PLU] [int] NOT NULL," +
            "[Class] [int] NOT NULL, " +
            "[Dept] [int] NOT NULL," +
            "[Amount] [float] NOT NULL," +
            "[Unit] [int] NOT NULL," +
            "[LogType] [int] NOT NULL," +
            "[Tax] [float] NOT NULL," +
            "[Text1] [nvarchar](50) NULL," +
           "[Text2][nvarchar](50) NULL, " +
           "[Text3][nvarchar](50) NULL," +
           "[Text4][nvarchar](50) NULL," +
           "[UnitPrice][float] NOT NULL," +
           "[CoFID] [int] NOT NULL," +
            "[PLUName] [nvarchar](50) NOT NULL," +
             " PRIMARY KEY CLUSTERED " +
             "( " +
             "[ID] ASC " +
             ") ON[PRIMARY] " +
            ") ON[PRIMARY] ";
            // Same layout as DORBEVIK_Logs, but none of the triggers created here is attached to
            // it.
            if (Table == 7)
                cmd = "SET ANSI_NULLS ON  " +
            "SET QUOTED_IDENTIFIER ON  " +
            "CREATE TABLE[dbo].[TELLEDOR_Logs](" +
            "[ID][int] IDENTITY(1, 1) NOT NULL," +
            "[DeviceNo] [varchar](13) NOT NULL," +            
            "[Identify] [nvarchar](50) NULL," +
            "[DateTime][datetime] NOT NULL, " +
            "[FID] [int] NOT NULL," +
            "[SID] [int] NOT NULL," +
            "[Salesman] [int] NOT NULL," +
            "[SubID] [int] NOT NULL," +
            "[TotalPrice] [float] NOT NULL," +
            "[PLU] [int] NOT NULL," +
            "[Class] [int] NOT NULL, " +
            "[Dept] [int] NOT NULL," +
            "[Amount] [float] NOT NULL," +
            "[Unit] [int] NOT NULL," +
            "[LogType] [int] NOT NULL," +
            "[Tax] [float] NOT NULL," +
            "[Text1] [nvarchar](50) NULL," +
           "[Text2][nvarchar](50) NULL, " +
           "[Text3][nvarchar](50) NULL," +
           "[Text4][nvarchar](50) NULL," +
           "[UnitPrice][float] NOT NULL," +
           "[CoFID] [int] NOT NULL," +
            "[PLUName] [nvarchar](50) NOT NULL," +
             " PRIMARY KEY CLUSTERED " +
             "( " +
             "[ID] ASC " +
             ") ON[PRIMARY] " +
            ") ON[PRIMARY] ";
            // Item has no primary key, so nothing at table level stops two rows with the same
            // PluNo. The int default 0 is stored as '0' in the varchar ItemClassCode, matching the
            // code seeded by Table 1, and the foreign key makes Table 1 a prerequisite. SendFlag
            // starts at 1 for new rows, and the rowversion TimeStamp feeds LastUpdate in view 14.
            if (Table == 8)
                cmd = "SET ANSI_NULLS ON  " +
               "SET QUOTED_IDENTIFIER ON  " +
                "CREATE TABLE[dbo].[DORBEVIK_Item](" +
                "[ID][int] NULL," +
                "[IDitem] [int] NULL," +
                "[ItemClassCode][varchar](50) NOT NULL CONSTRAINT[DF_DORBEVIK_Item_ItemClassCode] DEFAULT((0))," +
                "[PluNo][int] NOT NULL, " +
                "[PluUnit] [int] NULL CONSTRAINT[DF_DORBEVIK_Item_WeightUnit]  DEFAULT((3))," +
                "[UnitPrice][int] NULL CONSTRAINT[DF_DORBEVIK_Item_UPrice]  DEFAULT((0))," +
                "[PrintFormat] [int] NULL CONSTRAINT[DF_DORBEVIK_Item_LabelFormat]  DEFAULT((0))," +
                "[PluCost][int] NULL CONSTRAINT[DF_DORBEVIK_Item_PluCost]  DEFAULT((0))," +
                "[BarFormat][int] NULL CONSTRAINT[DF_DORBEVIK_Item_BarFormat]  DEFAULT((0)), " +
                "[BarFlags][int] NULL CONSTRAINT[DF_DORBEVIK_Item_BarFlags]  DEFAULT((0))," +
                "[ItemCode][varchar](10) NULL CONSTRAINT[DF_DORBEVIK_Item_BarItemCode]  DEFAULT((0))," +
                "[IndexBarcode][varchar](50) NULL CONSTRAINT[DF_DORBEVIK_Item_IndexBarcode]  DEFAULT((0)), " +
                "[Tare][float] NULL CONSTRAINT[DF_DORBEVIK_Item_Tare]  DEFAULT((0))," +
                "[ShelfDate][int] NULL CONSTRAINT[DF_DORBEVIK_Item_ShelfDate]  DEFAULT((0))," +
                "[ShelfDatePrint][int] NULL CONSTRAINT[DF_DORBEVIK_Item_ShelfDatePrint]  DEFAULT((0)), " +
                "[SaleDatePrint][int] NULL CONSTRAINT[DF_DORBEVIK_Item_SaleDatePrint]  DEFAULT((0))," +
                "[SaleTimePrint][int] NULL CONSTRAINT[DF_DORBEVIK_Item_SaleTimePrint]  DEFAULT((0))," +
                "[OnlyTare][int] NULL CONSTRAINT[DF_DORBEVIK_Item_OnlyTare]  DEFAULT((0)), " +
                "[TaxNo][int] NULL CONSTRAINT[DF_DORBEVIK_Item_TaxNo]  DEFAULT((0)), " +
                "[TaxRate][float] NULL CONSTRAINT[DF_DORBEVIK_Item_TaxRate]  DEFAULT((0))," +
                "[PluName][nvarchar](100) NULL," +
                "[Text1][nvarchar](100) NULL," +
                "[Text2][nvarchar](100) NULL," +
                "[Text3][nvarchar](100) NULL," +
                "[Text4][nvarchar](100) NULL," +
                "[Text5][nvarchar](100) NULL, " +
                "[Text6][nvarchar](100) NULL," +
                "[Text7][nvarchar](100) NULL," +
                "[DeleteFlag][int] NULL CONSTRAINT[DF_DORBEVIK_Item_DeleteFlag]  DEFAULT((0))," +
                "[SendFlag] [int] NULL CONSTRAINT [DF_DORBEVIK_Item_SendFlag]  DEFAULT ((1)), " +
               "[TimeStamp] [timestamp] NOT NULL " +
                ") ON[PRIMARY] " +

                " ALTER TABLE[dbo].[DORBEVIK_Item] WITH CHECK ADD CONSTRAINT[FK_DORBEVIK_Item_DORBEVIK_ItemClass] FOREIGN KEY([ItemClassCode]) " +
                "REFERENCES[dbo].[DORBEVIK_ItemClass] ([ItemClassCode]) " +
                " ALTER TABLE[dbo].[DORBEVIK_Item] CHECK CONSTRAINT[FK_DORBEVIK_Item_DORBEVIK_ItemClass] ";
            // Scale carries two foreign keys, so Tables 1 and 3 must run first. ScaleID is a plain
            // int key rather than an identity, so each caller supplies a unique value; no foreign
            // key ties DORBEVIK_Total.ScaleID to this table.
            if (Table == 9)
                cmd = "SET ANSI_NULLS ON  " +
               "SET QUOTED_IDENTIFIER ON  " +
                   "CREATE TABLE[dbo].[DORBEVIK_Scale]( " +
                       "\t[ScaleID] [int] NOT NULL," +
                       "[Port][int] NOT NULL CONSTRAINT[DF_DORBEVIK_Scale_PORT]  DEFAULT((33581))," +
                       "[Mac][varchar](50) NULL," +
                       "[StoreCode][varchar](50) NULL CONSTRAINT[DF_DORBEVIK_Scale_StoreCode]  DEFAULT((0)), " +
                       "[ItemClassCode][varchar](50) NOT NULL CONSTRAINT[DF_DORBEVIK_Scale_ItemClassCode] DEFAULT((0))," +
                       "[Category][nvarchar](50) NULL CONSTRAINT[DF_DORBEVIK_Scale_Category]  DEFAULT('LSG')," +
                       "[Version][varchar](50) NULL," +
                       "[DeviceName][nvarchar](50) NULL, " +
                       "[StoreName][nvarchar](50) NULL," +
                       "[ScaleIP][varchar](20) NOT NULL," +
                       "[Status] [varchar](50) NOT NULL CONSTRAINT[DF_DORBEVIK_Scale_Status] DEFAULT('Offline')," +
                       "[LastSendItem][varchar](50) NULL CONSTRAINT[DF_DORBEVIK_Scale_LastSendItem]  DEFAULT('0'), " +
                       "[LastSendKey][varchar](50) NULL CONSTRAINT[DF_DORBEVIK_Scale_LastSendKey]  DEFAULT('0')," +
                       "[AutoSendItems][bit] NULL CONSTRAINT[DF_DORBEVIK_Scale_AutoSendItems]  DEFAULT((0))," +
                       "[AutoGetInvoice][bit] NULL CONSTRAINT[DF_DORBEVIK_Scale_AutoGetInvoice]  DEFAULT((1)), " +
                       "[SendScaleDetail][bit] NULL CONSTRAINT[DF_DORBEVIK_Scale_SendScaleDetail]  DEFAULT((0))," +
                       "[GetScaleDetail][bit] NULL CONSTRAINT[DF_DORBEVIK_Scale_GetScaleDetail]  DEFAULT((1))," +
                       "[Used] [int] NULL CONSTRAINT [DF_DORBEVIK_Scale_Used]  DEFAULT ((1)), " +
                       "CONSTRAINT[PK_DORBEVIK_Scale] PRIMARY KEY CLUSTERED " +
                       "( [ScaleID] ASC ) ON[PRIMARY] " +
                   ") ON[PRIMARY] " + 
                   " ALTER TABLE[dbo].[DORBEVIK_Scale] WITH CHECK ADD CONSTRAINT[FK_DORBEVIK_Scale_DORBEVIK_ItemClass] FOREIGN KEY([ItemClassCode]) REFERENCES[dbo].[DORBEVIK_ItemClass] ([ItemClassCode]) " +
                   " ALTER TABLE[dbo].[DORBEVIK_Scale] CHECK CONSTRAINT[FK_DORBEVIK_Scale_DORBEVIK_ItemClass] " +
                   " ALTER TABLE[dbo].[DORBEVIK_Scale] WITH CHECK ADD CONSTRAINT[FK_DORBEVIK_Scale_DORBEVIK_Store] FOREIGN KEY([StoreCode]) REFERENCES[dbo].[DORBEVIK_Store] ([StoreCode]) " +
                   " ALTER TABLE[dbo].[DORBEVIK_Scale] CHECK CONSTRAINT[FK_DORBEVIK_Scale_DORBEVIK_Store]  ";
            // Adds a DORBEVIK_Detail line only when Unit is 2, putting Amount into QTY. Each
            // variable is assigned from inserted, so one INSERT adds at most one detail line
            // however many rows it carries. Keys come from arithmetic: DeviceNo '7', FID 42, SubID
            // 3 give 7×1,000,000,000 = 7,000,000,000, so TotalBarcode = 25,000,000,000,000 +
            // 7,000,000,000 + 42 = 25,007,000,000,042, and ItemBarcode = 2,500,000,000,000,000 +
            // 3×1,000,000,000,000 + 7,000,000,000 + 42 = 2,503,007,000,000,042.
            if (Table == 10)
                cmd = "Create trigger [dbo].[InT_Dorbevik_detailU2] on [dbo].[DORBEVIK_Logs] after insert as declare @ID int;declare @DeviceNo varchar(13);declare @FID int;declare @TotalPrice float;declare @PLU int;declare @Amount float;declare @Unit int;declare @LogType int;declare @Tax float;declare @UnitPrice float;declare @SubID int;declare @TotalBarcode varchar(100);declare @TotalBarcode2 varchar(100);declare @TotalBarcode3 bigint;declare @TotalID varchar(50);declare @TotalID1 bigint;declare @TotalID2 varchar(50);set @TotalBarcode3=1000000000;set @TotalID1=1000000000000; select @ID=ID from inserted;select @DeviceNo=DeviceNo from inserted;select @FID=FID from inserted;select @TotalPrice=TotalPrice from inserted;select @PLU=PLU from inserted;select @Amount=Amount from inserted;select @LogType=LogType from inserted;select @Tax=Tax from inserted;select @UnitPrice=UnitPrice from inserted;select @SubID=SubID from inserted;select @Unit=Unit from inserted;set @TotalBarcode2=(@DeviceNo*@TotalBarcode3);set @TotalBarcode= (25000000000000+@TotalBarcode2+@FID);set @TotalID2=(@TotalID1*@SubID);set @TotalID= (2500000000000000+@TotalID2+@TotalBarcode2+@FID);if @Unit=2 insert into DORBEVIK_Detail (TotalID,TotalBarcode,ItemBarcode,TransNo,PluNo,QTY,Uprice,ActPrice,TaxRtNo,ItemStatus) values(@ID,@TotalBarcode,@TotalID,@SubID,@PLU,@Amount,@UnitPrice,@TotalPrice,@Tax,@LogType);set ansi_nulls on;set quoted_identifier on;";
            // Same computation as trigger 10, but it fires for Unit 3 and stores Amount in Weight
            // instead of QTY; rows with any other Unit get no detail line from either trigger. The
            // parts stay in separate digit ranges only while FID is below 1,000,000,000 and
            // DeviceNo below 1,000; larger values carry into the neighbouring digits. Float Tax,
            // UnitPrice and TotalPrice go into int columns and lose their fraction.
            if (Table == 11)
                cmd = "Create trigger [dbo].[InT_Dorbevik_detailU3] on [dbo].[DORBEVIK_Logs] after insert as declare @ID int;declare @FID int;declare @TotalPrice float;declare @PLU int;declare @Amount float;declare @Unit int;declare @LogType int;declare @Tax float;declare @UnitPrice float;declare @SubID int;declare @TotalBarcode varchar(100);declare @TotalBarcode2 varchar(100);declare @TotalBarcode3 bigint;declare @DeviceNo varchar(13);declare @TotalID varchar(50);declare @TotalID1 bigint;declare @TotalID2 varchar(50);set @TotalID1=1000000000000;set @TotalBarcode3=1000000000; select @ID=ID from inserted;select @FID=FID from inserted;select @TotalPrice=TotalPrice from inserted;select @PLU=PLU from inserted;select @Amount=Amount from inserted;select @LogType=LogType from inserted;select @Tax=Tax from inserted;select @UnitPrice=UnitPrice from inserted;select @SubID=SubID from inserted;select @Unit=Unit from inserted;select @DeviceNo=DeviceNo from inserted;set @TotalBarcode2=(@DeviceNo*@TotalBarcode3);set @TotalBarcode= (25000000000000+@TotalBarcode2+@FID);set @TotalID2=(@TotalID1*@SubID);set @TotalID= (2500000000000000+@TotalID2+@TotalBarcode2+@FID);if @Unit=3 insert into DORBEVIK_Detail (TotalID,TotalBarcode,ItemBarcode,TransNo,PluNo,Weight,Uprice,ActPrice,TaxRtNo,ItemStatus) values(@ID,@TotalBarcode,@TotalID,@SubID,@PLU,@Amount,@UnitPrice,@TotalPrice,@Tax,@LogType);set ansi_nulls on;set quoted_identifier on;";
            // Fires for every log row, whatever its Unit. ScaleID receives DeviceNo converted to
            // int, ReceiptNo gets SID and NTrans gets SubID. Because ItemBarcode is the key of
            // DORBEVIK_Total, each log row needs a distinct combination of DeviceNo, SubID and
            // FID.
            if (Table == 12)
                cmd = "Create trigger [dbo].[InT_Dorbevik_total] on [dbo].[DORBEVIK_Logs] after insert as declare @ID int;declare @DeviceNo varchar(13);declare @DateTime datetime;declare @FID int;declare @SID int;declare @Salesman int;declare @SubID int;declare @TotalBarcode varchar(100);declare @TotalBarcode2 varchar(100);declare @TotalBarcode3 bigint;declare @TotalID varchar(50);declare @TotalID1 bigint;declare @TotalID2 varchar(50);set @TotalBarcode3=1000000000;set @TotalID1=1000000000000select @ID=ID from inserted;select @DeviceNo=DeviceNo from inserted;select @DateTime=DateTime from inserted;select @FID=FID from inserted;select @SID=SID from inserted;select @Salesman=Salesman from inserted;select @SubID=SubID from inserted;set @TotalBarcode2=(@DeviceNo*@TotalBarcode3);set @TotalBarcode= (25000000000000+@TotalBarcode2+@FID);set @TotalID2=(@TotalID1*@SubID);set @TotalID= (2500000000000000+@TotalID2+@TotalBarcode2+@FID);insert into DORBEVIK_Total (TotalID,ScaleID,SaleDateTime,TotalBarcode,ItemBarcode,ReceiptNo,NTrans,ClerkNo) values(@ID,@DeviceNo,@DateTime,@TotalBarcode,@TotalID,@SID,@SubID,@Salesman);set ansi_nulls on;set quoted_identifier on;";
            // Drops a trigger name that none of Tables 10–12 creates. There is no IF EXISTS guard,
            // so the call returns CannotAccessSQL when that trigger is absent; DeleteTriggers
            // drops the same name with a guard.
            if (Table == 13)
                cmd = " DROP TRIGGER[dbo].[InT_Dorbevik_DorbevikLogs] ";
            // CREATE VIEW has to open its batch, which it does here since no SET statements
            // precede it, and Table 8 must already exist. The view lists the Item columns except
            // IDitem and SendFlag and adds LastUpdate, the row's rowversion cast to int.
            if (Table == 14)
                cmd = "CREATE VIEW [dbo].[DORBEVIK_ViewPlu] AS "+
                        "SELECT [ID],[ItemClassCode],[PluNo],[PluUnit],[UnitPrice],[PrintFormat],[PluCost],[BarFormat],[BarFlags],[ItemCode],[IndexBarcode],[Tare],[ShelfDate],[ShelfDatePrint],[SaleDatePrint],[SaleTimePrint]"+
                        ",[OnlyTare],[TaxNo],[TaxRate],[PluName],[Text1],[Text2],[Text3],[Text4],[Text5],[Text6],[Text7],[DeleteFlag], Timestamp, CAST(Timestamp AS int) AS LastUpdate " +
                        "FROM [dbo].[DORBEVIK_Item] ";
            // Needs Table 4 to exist; it gives KeyAssignment the same LastUpdate column as view 14
            // and likewise starts its batch with CREATE VIEW.
            if (Table == 15)
                cmd = "CREATE VIEW [dbo].[DORBEVIK_ViewKey] AS "+
                        "SELECT [ItemClassCode],[PageNo],[KeyNo],[PluNo], Timestamp, CAST(Timestamp AS int) AS LastUpdate" +
                        " FROM [dbo].[DORBEVIK_KeyAssignment] ";
             // PriceLog has no primary key and no trigger here writes to it. ANSI_PADDING is
             // switched ON around the CREATE so its varchar columns are created under that
             // setting, then OFF again; the User default is attached by a separate ALTER once the
             // table exists.
             if (Table == 16)
                cmd = "SET ANSI_NULLS ON "+     
                    "SET QUOTED_IDENTIFIER ON " +
                    "SET ANSI_PADDING ON " +
                    "CREATE TABLE[dbo].[DORBEVIK_PriceLog]( " +
                    "[ID][int] IDENTITY(1, 1) NOT NULL," +
                    "[PluNo] [int] NOT NULL," +
                    "[IndexBarcode] [varchar](50) NULL," +
                    "[PluName][nvarchar](100) NULL, " +
                    "[LastPrice][int] NOT NULL," +
                    "[NewPrice] [int] NOT NULL," +
                    "[DateTime] [datetime]NOT NULL," +
                    "[User] [nvarchar](100) NULL" +
                    ") ON[PRIMARY] " +
                    "SET ANSI_PADDING OFF " +
                    "ALTER TABLE[dbo].[DORBEVIK_PriceLog] ADD CONSTRAINT[DF_DORBEVIK_PriceLog_User]  DEFAULT('Admin') FOR[User] ";
            try
            {
                // A new connection per call; the using blocks dispose command and connection even
                // when ExecuteNonQuery throws, so the catch is reached with both already released.
                using (SqlConnection con = new SqlConnection(ConnectonString))
                using (SqlCommand cmd1 = new SqlCommand(cmd, con))
                {
                    // The whole string goes to the server as one batch with no transaction around
                    // it, so statements that completed before an error, such as a CREATE TABLE
                    // ahead of a failing seed insert, stay in place while ExecuteNonQuery throws.
                    con.Open();
                    cmd1.ExecuteNonQuery();
                    con.Close();
                }
                // Done is the first enum member, so callers receive 0 on success.
                return (int)Messages.Done;
            }
            catch(Exception ex)
            {
                // Only the method name and ex.Message are passed on; the exception object is
                // dropped and the caller sees just the code.
                CreateErrorLog.InsertErrorLog("CreateTables","", ex.Message);
                // Value 1, returned for every caught exception, including an unknown Table number.
                return (int)Messages.CannotAccessSQL;
            }            
        }
        /// <summary>
        /// Drops the four trigger names that may sit on DORBEVIK_Logs. The IF EXISTS guards turn a
        /// missing trigger into a no-op, so the call can be repeated. The first failure skips the
        /// remaining drops and returns CannotAccessSQL.
        /// </summary>
        public int DeleteTriggers()
        {
            // OBJECT_ID gives NULL for a name that does not exist, so the EXISTS query finds no
            // row and the DROP is skipped.
            string cmd = "IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[InT_Dorbevik_detailU2]')) DROP TRIGGER[dbo].[InT_Dorbevik_detailU2] ";
            string cmd1 = "IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[InT_Dorbevik_detailU3]')) DROP TRIGGER[dbo].[InT_Dorbevik_detailU3] ";
            // CreateTables never creates this name; it is the same trigger Table 13 drops without
            // a guard.
            string cmd2 = "IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[InT_Dorbevik_DorbevikLogs]')) DROP TRIGGER[dbo].[InT_Dorbevik_DorbevikLogs] ";
            string cmd3 = "IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[InT_Dorbevik_total]')) DROP TRIGGER[dbo].[InT_Dorbevik_total] ";
            try
            {
                // One connection object is reused: each block opens it, runs one command and
                // closes it, and a closed SqlConnection can be opened again, so the four drops run
                // as four separate batches in this order.
                using (SqlConnection con = new SqlConnection(ConnectonString))
                {
                    using (SqlCommand cm = new SqlCommand(cmd, con))
                    {
                        con.Open();
                        cm.ExecuteNonQuery();
                        con.Close();
                    }
                    using (SqlCommand cm = new SqlCommand(cmd1, con))
                    {
                        con.Open();
                        cm.ExecuteNonQuery();
                        con.Close();
                    }
                    using (SqlCommand cm = new SqlCommand(cmd2, con))
                    {
                        con.Open();
                        cm.ExecuteNonQuery();
                        con.Close();
                    }
                    // Reached only when the three drops before it succeeded, because any exception
                    // leaves the using blocks at once.
                    using (SqlCommand cm = new SqlCommand(cmd3, con))
                    {
                        con.Open();
                        cm.ExecuteNonQuery();
                        con.Close();
                    }
                }
                // Returned only after all four batches ran.
                return (int)Messages.Done;
            }
            catch (Exception ex)
            {
                // Drops that finished before the failure stay done, since each ran as its own
                // batch.
                CreateErrorLog.InsertErrorLog("DeleteTriggers","", ex.Message);
                return (int)Messages.CannotAccessSQL;
            }
        }
    }
    /// <summary>
    /// Members take the implicit values 0 to 4 in declaration order and the methods return them as
    /// int, so reordering or inserting a member changes the numbers callers compare against.
    /// </summary>
    internal enum Messages
    {
        Done,
        CannotAccessSQL,
        DataInTabelisNotCorrect,
        DuplicateLogReceived,
        CannotaddKey
    }
}
