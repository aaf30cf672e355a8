/*
 * Runs one card-terminal transaction and turns the terminal's fixed-width reply into a JSON
 * DataRec. StartTran builds the request fields, checks the device at IPPortName, starts the
 * transaction through ECRLIB, then passes the raw reply, the transaction-code byte and the type
 * text to parseEcrResponse. parseEcrResponse moves a single cursor, j, through the reply and reads
 * each field at a width taken from the static S_* constants, so each field's offset depends on
 * every width before it. Any exception in StartTran, including one thrown while parsing, comes
 * back as a FAIL record that carries the static progress markers s and c.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using dotNET_ECRLIB;


namespace RENLEZO
{
    /// <summary>
    /// Holds only static members, so the field widths, the shared FuncLib and the progress strings
    /// are common to every call in the process.
    /// </summary>
    public class RENLEZO
    {
        //静态变量
        //Field length
        public static int S_ECR_No = 3;
        /// <summary>
        /// In parseEcrResponse this width is skipped, not decoded.
        /// </summary>
        public static int S_ECR_Recpt_No = 10;   //ECR        
        /// <summary>
        /// The amount is read as 12 ASCII characters and formatted by fn.FormatAmount.
        /// </summary>
        public static int S_Trans_Amt = 12;

        public static int S_Respcode = 3;
        /// <summary>
        /// Width of the card-number field, which is stored untrimmed in PAN_STR.
        /// </summary>
        public static int S_PAN = 20;
        public static int S_EXPDATE = 4;
        /// <summary>
        /// Skipped without decoding, like S_ECR_No, S_TIME and S_TID.
        /// </summary>
        public static int S_ISNAME = 10;

        public static int S_AUTH = 6;
        public static int S_DATE = 4;
        public static int S_TIME = 6;
        /// <summary>
        /// The RRN read at this width in the header is not stored. Rec.RRN is filled later from the
        /// space-separated ID block.
        /// </summary>
        public static int S_RRN = 12;

        /// <summary>
        /// 32 bytes. This width is used for most Arabic/English text pairs in the receipt block,
        /// and in some slots it is extended by 10 so that the cursor skips 42 bytes.
        /// </summary>
        public static int S_TCNAME = 32;
        public static int S_TRDTTM = 12;

        /// <summary>
        /// The Arabic card-type decode reads up to this width, while the cursor always advances by
        /// all of it.
        /// </summary>
        public static int S_CARDTYPE = 26;

        public static int S_TID = 16;


        /// <summary>
        /// Width of the ID block that is collapsed and split into BANK_ID, MID, TID, MCC, STAN,
        /// SWID and RRN.
        /// </summary>
        public static int S_IDData = 80;
        /// <summary>
        /// No method here reads this width.
        /// </summary>
        public static int S_TID_MID_MCC_RRN_STAN_BANK_SWID = 63;

        /// <summary>
        /// Width of the EMV data field, stored as ASCII text in EMVDATA_STR.
        /// </summary>
        public static int S_EMVData = 120;

        public static int S_ISID = 2;
        //variables  
        public static FuncLib fn = new FuncLib();
        /// <summary>
        /// Progress marker set at each stage of StartTran ("1" to "4", plus the device name before
        /// the check), so a FAIL message shows how far the call got.
        /// </summary>
        public static string s;
        /// <summary>
        /// Holds the check-device reply text. It is reused as the parse message on success and
        /// appended to the error on failure.
        /// </summary>
        public static string c;
        
        

        /// <summary>
        /// Decodes ret into a DataRec and returns it as JSON. The first byte of A4_1 sets the size
        /// of the leading length value and whether the receipt block is parsed. MSIGD_String must
        /// be one of the listed transaction codes for the receipt block to be read. Each field is
        /// read only while j is below the length value. A field that starts before that bound is
        /// read at full width, so ret must hold every field that begins inside it. The JSON STATUS
        /// is always SUCCESS, so callers judge the outcome from RESP_CODE.
        /// </summary>
        public static string parseEcrResponse(byte[] ret, byte[] A4_1, string MSIGD_String, string msg)
        {
            // Fields that are never reached keep their DataRec defaults, so a short reply gives a
            // record with empty tail fields rather than an error.
            DataRec Rec = new DataRec();
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); //ISO-8859-6 for the Arabic fields
            int S_TRANSSTATUS;
            int len, j;
            string t_buf;
            // With 0xB5 the bound is one byte and data starts at index 1. With any other code it
            // is a two-byte big-endian value and data starts at index 2. Example: ret[0]=0x01 and
            // ret[1]=0x2C give 300.
            if (A4_1[0] == 0xB5)
            {
                S_TRANSSTATUS = ret[0];
                j = 1;
            }
            else
            {
                S_TRANSSTATUS = (ret[0] << 8) | ret[1];
                j = 2;
            }
            // Traced offsets for the two-byte case: j goes 2→5 (ECR no.), →15 (receipt no.),
            // amount at 15–26, response code at 27–29, PAN at 30–49, expiry at 50–53, issuer name
            // skipped to 64, auth at 64–69, date at 70–73, time skipped to 80, RRN at 80–91, TID
            // skipped to 108.
            if (j < S_TRANSSTATUS) j = j + S_ECR_No; //A4_2A-len(S_ECR_No), //ECR对帐单序号  

            if (j < S_TRANSSTATUS) j = j + S_ECR_Recpt_No; //将A4_2C-len(S_ECR_Recpt_No), //ECR电子凭证序列号  

            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_Trans_Amt);
                j = j + S_Trans_Amt;
                // Both amount strings come from the same formatted text. The Arabic one only has
                // its digits converted, and the currency word is added as a suffix instead of a
                // prefix.
                string formattedNumber = fn.FormatAmount(t_buf);
                Rec.TXNAMT_EN = "SAR " + formattedNumber;
                Rec.TXNAMT_AR = fn.ConvertToEasternArabicNumerals(formattedNumber) + " ريال ";
            }
            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_Respcode);
                Rec.RESP_CODE = t_buf;
                j = j + S_Respcode; // A4_2F-len(S_Respcode), //响应码
            }
            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_PAN);
                j = j + S_PAN; // A4_2G-len(S_PAN), //主账号
                Rec.PAN_STR = t_buf;
            }
            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_EXPDATE);
                j = j + S_EXPDATE; // A4_2H-len(S_EXPDATE), //卡有效期
                Rec.EXP_STR = t_buf;
            }
            if (j < S_TRANSSTATUS) j = j + S_ISNAME; // A4_2I-len(S_ISNAME), //发卡行名称

            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_AUTH);
                j = j + S_AUTH; // A4_2J-len(S_AUTH), //授权号
            }
            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_DATE);
                j = j + S_DATE; // A4_2K-len(S_DATE), //交易日期
                // The four characters are split as day then month and rebuilt as month, day and
                // the local clock's year. Example: "2503" read in 2024 gives "03252024". The year
                // comes from the machine's clock, not from the reply.
                string merchantDisplayDateMonth = t_buf.Substring(2, 2);
                string merchantDisplayDateDay = t_buf.Substring(0, 2);
                int currentYear = DateTime.Now.Year;

                string cy = currentYear.ToString();
                string merchantDisplayDate = merchantDisplayDateMonth + merchantDisplayDateDay + cy;

            }
            if (j < S_TRANSSTATUS) j = j + S_TIME; // A4_2L-len(S_TIME), //交易时间  

            if (j < S_TRANSSTATUS)
            {
                t_buf = Encoding.ASCII.GetString(ret, j, S_RRN);
                j = j + S_RRN; // A4_2N-len(S_RRN), //检索参考号
            }
            if (j < S_TRANSSTATUS) j = j + S_TID; //Merchant TID

            // The receipt block is parsed only for codes other than 0xB5 and 5. StartTran always
            // passes 0x11, so its replies always take this path.
            if (A4_1[0] != 0xB5 && A4_1[0] != 5)
            {
                // Up to two 0x1D separator bytes are skipped, one check at a time. In the trace
                // above, two separators move j from 108 to 110, where the Arabic merchant name
                // starts.
                if ((j < S_TRANSSTATUS) && (ret[j] == 0x1D)) j++; //TAG1D 分隔符
                if ((j < S_TRANSSTATUS) && (ret[j] == 0x1D)) j++; //TAG1D 分隔符
                // Only the six listed codes parse the receipt block. Any other type text leaves
                // Rec with just the header fields.
                switch (MSIGD_String)
                {
                    case "PUR":
                    case "REF":
                    case "PCB":
                    case "REV":
                    case "AUT":
                    case "ADV":
                        if (j < S_TRANSSTATUS)
                        {
                            // Arabic fields are decoded with the ISO-8859-6 single-byte Arabic
                            // code page, and English fields with ASCII.
                            Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                            byte[] pT = new byte[S_TCNAME];

                            RENLEZO.fn.ClrIt(pT, 0, S_TCNAME);
                            RENLEZO.fn.MoveIt(pT, ret, 0, j, S_TCNAME);
                            // This is the only Arabic field whose decoded length is limited to
                            // fn.StrLn's count over the 32-byte copy. The other Arabic fields
                            // decode all their bytes and depend on Trim.
                            len = fn.StrLn(pT, 0, S_TCNAME);
                            byte[] newbyte = new byte[len];
                            fn.MoveIt(newbyte, pT, 0, 0, len);
                            // The cursor still advances a full 32 bytes, whatever length was
                            // decoded.
                            j += S_TCNAME;
                            Rec.TCNAME_AR = arabic.GetString(newbyte).Trim();
                        }
                        if (j < S_TRANSSTATUS)
                        {

                            t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                            j += S_TCNAME;
                            Rec.TCNAME_EN = t_buf.Trim();

                        }

                        if (j < S_TRANSSTATUS)
                        {
                            Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                            byte[] pT1 = new byte[S_TCNAME];

                            RENLEZO.fn.ClrIt(pT1, 0, S_TCNAME);
                            RENLEZO.fn.MoveIt(pT1, ret, 0, j, S_TCNAME);
                            j += S_TCNAME;
                            Rec.TCADDR_AR = arabic.GetString(pT1).Trim();
                        }
                        if (j < S_TRANSSTATUS)
                        {
                            t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                            j += S_TCNAME;
                            Rec.TCADDR_EN = t_buf.Trim();

                        }
                        if (j < S_TRANSSTATUS)
                        {
                            Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                            byte[] pT2 = new byte[S_TCNAME];

                            RENLEZO.fn.ClrIt(pT2, 0, S_TCNAME);
                            RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                            j += S_TCNAME;
                            Rec.TCCITY_AR = arabic.GetString(pT2).Trim();
                        }
                        if (j < S_TRANSSTATUS)
                        {
                            t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                            j += S_TCNAME;
                            Rec.TCCITY_EN = t_buf.Trim();

                        }

                        // Within the six cases above, MSIGD_String is never REC, SNA or GET, so
                        // this block always runs.
                        if (MSIGD_String != "REC" && MSIGD_String != "SNA" && MSIGD_String != "GET")
                        {
                           
                            if (j < S_TRANSSTATUS)
                            {
                                // A 10-byte date is followed by an 8-byte time (S_TIME+4 and
                                // S_TIME+2). The end date and time further down use the same
                                // widths.
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TIME+4);

                                j = j + S_TIME+4;
                                Rec.ST_DATE_STR = t_buf.Trim();

                            }
                           
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TIME+2);
                                j = j + S_TIME+2;
                                Rec.ST_TIME_STR = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_IDData);
                                j = j + S_IDData;
                                // Runs of 11 spaces down to 2 spaces are each replaced by one
                                // space, longest first, so gaps of up to 11 spaces become one
                                // separator. Example: "80  123   456" becomes "80 123 456".
                                for (int n = 10; n > 0; n--)
                                {
                                    String tab = " ";
                                    for (int m = 0; m < n; m++)
                                        tab = tab + " ";
                                    t_buf = t_buf.Replace(tab, " ");  //replace多个空格为单个空格
                                }
                                // At least seven tokens are required. A shorter split throws
                                // IndexOutOfRangeException, which StartTran's catch returns as a
                                // FAIL record.
                                string[] words1 = t_buf.Split(new char[] { ' ' });
                                Rec.BANK_ID = words1[0].Trim();
                                Rec.MID = words1[1].Trim();
                                Rec.TID = words1[2].Trim();
                                Rec.MCC = words1[3].Trim();
                                Rec.STAN = words1[4].Trim();
                                Rec.SWID = words1[5].Trim();
                                Rec.RRN = words1[6].Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                // The buffer size comes from fn.StrLn over S_CARDTYPE bytes of ret at j.
                                // It is not a fixed width, so only the measured part is decoded.
                                byte[] pT2 = new byte[fn.StrLn(ret, j, S_CARDTYPE)];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);

                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, pT2.Length);
                                j += S_CARDTYPE;
                                Rec.CSH_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_CARDTYPE);
                                j = j + S_CARDTYPE;
                                Rec.CSH_EN = t_buf.Trim();


                            }
                         
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME;
                                Rec.TXN_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.TXN_EN = t_buf.Trim();
                                // For these two English transaction names the decoded Arabic text
                                // is replaced with fixed Arabic strings.
                                if (Rec.TXN_EN == "REVERSAL") Rec.TXN_AR = "عملية معكوسه";
                                else if (Rec.TXN_EN == "PURCHASE ADVICE") Rec.TXN_AR = "إشعار بالشراء";

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME;


                                Rec.TXNAMT_TXT_AR = arabic.GetString(pT2).Trim();
                                // Same override rule as TXN_AR, keyed on the English transaction
                                // name read just before.
                                if (Rec.TXN_EN == "REVERSAL") Rec.TXNAMT_TXT_AR = "المبلغ الملغي";
                                else if (Rec.TXN_EN == "PURCHASE ADVICE") Rec.TXNAMT_TXT_AR = "مبلغ الإاشعار";
                                // TXN_TYPE is set only for this English name and otherwise keeps
                                // its DataRec default.
                                if (Rec.TXN_EN == "PURCHASE WITH NAQD") Rec.TXN_TYPE = "CB";

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                // Copies a 34-byte block and moves the cursor past it. Nothing
                                // from this block is stored in Rec.
                                byte[] pT2 = new byte[34];
                                RENLEZO.fn.ClrIt(pT2, 0, 34);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, 34);
                                j += 34;
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += S_TCNAME;
                                Rec.TXNAMT_TXT_EN = t_buf.Trim();

                            }
                            // This overwrites the "SAR …" amount set in the header with the
                            // terminal's own trimmed text. The read is 32 bytes, but the cursor
                            // moves 34.
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += 34;
                                Rec.TXNAMT_EN = t_buf.Trim();

                            }
                            // The response texts use a literal 16-byte width for each language.
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[16];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, 16);
                                j += 16;
                                Rec.RESP_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {

                                t_buf = Encoding.ASCII.GetString(ret, j, 16);
                                j += 16;
                                Rec.RESP_EN = t_buf.Trim();

                            }

                            // Each slot of this kind takes 42 bytes (S_TCNAME+10), and only its
                            // first 32 are decoded.
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME+10;
                                Rec.RESP_TXT_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {

                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += S_TCNAME + 10;
                                Rec.RESP_TXT_EN = t_buf.Trim();
                                // For this one English response text the Arabic text is replaced
                                // with a fixed string.
                                if (Rec.RESP_TXT_EN == "DEVICE OWNER IDENTITY VERIFIED") Rec.RESP_TXT_AR = "تم التحقق من هوية حامل الجهاز";

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME;
                                Rec.SIGN_TXT1_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += S_TCNAME;
                                Rec.SIGN_TXT1_EN = t_buf.Trim();

                            }

                            // SIGN_TXT2 is a single ASCII field with no Arabic pair, and it also
                            // uses a 42-byte slot.
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += S_TCNAME+10;
                                Rec.SIGN_TXT2 = t_buf.Trim();
                            }

                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME+10;
                                Rec.SIGN_TXT3_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {

                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j += S_TCNAME + 10 ;
                                Rec.SIGN_TXT3_EN = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)

                            {
                                // This block is copied, but it is only skipped. Nothing is decoded
                                // into Rec.
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, S_TCNAME);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME;
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.AUTH_EN = t_buf.Trim();
                                // The Arabic auth text is the same trimmed ASCII value with its
                                // Western digits converted to Eastern Arabic digits by FuncLib.
                                Rec.AUTH_AR = fn.ConvertToEasternArabicNumerals(t_buf.Trim());
                            }

                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j += S_TCNAME;
                                Rec.AUTH_TXT_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.AUTH_TXT_EN = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TIME+4);

                                j = j + S_TIME+4;
                                Rec.END_DATE_STR = t_buf.Trim();

                            }

                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TIME+2);
                                
                                j = j + S_TIME+2;
                                Rec.END_TIME_STR = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.FTR_MADA_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.FTR_MADA_EN = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.FTR_RCPT_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.FTR_RCPT_EN = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256
                                byte[] pT2 = new byte[S_TCNAME];
                                RENLEZO.fn.ClrIt(pT2, 0, pT2.Length);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.COPY_STR_AR = arabic.GetString(pT2).Trim();


                            }
                            if (j < S_TRANSSTATUS)
                            {
                                t_buf = Encoding.ASCII.GetString(ret, j, S_TCNAME);
                                j = j + S_TCNAME;
                                Rec.COPY_STR_EN = t_buf.Trim();


                            }
                            // EMV data is kept as the trimmed ASCII text of the 120-byte field.
                            if (j < S_TRANSSTATUS)
                            {

                                t_buf = Encoding.ASCII.GetString(ret, j, S_EMVData);
                                j = j + S_EMVData;
                                Rec.EMVDATA_STR = t_buf.Trim();

                            }
                            if (j < S_TRANSSTATUS)
                            {
                                Encoding arabic = Encoding.GetEncoding("ISO-8859-6"); //ISO-8859-6  windows-1256                                                                                  
                                byte[] pT2 = new byte[42];
                                RENLEZO.fn.ClrIt(pT2, 0, 42);
                                RENLEZO.fn.MoveIt(pT2, ret, 0, j, 42);
                                j += 42;
                                Rec.CAMPAIGN_AR = arabic.GetString(pT2).Trim();
                            }
                            if (j < S_TRANSSTATUS)
                            {
                                // This is the last field, so j is not advanced after it.
                                t_buf = Encoding.ASCII.GetString(ret, j, 42);
                                Rec.CAMPAIGN_EN = t_buf.Trim();

                            }
                        }

                        break;
                }

            }
            // Set unconditionally on every path through this method, including replies too short
            // to reach any field.
            Rec.STATUS = "SUCCESS";
            Rec.ERROR_MSG = msg;
            return JsonConvert.SerializeObject(Rec);
        }

        /// <summary>
        /// Runs one transaction of type TransType for amount on the device named by IPPortName, and
        /// always returns JSON. Success returns the parsed reply. Any exception, from ECRLIB or
        /// from parsing, returns STATUS "FAIL" with the exception message and the last values of s
        /// and c.
        /// </summary>
        public static string StartTran(string TransType, string amount, string IPPortName)
        {
            try
            {

                s = "1";
                // The ASCII values here are fixed request settings. Only TransType, amount and
                // IPPortName come from the caller.
                byte[] A4_1 = Encoding.ASCII.GetBytes("E"); //交易索引格式: 'A'--短信索引格式; 'E'--短ECR格式; 'D'--长索引格式.
                byte[] A4_2A = Encoding.ASCII.GetBytes(" "); //ECR对帐单号
                byte[] A4_2C = Encoding.ASCII.GetBytes(" "); //ECR电子凭证号
                // A4_3DE is also passed to parseEcrResponse as its A4_1 argument, so 0x11 selects
                // the two-byte length and the receipt-block parse.
                byte[] A4_3DE = new byte[1]; //交易码合法性 DE=交易码
                A4_3DE[0] = 0x11;
                byte[] A4_3G = Encoding.ASCII.GetBytes(" ");  //交易状态
                byte[] A4_4A1 = Encoding.ASCII.GetBytes(TransType); //交易类型
                byte[] A4_4A = Encoding.ASCII.GetBytes("123"); //店主代码
                byte[] A4_4B = Encoding.ASCII.GetBytes("0123456789"); //POS机号
                byte[] A4_4C = Encoding.ASCII.GetBytes(amount); //交易金额


                // The type bytes are decoded back to text and become MSIGD_String. Example: "PUR"
                // selects the purchase branch of the parser.
                String A4_4A1_str = Encoding.ASCII.GetString(A4_4A1);
                s = "2";
                dotNET_ECRLIB.ECRLIB ecrlib = new dotNET_ECRLIB.ECRLIB();
                s = "Before Check " + IPPortName;

                // The check result is only recorded as text in c and never tested, so the
                // transaction starts whatever the check returned.
                byte[] retcheckdevice = ecrlib.checkDevice2(IPPortName);
                c = "CHECK DEVICE TID : " + IPPortName + " >> " + System.Text.Encoding.ASCII.GetString(retcheckdevice);

                s = "3";
                byte[] ret = ecrlib.StartAUCECRTran(A4_4A1, A4_4A, A4_4B, A4_4C, A4_1, A4_2A, A4_2C, A4_3DE, A4_3G, IPPortName, 1);
                s = "4";
                // The message stored in ERROR_MSG on success is the device-check text followed by
                // " || " and the requested amount.
                return parseEcrResponse(ret, A4_3DE, A4_4A1_str, c + " || " + amount);
            }
            catch (Exception ex)
            {
                // A fresh DataRec is used, so a failure carries only STATUS and ERROR_MSG and none
                // of the transaction fields.
                DataRec Rec = new DataRec();
                Rec.STATUS = "FAIL";
                // s shows the last stage reached ("1"–"4" or the pre-check text) and c the last
                // device-check text. Both are static, so c can still hold the previous call's
                // value if the failure happened before the check.
                Rec.ERROR_MSG = ex.Message + " - " + s + " - " + c;
                return JsonConvert.SerializeObject(Rec);
            }
        }
    }
}
