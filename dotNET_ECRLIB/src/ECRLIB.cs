/*
 * Runs payment transactions and device checks against an EFTPOS terminal over serial, TCP or
 * Bluetooth links, with the frame building and response parsing done by a native DllNative
 * library. SetComms picks the link type from the address text and keeps one shared Comms object,
 * and every public entry point calls it before talking to the terminal. Start_Send then runs the
 * exchange: a start command, an ACK, the request body, and a read loop that handles
 * acknowledgements, display text and retries until a full response arrives. During that loop the
 * shared MIRROR_MSG string is updated so the host can poll it while the call blocks. Log paths,
 * the busy flag and the connection are shared state, so calls must not overlap.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;

namespace dotNET_ECRLIB
{
    /// <summary>
    /// Exposes the transaction API; most state is static, so every instance, including the one from
    /// GetInstance, uses the same connection, logger and display text.
    /// </summary>
    public class ECRLIB
    {
        /// <summary>
        /// Shared helper for buffer clearing, copying, comparing, LRC calculation and digit checks,
        /// used by every method below.
        /// </summary>
        private static FuncLib fn = new FuncLib();
        private const int COMMS_SERIAL = 1;
        private const int COMMS_TCP = 2;
        private const int COMMS_BT = 3;
        private const int STX = 2;
        private const int ETX = 3;
        /// <summary>
        /// Display text for the host. Start_Send updates it while a transaction runs, and the
        /// static mirrorMessage methods read it without needing an instance.
        /// </summary>
        private static String MIRROR_MSG = "";
        private const int MAX_WRITE = 4096;
        /// <summary>
        /// Logging switch passed to every logging, comms and native call; SetComms overwrites it
        /// with the caller's value.
        /// </summary>
        private int log = 1;
        /// <summary>
        /// Stays -1 until SetComms recognises an address. It holds the last recognised type even
        /// when a later address is rejected.
        /// </summary>
        private int commsType = -1;
        private static Logging logging = new Logging();
        /// <summary>
        /// Empty until SetComms builds the day's log file names, so logging before the first
        /// SetComms call writes to an empty path.
        /// </summary>
        private String szOutFile = "";
        private String szOutFile_rcvd = "";
        private String szOutFile_comms = "";
        /// <summary>
        /// Terminal type this library expects. checkDeviceFn pushes it to the terminal when the
        /// reported type differs, and it is passed to ExtractResponse.
        /// </summary>
        private static int ecrType = 7;
        /// <summary>
        /// Cached Bluetooth link state, refreshed by the 5-second timer and by the Bluetooth waits
        /// in Start_Send and checkDeviceFn.
        /// </summary>
        private static bool btConnStatus = false;
        /// <summary>
        /// Single shared connection. SetComms creates it and replaces it only when the link type or
        /// destination changes.
        /// </summary>
        private static Comms comms = null;
        private const String ECRLIB_VER = "ver-20251020_CW00004";
        /// <summary>
        /// Working copy of the current request's fields; ClearNGetInputData rebuilds it at the
        /// start of each transaction.
        /// </summary>
        private static InputData inpdt = new InputData();
        private static int txnLang = 0;
        private static int ecrType_input = 0;
        /// <summary>
        /// Busy flag: 0xF1 while a transaction is in progress, 0 otherwise; Start_Send rejects a
        /// new request while it is set.
        /// </summary>
        private int IN_START_SEND = 0;
        private int txnReqSent = 0;
        private static int INSTANCE_NO = 0;
        private int fnMirrorMsgCount = 0;
        /// <summary>
        /// Instance returned by GetInstance; it is created on first use.
        /// </summary>
        private static ECRLIB ecrlib = null;
        /// <summary>
        /// Polls the Bluetooth link state in the background once BtConnect has started it.
        /// </summary>
        private static System.Timers.Timer btConnTmr = new System.Timers.Timer();

        [DllImport("DllNative.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int Test(int a, int b);

        [DllImport("DllNative.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int Test2(byte[] Msg_ID, byte[] ECR_No, byte[] ECR_Recpt_No,
             byte[] Trans_Amt, byte[] A1, byte[] A2, byte[] A3,
             byte[] A4, byte[] A5, int log, byte[] arr, int ecrConst, byte[] CustomData, int CustomDataLn);

        /// <summary>
        /// Builds the framed request into arr and returns its length; Start_Send treats any length
        /// above 1000 as a validation failure.
        /// </summary>
        [DllImport("DllNative.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int BuildReqMsg(byte[] Msg_ID, byte[] ECR_No, byte[] ECR_Recpt_No, byte[] Trans_Amt, byte[] A1, byte[] A2, byte[] A3,
             byte[] A4, byte[] A5, int log, byte[] arr, int ecrConst, byte[] CustomData, int CustomDataLn);

        /// <summary>
        /// Extracts the data part of a terminal response into outBfr and returns its length. With
        /// verifyEcrNo set, Start_Send treats a zero result as a failed check.
        /// </summary>
        [DllImport("DllNative.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int ExtractResponse(byte[] InBuf, int inLen, byte[] outBfr, int ecrType, byte[] ECR_No,
             byte[] ECR_Recpt_No, byte[] Trans_Amt, int verifyEcrNo, byte[] Msg_ID, int log);

        /// <summary>
        /// Lazy singleton accessor. It has no locking, so two threads calling it first at the same
        /// moment can each create an instance.
        /// </summary>
        public static ECRLIB GetInstance()
        {
            if (ecrlib == null)
            {
                ecrlib = new ECRLIB();
            }
            return ecrlib;
        }

        //Timer trigger method for 5 seconds interval
        private void btConnTmr_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the link is polled and then restarted with a 5000 ms
            // interval, so polls never overlap. The first poll uses the timer's default interval
            // before this line sets 5 s.
            btConnTmr.Stop();
            //Call comms class method
            btConnStatus = comms.getBtConnStatus();

            //keep timer interval at 5 s
            btConnTmr.Interval = 5000;
            btConnTmr.Start();
        }

        /// <summary>
        /// Works out the link type from the address text and makes sure the shared Comms object
        /// points at it. An address that matches no rule returns early and leaves the type and
        /// connection unchanged. Exceptions are only written to the console, so callers continue
        /// with whatever connection already exists.
        /// </summary>
        public void SetComms(int logMsgs, String valueIPOrPort)
        {
            log = logMsgs;
            try
            {
                Test(1, 2);
                // The three log file names carry the date of this call, so a process that runs
                // past midnight keeps writing to the earlier day's files until SetComms runs
                // again.
                szOutFile = "logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                szOutFile_rcvd = "logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__Rcvd.txt";
                szOutFile_comms = "logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__comms.txt";

                if (valueIPOrPort.Contains("."))
                {
                    String temp = valueIPOrPort.Replace(".", "");

                    if (fn.checkNum(temp, temp.Length))
                        commsType = COMMS_TCP;
                    else
                        return;
                }
                else if (valueIPOrPort.Contains(":") && valueIPOrPort.Length == 17)
                {
                    // Colon-separated addresses exactly 17 characters long are Bluetooth. For
                    // example "00:11:22:AA:BB:CC" becomes 12 characters that must all be hex.
                    String temp = valueIPOrPort.Replace(":", "");

                    if (fn.checkHex(String2Bytes(temp), temp.Length))
                        commsType = COMMS_BT;
                    else
                        return;
                }
                else if (valueIPOrPort.Substring(0, 3) == "COM")
                {
                    // Anything starting with "COM" is serial. A string shorter than 3 characters
                    // makes Substring throw, and the catch below absorbs it.
                    commsType = COMMS_SERIAL;
                }
                else
                {
                    return;
                }

                // The connection is reused across calls and rebuilt only when the link type or
                // destination changes.
                if (comms == null)
                {
                    comms = new Comms(commsType, valueIPOrPort, logging);
                }
                else if (commsType != comms.GetCommsType() || (valueIPOrPort != comms.GetCommsDest()))
                {
                    // The old connection is closed before it is replaced, so a changed port or
                    // address does not leave the previous link open.
                    comms.CloseConnection(log, szOutFile, 1);
                    comms = null;
                    comms = new Comms(commsType, valueIPOrPort, logging);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported only on the console; the caller gets no failure signal from
                // this method.
                Console.WriteLine("Exception in SetComms: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a transaction that may carry a bill number as custom data. It returns a 20000-byte
        /// buffer holding the extracted response, which stays all zeros when the transaction fails.
        /// Start_Send's result code is discarded here, and exceptions are swallowed.
        /// </summary>
        public byte[] StartAUCECRTranWithBillNo(byte[] MSGID, byte[] ECRNO, byte[] ECR_RCPT, byte[] AMOUNT,
            byte[] A1, byte[] A2, byte[] A3, byte[] A4, byte[] A5, String ipaddressOrPort, int log, byte[] billNo)
        {
            byte[] tempBuffer = new byte[20000];

            // Called before the try block, so a bad address reaches Start_Send with whatever
            // connection was configured before.
            SetComms(log, ipaddressOrPort);

            try
            {
                bool isValidBillNo = false;
                int billNoLen = 0;
                if (billNo != null)
                {
                    billNoLen = billNo.Length;
                    // A bill number is used only when it has 1 to 25 bytes and passes the digit
                    // check. A null, empty, too long or non-numeric value silently falls back to
                    // the plain request.
                    if (billNo.Length > 0 && billNo.Length <= 25 && fn.checkNum(billNo, billNo.Length))
                    {
                        isValidBillNo = true;
                    }
                }
                if (isValidBillNo)
                {
                    // Example: bill number "12345" gives length 5, padded to "05", so billVal is
                    // "01100105" followed by "12345", which is 13 characters.
                    String billVal = "011001" + billNoLen.ToString().PadLeft(2, '0') + System.Text.Encoding.ASCII.GetString(billNo);
                    // Ten extra zero bytes follow the text, but only billVal.Length bytes are
                    // passed on as CustomDataLn.
                    byte[] CustomData = new byte[billVal.Length + 10];
                    fn.ClrIt(CustomData, 0, CustomData.Length);
                    fn.MoveIt(CustomData, System.Text.Encoding.ASCII.GetBytes(billVal), 0, 0, billVal.Length);

                    // The bill-number request uses request constant 0x8121 together with custom
                    // data; the plain path below uses 0x8021 with no custom data.
                    Start_Send(MSGID, ECRNO, ECR_RCPT, AMOUNT, A1, A2, A3, A4, A5, 0, log, tempBuffer, 0x8121, CustomData, billVal.Length);
                }
                else
                {
                    Start_Send(MSGID, ECRNO, ECR_RCPT, AMOUNT, A1, A2, A3, A4, A5, 0, log, tempBuffer, 0x8021, new byte[1], 0);
                }
            }
            catch (Exception ex)
            {

            }

            // Start_Send fills this buffer only when it receives a response, so the caller must
            // tell failure from an all-zero buffer.
            return tempBuffer;
        }

        /// <summary>
        /// Same as StartAUCECRTranWithBillNo but never adds custom data; the result buffer is
        /// zero-filled if no response was extracted.
        /// </summary>
        public byte[] StartAUCECRTran(byte[] MSGID, byte[] ECRNO, byte[] ECR_RCPT, byte[] AMOUNT,
            byte[] A1, byte[] A2, byte[] A3, byte[] A4, byte[] A5, String ipaddressOrPort, int log)
        {
            byte[] tempBuffer = new byte[20000];

            SetComms(log, ipaddressOrPort);

            try
            {
                Start_Send(MSGID, ECRNO, ECR_RCPT, AMOUNT, A1, A2, A3, A4, A5, 0, log, tempBuffer, 0x8021, new byte[1], 0);
            }
            catch (Exception ex)
            {

            }

            return tempBuffer;
        }

        /// <summary>
        /// Runs one full transaction and returns a code. 0xF1 means busy, 0xF0 means request build
        /// or response verification failed, 0x01 means the open or Bluetooth link failed, 0x02 or
        /// 0x0A means the start command could not be sent or its reply not read, and 0x03 means no
        /// ACK. 0x04 means the request send failed, 0x50 means RES or DOW was sent without waiting,
        /// 0x0C means the response read failed, 0x06 means a NAK or ACK send failed, 0x05 means a
        /// port error, 0x07 means the terminal cancelled, 0xFF means success and 0x09 means retries
        /// ran out.
        /// </summary>
        public int Start_Send(byte[] Msg_ID1, byte[] ECR_No1, byte[] ECR_Recpt_No1, byte[] Trans_Amt1,
             byte[] addfield1a, byte[] addfield2a, byte[] addfield3a,
             byte[] addfield4a, byte[] addfield5a,
             int COMMportno1, int log, byte[] oBfr, int ecrConst, byte[] CustomData, int CustomDataLn)
        {
            bool ackRcvd = false;
            bool ackRcvd2 = false;
            // Response read timeout, logged as seconds. It is replaced before the first read by
            // the config value or 180, and by 8 on later passes.
            int resptTimeOut = 400;                                                 //Will be used for TCP and BT
            byte[] outBody = new byte[MAX_WRITE];
            byte[] start_cmd = new byte[4];
            byte[] retryArr = new byte[4];
            byte[] stdardArr = new byte[MAX_WRITE];
            byte[] Response = new byte[20000];
            byte[] preResp = new byte[MAX_WRITE];
            int outBodyLn = 0;
            int start_cmdLn = 0;
            int respLn = 0;
            int errCd = 0;
            int retryCntr = 0;
            int preRespLn = 0;
            int retryload = 0;
            int verifyResp = 0;
            byte[] retryArr1 = new byte[50];
            String szConfigFile = "CONFIG_COMMS.txt";
            int resptTimeOut_Env = 0;

            //Check if directory Logs exists, else create
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            // The same banner goes to the main log and to the received-data log so both files mark
            // where each transaction starts.
            logging.WriteLog_1(log, "#=============== CustomDLL: " + ECRLIB_VER + " =============# [TXN] - " + commsType.ToString(), szOutFile);
            logging.WriteLog_1(log, "#=============== CustomDLL: " + ECRLIB_VER + " =============# [TXN] - " + commsType.ToString(), szOutFile_rcvd);

            // Re-entry guard. It is checked before the flag is set below, so this rejection leaves
            // the running transaction's state untouched.
            if (IN_START_SEND == 0xF1)
            {
                logging.WriteLog_1(log, "################ ALREADY IN TXN - REJECITNG THE NEW TXN REQUEST #####################", szOutFile);
                return 0xF1;
            }

            Test(2, 3);
            Test2(Msg_ID1, ECR_No1, ECR_Recpt_No1, Trans_Amt1, addfield1a, addfield2a, addfield3a, addfield4a, addfield5a, log, outBody, ecrConst, CustomData, CustomDataLn);

            // The native builder validates the fields and writes the framed request into outBody.
            // Its return value is the length to send.
            outBodyLn = BuildReqMsg(Msg_ID1, ECR_No1, ECR_Recpt_No1, Trans_Amt1, addfield1a, addfield2a, addfield3a, addfield4a, addfield5a, log, outBody, ecrConst, CustomData, CustomDataLn);
            // A length above 1000 is how the native side reports a bad request. The method returns
            // before the busy flag is set, so nothing needs resetting.
            if (outBodyLn > 1000)
            {
                outBodyLn &= 0x0FF;
                logging.WriteLog_1(log, "ERROR IN VALIDATING REQUEST - CHECK LOGFILE 3", szOutFile);
                return 0xF0;
            }

            // From here on, each return path clears IN_START_SEND again before leaving.
            IN_START_SEND = 0xF1;
            txnReqSent = 0;
            fnMirrorMsgCount = 0;
            // The request fields are normalised into inpdt so the logging header and the RES/DOW
            // check below read padded, fixed-size copies.
            ClearNGetInputData(inpdt, Msg_ID1, ECR_No1, ECR_Recpt_No1, Trans_Amt1, addfield1a, addfield2a, addfield3a, addfield4a, addfield5a, CustomData, CustomDataLn);

            txnLang = inpdt.addfield1[0];
            ecrType_input = inpdt.addfield4[0x00];

            // Any terminal type byte other than 0x05, 0xB5, 0x07 or 0x11 in the fourth add field
            // is replaced with 0x07.
            if (ecrType_input != 0x05 && ecrType_input != 0x0b5 && ecrType_input != 0x07 && ecrType_input != 0x11)
            {
                ecrType_input = 0x07;
            }

            String headerString = PrepareHeaderForLog(inpdt);
            logging.WriteLog_1(log, headerString, szOutFile);

            //Open connection
            if (comms == null || comms.OpenConnection(log, szOutFile) != 0x01)
            {
                // An unopened or missing connection ends the transaction with 0x01, and the
                // display text is set to the end message.
                if (comms != null) comms.CloseConnection(log, szOutFile, 1);
                fnMirrorMsgCount = 0;
                MIRROR_MSG = "TRANSACTION END";
                IN_START_SEND = 0;
                return 0x01;
            }

            // Bluetooth may open before the link is usable, so the link state is polled once a
            // second for up to 60 polls before giving up with 0x01.
            if (commsType == COMMS_BT)
            {
                int k = 0;
                btConnStatus = comms.getBtConnStatus();
                while (btConnStatus == false)
                {
                    btConnStatus = comms.getBtConnStatus();
                    Thread.Sleep(1000);
                    k += 1;
                    if (k >= 60)
                        break;
                }

                btConnStatus = comms.getBtConnStatus();
                if (btConnStatus == false)
                {
                    logging.WriteLog_1(log, "BT CONNECTION FAILED", szOutFile);
                    fnMirrorMsgCount = 0;
                    MIRROR_MSG = "TRANSACTION END";
                    IN_START_SEND = 0;
                    return 0x01;
                }
            }

            logging.WriteLog_1(log, "PORT OPENED", szOutFile);

            // The start command is four bytes: STX, 0x0B, ETX, then an LRC.
            fn.ClrIt(start_cmd, 0, start_cmd.Length);
            fn.MoveIt(start_cmd, "\u0002\u000B\u0003", 0, 0, 3);
            start_cmdLn = 4;
            // The LRC is computed from index 1 onward, skipping STX, and is stored in the last
            // byte.
            start_cmd[3] = fn.CalcLRC(start_cmd, 1, 2);

            errCd = 0;
            // Send failures and missing ACKs share the errCd counter. Ten retries after the first
            // attempt end the loop: 0x02 after repeated send failures, 0x0A when the reply cannot
            // be read, or 0x03 when no ACK arrives.
            while (true)
            {
                if (comms.SendData(log, szOutFile, start_cmd, start_cmdLn) != start_cmdLn)
                {
                    if (errCd >= 10)
                    {
                        logging.WriteLog_1(log, "ERROR IN SENDING START COMMAND - STOP", szOutFile);
                        comms.CloseConnection(log, szOutFile, 1);
                        fnMirrorMsgCount = 0;
                        MIRROR_MSG = "TRANSACTION END";
                        IN_START_SEND = 0;
                        return 0x02;
                    }
                    else
                    {
                        logging.WriteLog_1(log, "ERROR IN SENDING START COMMAND - TRY AGAIN", szOutFile);
                        errCd++;
                    }
                }
                else
                {
                    logging.WriteLog_1(log, "SENT START COMMAND - RECV MSG THREAD FOR ACK OF START CMD", szOutFile);
                    logging.WriteLog_1(log, "START COMMAND SENT >>", szOutFile_rcvd);

                    fn.ClrIt(stdardArr, 0, stdardArr.Length);

                    // The terminal has a short timeout to answer the start command. A failed read
                    // only ends the transaction once errCd has reached 10; otherwise the first
                    // byte is still checked below.
                    if (comms.ReadData(log, szOutFile, out stdardArr, 3, 0x00, 0x01) <= 0)
                    {
                        logging.WriteLog_1(log, "ERROR IN RECEIVING ACK FOR START COMMAND", szOutFile);
                        if (errCd >= 10)
                        {
                            comms.CloseConnection(log, szOutFile, 1);
                            fnMirrorMsgCount = 0;
                            MIRROR_MSG = "TRANSACTION END";
                            IN_START_SEND = 0;
                            return 0x0A;
                        }
                    }

                    if (ackRcvd == true && stdardArr[0] == 0x06)
                        break;

                    // A first byte of 0x06 is the ACK that lets the request body be sent.
                    if (stdardArr[0] == 0x06)
                    {
                        ackRcvd = true;
                        break;
                    }
                    else
                    {
                        // When no ACK arrives the loop retries after 140 ms, until errCd reaches
                        // 10 and the loop breaks with ackRcvd still false.
                        if (errCd >= 10)
                        {
                            break;
                        }
                        errCd++;
                        Thread.Sleep(140);

                        logging.WriteLog_1(log, "DIDNT RECEIVE ACK FOR START COMMAND: RETRYING", szOutFile);
                        continue;
                    }
                }
            }

            // Reached with ackRcvd false only after the retry limit, so the connection is closed
            // and 0x03 returned.
            if (ackRcvd != true)
            {
                comms.CloseConnection(log, szOutFile, 1);
                logging.WriteLog_1(log, "DIDNT RECEIVE ACK FOR START COMMAND IN 10 TRIES:  - RETURN 0x03", szOutFile);
                fnMirrorMsgCount = 0;
                MIRROR_MSG = "TRANSACTION END";
                IN_START_SEND = 0;
                return 0x03;
            }

            // The whole request must go out in one SendData call; a short write ends the
            // transaction with 0x04.
            if (comms.SendData(log, szOutFile, outBody, outBodyLn) != outBodyLn)
            {
                comms.CloseConnection(log, szOutFile, 1);
                logging.WriteLog_1(log, "ERROR IN SENDING THE TXN REQUEST:  - RETURN 0x04", szOutFile);
                fnMirrorMsgCount = 0;
                MIRROR_MSG = "TRANSACTION END";
                IN_START_SEND = 0;
                return 0x04;
            }

            // txnReqSent and the log lines mark that the terminal now owns the transaction and the
            // library only waits for its result.
            txnReqSent = 0x01;

            logging.WriteLog_1(log, "WAITING FOR EFTPOS TO COMPLETE THE TXN", szOutFile);

            logging.WriteLog_1(log, "TXN COMMAND SENT >>", szOutFile_rcvd);

            //Check txn is 'enquiry' or 'restricted'. If yes, return from here, instead of api waiting for response
            if (fn.CmpBuf(inpdt.Msg_ID, String2Bytes("RES"), 0, 0, 3) == 0 || fn.CmpBuf(inpdt.Msg_ID, String2Bytes("DOW"), 0, 0, 3) == 0)
            {
                // For RES and DOW requests no response is awaited. The connection is closed and
                // 0x50 returned straight after sending.
                comms.CloseConnection(log, szOutFile, 1);
                IN_START_SEND = 0;
                return 0x50;
            }

            // ackRcvd is reused here to mean a complete response was accepted, and retryCntr
            // counts response retries, with a maximum of 5.
            retryCntr = 0;
            ackRcvd = false;
            int rcv_chk = 0;

            int ndata = 0;
            int etx_pos;
            // Each pass reads once and classifies the data. A continue jumps straight to the loop
            // condition, so ACKs and display messages skip the 500 ms sleep and do not use up a
            // retry.
            do
            {
                preRespLn = 0;
                retryload = 0;

                // ackRcvd2 is never set to true in this method, so every pass performs a fresh
                // read.
                if (!ackRcvd2)
                {
                    //Pass response time-out value to comms.ReadData
                    if (retryCntr > 0)
                    {
                        // After a retry request the terminal only has to resend its stored
                        // response, so a short 8-second wait is used.
                        resptTimeOut = 8;

                        logging.WriteLog_1(log, "RCV MSG THREAD WITH 8 SEC RESPONSE TIME", szOutFile);
                    }
                    else
                    {
                        // On the first wait the timeout comes from the first three bytes of
                        // CONFIG_COMMS.txt, and 180 is used if the file cannot be read.
                        fn.ClrIt(retryArr1, 0, retryArr1.Length);

                        //Take response timeout from file
                        if (fn.GetBytesFromFile(out retryArr1, szConfigFile, 3) == 1)
                        {
                            resptTimeOut_Env = 0;
                            // The three bytes must all be ASCII digits. For example "090" gives
                            // 90, while "9x0" stops at 'x' and gives 180.
                            for (int i = 0; i < 3; i++)
                            {
                                if (((retryArr1[i] - 48) >= 0x00) && ((retryArr1[i] - 48) <= 0x09))
                                {
                                    resptTimeOut_Env = ((resptTimeOut_Env * 10) + (retryArr1[i] - 48));
                                }
                                else
                                {
                                    resptTimeOut_Env = 180; break;
                                }
                            }

                            // Values from 60 to 240 are used as given. For example "300" falls
                            // back to 180, and so does "045".
                            if ((resptTimeOut_Env >= 60) && (resptTimeOut_Env <= 240))
                            {
                                resptTimeOut = resptTimeOut_Env;
                            }
                            else
                            {
                                resptTimeOut = 180;
                            }
                        }
                        else
                        {
                            resptTimeOut = 180;
                        }

                        logging.WriteLog_1(log, "RCV MSG THREAD WITH " + resptTimeOut.ToString() + " SEC RESPONSE TIME", szOutFile);
                    }
                    // Reads up to 2048 bytes of response. A failed or empty read here ends the
                    // transaction immediately with 0x0C.
                    rcv_chk = comms.ReadData(log, szOutFile, out preResp, resptTimeOut, 1, 2048);

                    if (rcv_chk <= 0)
                    {
                        comms.CloseConnection(log, szOutFile, 1);
                        logging.WriteLog_1(log, "ERROR IN RECEIVING RESPONSE FOR TXN REQUEST:  - RETURN 0x0C", szOutFile);
                        fnMirrorMsgCount = 0;
                        MIRROR_MSG = "TRANSACTION END";
                        IN_START_SEND = 0;
                        return 0x0C;
                    }
                }

                if (rcv_chk > 0)
                {
                    preRespLn = rcv_chk;
                    // A lone ACK means the terminal accepted the request. The loop keeps waiting
                    // with the same timeout and the retry count unchanged.
                    if (preResp[0] == 0x06 && preRespLn == 1)
                    {
                        logging.WriteLog_1(log, "ACK RECEIVED", szOutFile);
                        retryload = 1;
                        continue;
                    }
                    else if (preResp[0] == STX && preResp[4] == 17)
                    {
                        // Frames with STX and 17 in the fifth byte carry display text. "WRONG PIN"
                        // is shown as "ENTER PIN", and any other text is taken as 30 bytes from
                        // offset 5.
                        if (fn.CmpBuf(preResp, String2Bytes("WRONG PIN"), 5, 0, 9) == 0)
                        {
                            MIRROR_MSG = "ENTER PIN";
                        }
                        else
                        {
                            MIRROR_MSG = Bytes2String2(preResp, 5, 30);
                        }
                        logging.WriteLog_1(log, "MIRROR MSG RCVD - " + MIRROR_MSG, szOutFile);
                        retryload = 1;
                        continue;
                    }
                    else if (preResp[0] == 0x06 && preResp[1] == STX && preResp[5] == 17)
                    {
                        //This part is from partner capk setup txn.
                        if (fn.CmpBuf(preResp, String2Bytes("REENTER PIN"), 6, 0, 11) == 0)
                        {
                            // The same display frame can arrive behind a leading ACK. Every offset
                            // is then shifted by one, and the PIN text matched is "REENTER PIN".
                            MIRROR_MSG = "ENTER PIN";

                        }
                        else
                        {
                            MIRROR_MSG = Bytes2String2(preResp, 6, 30);
                        }
                        logging.WriteLog_1(log, "MIRROR MSG RCVD - " + MIRROR_MSG, szOutFile);
                        retryload = 1;
                        continue;
                    }

                    int stx_pos2 = 0;
                    int stx_pos = 0;
                    //Find ETX pos from right to skip any inner ETX like 0x1c
                    for (etx_pos = preRespLn - 1; etx_pos > 0; etx_pos--)
                    {
                        // ETX is searched from the end backwards. If the byte before it is also
                        // ETX, the position moves back one. Example: for a frame ending 03 03,
                        // etx_pos lands on the first 03. If no ETX is found, the loop stops at
                        // position 0.
                        if (preResp[etx_pos] == ETX)
                        {
                            if (preResp[etx_pos - 1] == ETX)
                            {
                                //Inner tlv data ETX found, try to find the actual ETX padded with 0x03
                                etx_pos--;
                            }
                            break;
                        }
                    }

                    // stx_pos is set to the first STX whose bytes at +3 to +5 spell "RSP"; if none
                    // matches it stays 0.
                    for (stx_pos2 = 0; stx_pos2 < preRespLn; stx_pos2++)
                    {

                        if (preResp[stx_pos2] == STX && preResp[stx_pos2 + 3] == 'R' && preResp[stx_pos2 + 4] == 'S' && preResp[stx_pos2 + 5] == 'P')
                        {
                            stx_pos = stx_pos2;
                            break;

                        }
                    }


                    // The LRC covers the bytes from just after that STX up to and including the
                    // ETX found above.
                    byte lrc = fn.CalcLRC(preResp, stx_pos + 1, etx_pos);
                    // A frame is accepted when it starts with STX, the ETX was found, and bytes 1
                    // to 3 are not "MSG".
                    if (preResp[0] == STX && preResp[etx_pos] == ETX && (fn.CmpBuf(preResp, String2Bytes("MSG"), 1, 0, 3) != 0))
                    {
                        // The byte after ETX must match the LRC. A doubled STX at the start is
                        // accepted without the LRC check.
                        if (preResp[etx_pos + 1] == lrc || preResp[1] == STX) //Oct2023-rev4 display not updated for PIN entry timeout
                        {
                            ackRcvd = true;
                            MIRROR_MSG = "Response Received  ";
                            logging.WriteLog_1(log, "Response Received ", szOutFile);
                            break;
                        }
                    }

                    // Any other STX frame that is not a "MSG" frame counts as an invalid response
                    // and goes to the retry handling below.
                    if (preResp[0] == STX && (fn.CmpBuf(preResp, String2Bytes("MSG"), 1, 0, 3) != 0))
                    {
                        MIRROR_MSG = "Waiting for valid response ";
                        logging.WriteLog_1(log, "Invalid Response Received ", szOutFile);
                    }
                    else if (preResp[0] == STX && preResp[4] == 1 && preResp[5] == 1)
                    {
                        // An STX frame with 1 and 1 in the fifth and sixth bytes is only logged as
                        // junk, then goes to the retry handling.
                        logging.WriteLog_1(log, "Junk Data Received ", szOutFile);
                    }
                    else if (preResp[0] == STX && preResp[4] == 17)  //CRC error 17
                    {
                        if (fn.CmpBuf(preResp, String2Bytes("REENTER PIN"), 5, 0, 11) == 0)
                        {
                            MIRROR_MSG = "ENTER PIN";
                        }
                        else
                        {
                            MIRROR_MSG = Bytes2String2(preResp, 5, 30);
                        }
                        logging.WriteLog_1(log, "MIRROR MSG RCVD - " + MIRROR_MSG, szOutFile);
                        retryload = 1;
                        continue;
                    }
                    else
                    {

                        // While the terminal is waiting for a PIN, unrecognised data is ignored
                        // and the loop reads again without using a retry.
                        if (MIRROR_MSG.Trim() == "ENTER PIN" && preRespLn > 0)
                        {
                            continue;
                        }
                        else if (retryCntr < 4)
                        {
                            ndata = 0;
                            // For the first four retries a single NAK byte (0x15) asks the
                            // terminal to resend, and the computed LRC and raw bytes are logged
                            // for diagnosis.
                            ndata = comms.SendData(log, szOutFile, new byte[] { 0x15 }, 1);

                            logging.WriteLog_1(log, "(SENT NAK)LRC ERROR IN TXN RESPONSE", szOutFile);
                            logging.WriteLog_1(log, "DLL LRC = " + fn.HexToAscString2(new byte[] { lrc }, 1) + "   DATA LEN : " + preRespLn.ToString(), szOutFile);
                            logging.WriteLog_1(log, "RAW DATA= " + fn.HexToAscString2(preResp, preRespLn), szOutFile);
                            // If even the NAK cannot be written, the link is reopened; if that
                            // also fails the transaction ends with 0x06.
                            if (ndata != 1)
                            {
                                comms.CloseConnection(log, szOutFile, 1);
                                logging.WriteLog_1(log, "CANNOT SEND NAK - TXN END", szOutFile);
                                if (comms.OpenConnection(log, szOutFile) != 0x01)
                                {
                                    retryCntr = 5;
                                    logging.WriteLog_1(log, "CANNOT OPEN PORT AGAIN; ENDING TRANSACTION - RETURN 0x06", szOutFile);
                                    fnMirrorMsgCount = 0;
                                    MIRROR_MSG = "TRANSACTION END";
                                    IN_START_SEND = 0;
                                    return 0x06;
                                }
                            }
                        }
                        else if (preResp[0] == STX && preResp[preRespLn - 2] == ETX)
                        {

                            // Once the NAK retries are used up, an STX frame whose second-to-last
                            // byte is ETX is accepted without an LRC check.
                            ackRcvd = true;
                            MIRROR_MSG = "Response Received ";
                            break;
                        }
                    }

                    // Unhandled data uses up one retry. A NAK is sent only on the first one, and
                    // then a retry request is sent.
                    if (retryload == 0)
                    {
                        logging.WriteLog_1(log, "RCVD SOME DATA; NOT GOOD RESPONSE; TRY AGAIN", szOutFile);
                        if (retryCntr == 0)
                        {
                            ndata = 0;
                            ndata = comms.SendData(log, szOutFile, new byte[] { 0x15 }, 1);
                        }
                        retryCntr += 1;

                        if (retryCntr < 5)
                        {
                            logging.WriteLog_1(log, "AS THE RETRY COUNTER IS < 5 WILL ASK THE TERMINAL TO SEND RESPONSE AGAIN", szOutFile);
                            if (preRespLn == 0)
                            {
                                logging.WriteLog_1(log, "RCVD 0 BYTES; MAY BE ISSUE WITH SERIAL PORT, CLOSE N OPEN AGAIN ############", szOutFile);
                                comms.CloseConnection(log, szOutFile, 1);
                                comms.OpenConnection(log, szOutFile);
                            }

                            ndata = 0;
                            // The retry request is a three-byte frame: STX, 0x0F, ETX.
                            retryArr[0] = STX;
                            retryArr[1] = 0x0f;
                            retryArr[2] = ETX;
                            ndata = comms.SendData(log, szOutFile, retryArr, 3);
                            // The next response may be a resent one, so verifyResp asks
                            // ExtractResponse to check it against the request's ECR number,
                            // receipt number, amount and message ID.
                            verifyResp = 1;
                            if (ndata != 3)
                            {
                                comms.CloseConnection(log, szOutFile, 1);
                                logging.WriteLog_1(log, "ERROR SENDING RETRY REQUEST TO TERMINALS; WILL TRY TO OPEN CONNECTION AGAIN", szOutFile);

                                // If the link cannot be reopened, retryCntr is set to 5 so the
                                // loop ends and the method returns 0x09.
                                if (comms.OpenConnection(log, szOutFile) != 0x01)
                                {
                                    retryCntr = 5;
                                    logging.WriteLog_1(log, "CANNOT OPEN COMM PORT AGAIN; ENDING TRANSACTION", szOutFile);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Handles a pass where nothing was read. It counts a retry and asks the
                    // terminal to resend, reopening the link when zero bytes came in.
                    retryCntr += 1;

                    if (retryCntr < 5)
                    {
                        logging.WriteLog_1(log, "AS THE RETRY COUNTER IS < 5 (err!=2) WILL ASK THE TERMINAL TO SEND RESPONSE AGAIN", szOutFile);
                        if (preRespLn == 0)
                        {
                            logging.WriteLog_1(log, "RCVD 0 BYTES; MAY BE ISSUE WITH SERIAL PORT, CLOSE N OPEN AGAIN ############", szOutFile);
                            comms.CloseConnection(log, szOutFile, 1);
                            comms.OpenConnection(log, szOutFile);
                        }

                        ndata = 0;
                        ndata = comms.SendData(log, szOutFile, new byte[] { STX, 0x0F, ETX }, 3);
                        verifyResp = 1;
                        if (ndata != 3)
                        {
                            comms.CloseConnection(log, szOutFile, 1);
                            logging.WriteLog_1(log, "ERROR SENDING RETRY REQUEST TO TERMINALS; WILL TRY TO OPEN CONNECTION AGAIN", szOutFile);

                            if (comms.OpenConnection(log, szOutFile) != 0x01)
                            {
                                retryCntr = 5;
                                logging.WriteLog_1(log, "CANNOT OPEN PORT AGAIN; ENDING TRANSACTION", szOutFile);
                            }
                        }
                    }
                    else
                    {
                        // After the fifth retry nothing more is sent and the loop condition ends
                        // the wait.
                        logging.WriteLog_1(log, "WAITED 2 MINS & NO RESPONSE YET; SEEMS LIKE A PROBLEM; EXITING", szOutFile);
                    }
                }
                // Half a second between retry passes gives the terminal time to answer the resend
                // request.
                Thread.Sleep(500);
            } while (ackRcvd != true && retryCntr < 5);

            //Process here if response is read successfully
            if (ackRcvd == true)
            {
                // A zero read count here means no data was ever received, so the result is 0x05
                // even though a response was flagged.
                if (rcv_chk == 0)
                {
                    comms.CloseConnection(log, szOutFile, 1);
                    logging.WriteLog_1(log, "ERROR IN COMM PORT WHILE RECEIVING RESPONSE FOR TXN REQUEST:  - RETURN 0x05", szOutFile);
                    fnMirrorMsgCount = 0;
                    MIRROR_MSG = "TRANSACTION END";
                    IN_START_SEND = 0;
                    return 0x05;
                }
                logging.WriteLog_1(log, "RESPONSE FOR TXN REQUEST RECEIVED OK", szOutFile);

                ndata = 0;
                // The terminal is sent an ACK (0x06) for the response before it is parsed. A
                // failed write returns 0x06 without extracting anything.
                ndata = comms.SendData(log, szOutFile, new byte[] { 0x06 }, 1);
                if (ndata != 1)
                {
                    comms.CloseConnection(log, szOutFile, 1);
                    logging.WriteLog_1(log, "ERROR IN SENDING ACK FOR TXN RESPONSE:  - RETURN 0x06", szOutFile);
                    fnMirrorMsgCount = 0;
                    MIRROR_MSG = "TRANSACTION END";
                    IN_START_SEND = 0;
                    return 0x06;
                }

                logging.WriteLog_1(log, "SENT ACK FOR TXN RESPONSE", szOutFile);

                //Extract the 'DATA' TAG from response
                respLn = ExtractResponse(preResp, preRespLn, Response, ecrType, ECR_No1, ECR_Recpt_No1, Trans_Amt1, verifyResp, Msg_ID1, log);

                // A zero length from ExtractResponse is treated as a failure only when the
                // response came after a retry request and had to be verified.
                if (respLn == 0 && verifyResp == 1)
                {
                    logging.WriteLog_1(log, "RETRY RESPONSE FROM TERMINAL NOT VERIFIED", szOutFile);
                    fnMirrorMsgCount = 0;
                    MIRROR_MSG = "TRANSACTION END";
                    IN_START_SEND = 0;
                    return 0xF0;
                }

                // The first two bytes of the extracted response are a big-endian length. For
                // example 0x01 and 0x2C give 300, and 300 bytes from offset 2 are logged as text.
                int loadLength = Response[0];
                loadLength = (loadLength << 8);
                loadLength = (loadLength | Response[1]);
                logging.WriteLog_1(log, fn.ByteArrToString_utf(Response, 2, loadLength), szOutFile);
                logging.WriteLog_1(log, "########## B4 COPYING RESPONSE BYTES (" + loadLength.ToString() + ") TO RESPONSE BUFFER ###########", szOutFile);
                // The caller's buffer receives respLn bytes including the two length bytes.
                // Callers pass a 20000-byte buffer, while the internal buffer is the same size.
                fn.MoveIt(oBfr, Response, 0, 0, respLn);

                logging.WriteLog_1(log, "COPIED RESPONSE BYTES TO RESPONSE BUFFER", szOutFile);
                comms.CloseConnection(log, szOutFile, 1);

                // Bytes 7 to 9 spelling "CAN" mark a cancelled transaction. The response has
                // already been copied, so the caller gets the data together with code 0x07.
                if (preResp[7] == 'C' && preResp[8] == 'A' && preResp[9] == 'N')
                {
                    logging.WriteLog_1(log, "RECEIVED CANCEL AS TXN RESPONSE - RETURN 0x07", szOutFile);
                    MIRROR_MSG = "RECEIVED CANCEL FROM TERMINAL";
                    fnMirrorMsgCount = 0;
                    MIRROR_MSG = "TRANSACTION END";
                    IN_START_SEND = 0;
                    return 0x07;
                }

                // Normal completion. The display text ends as "TRANSACTION END" and the busy flag
                // is cleared.
                logging.WriteLog_1(log, "TXN RESPONSE RECEIVED OK - RETURN 0xFF", szOutFile);
                MIRROR_MSG = "TXN RESPONSE RECEIVED OK";
                fnMirrorMsgCount = 0;
                MIRROR_MSG = "TRANSACTION END";
                IN_START_SEND = 0;
                return 0xFF;
            }

            // Reached only when the retry loop ended without accepting a response.
            comms.CloseConnection(log, szOutFile, 1);
            logging.WriteLog_1(log, "ERROR IN RECEIVING TXN RESPONSE:  - RETURN 0x09", szOutFile);
            fnMirrorMsgCount = 0;
            MIRROR_MSG = "TRANSACTION END";
            IN_START_SEND = 0;
            return 0x09;
        }

        /// <summary>
        /// Rebuilds inpdt from the caller's fields. Message ID bytes are copied at a fixed size,
        /// and the numeric fields are left-padded with zeros to fixed widths.
        /// </summary>
        private void ClearNGetInputData(InputData inp, byte[] MsgID,
            byte[] ECRNo, byte[] ECRRecptNo, byte[] TxnAmt,
            byte[] addfld1, byte[] addfld2, byte[] addfld3, byte[] addfld4, byte[] addfld5,
            byte[] CustomData, int CustomDataLn)
        {
            inp.clear();
            fn.MoveIt(inp.Msg_ID, MsgID, 0, 0, InputData.S_Msg_ID);
            fn.PadLeftZeroes(ECRNo, InputData.S_ECR_No, out inp.ECR_No);
            fn.PadLeftZeroes(ECRRecptNo, InputData.S_ECR_Recpt_No, out inp.ECR_Recpt_No);
            fn.PadLeftZeroes(TxnAmt, InputData.S_Trans_Amt, out inp.Trans_Amt);
            // Each add field contributes at most the length fn.StrLn reports within 24 bytes.
            // Fields 2 to 5 may be null and are then left cleared.
            fn.MoveIt(inp.addfield1, addfld1, 0, 0, fn.StrLn(addfld1, 0, 24));
            int len = 0;
            if (addfld2 != null)
            {
                len = fn.StrLn(addfld2, 0, 24);
                if (len > 0)
                    fn.MoveIt(inp.addfield2, addfld2, 0, 0, len);
            }
            len = 0;
            if (addfld3 != null)
            {
                len = fn.StrLn(addfld3, 0, 24);
                if (len > 0)
                    fn.MoveIt(inp.addfield3, addfld3, 0, 0, fn.StrLn(addfld3, 0, 24));
            }
            len = 0;
            if (addfld4 != null)
            {
                len = fn.StrLn(addfld4, 0, 24);
                if (len > 0)
                    fn.MoveIt(inp.addfield4, addfld4, 0, 0, fn.StrLn(addfld4, 0, 24));
            }
            len = 0;
            if (addfld5 != null)
            {
                len = fn.StrLn(addfld5, 0, 24);
                if (len > 0)
                    fn.MoveIt(inp.addfield5, addfld5, 0, 0, fn.StrLn(addfld5, 0, 24));
            }
            // Add field 5 is also copied into ECR_BranchCode, with a limit of 50, but only when it
            // is non-empty and CheckAscii returns 1.
            if (addfld5 != null)
            {
                int valLn = fn.StrLn(addfld5, 0, 50);
                int valLn2 = fn.CheckAscii(addfld5, 0, valLn);
                if (valLn > 0 && valLn2 == 1)
                    fn.MoveIt(inp.ECR_BranchCode, addfld5, 0, 0, fn.StrLn(addfld5, 0, 50));
            }
            // Custom data, such as the bill-number block, is copied only when a positive length
            // was passed.
            if (CustomDataLn > 0)
                fn.MoveIt(inp.CustomData, CustomData, 0, 0, CustomDataLn);

            return;
        }

        /// <summary>
        /// Builds one log line listing the request fields separated by "; ". Empty add fields are
        /// written as "NONE", while the fixed fields are logged with their padding.
        /// </summary>
        private String PrepareHeaderForLog(InputData inp)
        {
            String hdrTxt = "TXN: ";
            hdrTxt = hdrTxt + Bytes2String(inp.Msg_ID);
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ECR NO: ";
            hdrTxt = hdrTxt + Bytes2String(inp.ECR_No);
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ECR RCPT NO: ";
            hdrTxt = hdrTxt + Bytes2String(inp.ECR_Recpt_No);
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "TXN AMOUNT: ";
            hdrTxt = hdrTxt + Bytes2String(inp.Trans_Amt);
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ADD FIELD1: ";
            int len = fn.StrLn(inp.addfield1, 0, InputData.S_addfield);
            if (len > 0)
            {
                hdrTxt = hdrTxt + Bytes2String2(inp.addfield1, 0, len);
            }
            else
            {
                hdrTxt = hdrTxt + "NONE";
            }
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ADD FIELD2: ";
            len = fn.StrLn(inp.addfield2, 0, InputData.S_addfield);
            if (len > 0)
            {
                hdrTxt = hdrTxt + Bytes2String2(inp.addfield2, 0, len);
            }
            else
            {
                hdrTxt = hdrTxt + "NONE";
            }
            hdrTxt = hdrTxt + "; ";


            hdrTxt = hdrTxt + "ADD FIELD3: ";
            len = fn.StrLn(inp.addfield3, 0, InputData.S_addfield);
            if (len > 0)
            {
                hdrTxt = hdrTxt + Bytes2String2(inp.addfield3, 0, len);
            }
            else
            {
                hdrTxt = hdrTxt + "NONE";
            }
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ADD FIELD4: ";
            len = fn.StrLn(inp.addfield4, 0, InputData.S_addfield);
            if (len > 0)
            {
                hdrTxt = hdrTxt + Bytes2String2(inp.addfield4, 0, len);
            }
            else
            {
                hdrTxt = hdrTxt + "NONE";
            }
            hdrTxt = hdrTxt + "; ";

            hdrTxt = hdrTxt + "ADD FIELD5: ";
            len = fn.StrLn(inp.addfield5, 0, InputData.S_addfield);
            if (len > 0)
            {
                hdrTxt = hdrTxt + Bytes2String2(inp.addfield5, 0, len);
            }
            else
            {
                hdrTxt = hdrTxt + "NONE";
            }
            hdrTxt = hdrTxt + "; ";

            return hdrTxt;
        }


        /// <summary>
        /// Same as checkDevice2, under another name.
        /// </summary>
        public byte[] checkDevice3(String ipaddressOrPort)
        {
            return checkDevice2(ipaddressOrPort);
        }

        /// <summary>
        /// Sets up the link with logging on and asks the terminal for its ID. It returns the 16 ID
        /// bytes, or null when the check fails or throws.
        /// </summary>
        public byte[] checkDevice2(String ipaddressOrPort)
        {
            bool fnb = false;
            byte[] tid = new byte[16];
            try
            {
                SetComms(1, ipaddressOrPort);
                fnb = checkDeviceFn(out tid);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in checkDevice2: " + ex.Message);
            }
            if (!fnb)
                return null;
            return tid;
        }

        /// <summary>
        /// Returns the current display text. It is safe to call statically while a transaction
        /// blocks in another thread, since it only reads the shared string.
        /// </summary>
        public static String mirrorMessage()
        {
            return MIRROR_MSG;
        }

        /// <summary>
        /// Returns the same text as mirrorMessage.
        /// </summary>
        public static String mirrorMessageArabic()
        {
            return MIRROR_MSG;
        }

        public static void sendCancel()
        {
            return;
        }


        /// <summary>
        /// Sends the four-byte enquiry frame up to ten times, retrying on write, read or ACK
        /// failures. It fills tid from the reply and may push ecrType to the terminal. It returns
        /// true on any ACK reply; tid keeps the "TID UNAVAILABLE " text when no ID is present.
        /// </summary>
        public bool checkDeviceFn(out byte[] tid)
        {
            tid = String2Bytes("TID UNAVAILABLE ");
            try
            {
                int i = 0;
                int limit = 9;
                int rcv_chk = -1;
                byte[] cmdEnquiry1 = new byte[4];
                byte[] changeCfg1 = new byte[10];

                byte[] Response1 = new byte[2048];


                Console.WriteLine("In checkDeviceFn(): 1 ");
                
                //Check if directory Logs exists, else create
                if (!Directory.Exists("Logs"))
                {
                    Directory.CreateDirectory("Logs");
                }

                Console.WriteLine("In checkDeviceFn(): 1 ");
                Console.WriteLine("In checkDeviceFn(): szOutFile = " + szOutFile);

                // The day's log file is created with the library version as its first line if it
                // does not exist yet.
                if (!File.Exists(szOutFile))
                {
                    File.WriteAllText(szOutFile, ECRLIB_VER + "\n");
                }

                Console.WriteLine("In checkDeviceFn(): 2 ");

                //Create the check device command
                fn.ClrIt(cmdEnquiry1, 0, cmdEnquiry1.Length);
                // Same frame as the transaction start command: STX, 0x0B, ETX and an LRC over the
                // bytes after STX.
                fn.MoveIt(cmdEnquiry1, "\u0002\u000B\u0003", 0, 0, 3);
                cmdEnquiry1[3] = fn.CalcLRC(cmdEnquiry1, 1, 2);

                logging.WriteLog_1(log, "#=============== CustomDLL: " + ECRLIB_VER + " =============# [CHECK DEVICE] - " + commsType.ToString(), szOutFile);
                logging.WriteLog_1(log, "#=============== CustomDLL: " + ECRLIB_VER + " =============# [CHECK DEVICE] - " + commsType.ToString(), szOutFile_rcvd);

                //Clear mirror msg for focus to app
                MIRROR_MSG = "";

                // The display text was cleared just above, so the host does not show a message
                // left over from the last transaction during the check.
                if (comms.OpenConnection(log, szOutFile) != 0x01)
                {
                    comms.CloseConnection(log, szOutFile, 0);
                    return false;
                }

                // As in Start_Send, the Bluetooth link is given up to 60 one-second polls to come
                // up.
                if (commsType == COMMS_BT)
                {
                    int k = 0;
                    btConnStatus = comms.getBtConnStatus();
                    while (btConnStatus == false)
                    {
                        btConnStatus = comms.getBtConnStatus();
                        Thread.Sleep(1000);
                        k += 1;
                        if (k >= 60)
                            break;
                    }

                    btConnStatus = comms.getBtConnStatus();
                    if (btConnStatus == false)
                    {
                        logging.WriteLog_1(log, "BT CONNECTION FAILED", szOutFile);
                        return false;
                    }
                }

                while (true)
                {
                    // i runs from 0 to 9, so at most ten attempts are made before giving up.
                    if (i > limit)          //Maximum 10 tries
                    {
                        comms.CloseConnection(log, szOutFile, 1);
                        return false;
                    }

                    logging.WriteLog_1(log, "CHECK DEVICE ATTEMPT - " + i.ToString(), szOutFile);

                    //Write the Check Device command
                    if (comms.SendData(log, szOutFile, cmdEnquiry1, 4) != 4)
                    {
                        logging.WriteLog_1(log, "CHKDEVICE WRITE FAILED", szOutFile);
                        if (i > limit)          //Maximum 10 tries if failure
                        {
                            comms.CloseConnection(log, szOutFile, 1);
                            return false;
                        }
                        i++;
                        continue;
                    }

                    logging.WriteLog_1(log, "CHKDEVICE SCRIPT WRITE OK", szOutFile);

                    //Read the ComPort for EFTPOS readiness
                    rcv_chk = -1;
                    // Reads up to 18 bytes with a short timeout; nothing received counts as a
                    // failed attempt.
                    rcv_chk = comms.ReadData(log, szOutFile, out Response1, 3, 0, 18);
                    if (rcv_chk <= 0)
                    {
                        logging.WriteLog_1(log, "CHKDEVICE READ FAILED", szOutFile);
                        if (i > limit)          //Maximum 10 tries if failure
                        {
                            comms.CloseConnection(log, szOutFile, 1);
                            return false;
                        }
                        i++;
                        continue;
                    }

                    // Any reply starting with ACK ends the loop with success; its length decides
                    // what else it carries.
                    if (Response1[0] == 0x06)            //Check if ACK received
                    {
                        // A 17-byte reply is the ACK followed by the 16-byte terminal ID.
                        if (rcv_chk == 17)
                        {
                            fn.MoveIt(tid, Response1, 0, 1, 16);
                            logging.WriteLog_1(log, "CHKDEVICE RCVD ACK OK TID: " + Bytes2String(tid), szOutFile);
                        }
                        else if (rcv_chk == 19)
                        {
                            // A 19-byte reply also carries the terminal type at byte 17 and a flag
                            // byte at 18, with bit 0 logged as direct entry and bit 1 as rest
                            // mode.
                            logging.WriteLog_1(log, "ECR TYPE RCVD: " + Response1[17] + ", DIRECT ENTRY: " + (Response1[18] & 0x01) + ", REST MODE: " + ((Response1[18] & 0x02) >> 1), szOutFile);

                            fn.MoveIt(tid, Response1, 0, 1, 16);
                            logging.WriteLog_1(log, "CHKDEVICE RCVD ACK OK TID: " + Bytes2String(tid), szOutFile);

                            // If the terminal reports a different type, or has direct entry on, a
                            // change-config frame is sent to set it to ecrType.
                            if (Response1[17] != ecrType || (Response1[18] & 0x01) == 0x01)
                            {
                                fn.ClrIt(changeCfg1, 0, changeCfg1.Length);
                                // The frame is eight bytes: STX, 0x0C and ETX in the first three,
                                // ecrType at index 4, and an LRC from index 1 stored at index 7.
                                fn.MoveIt(changeCfg1, "\u0002\u000C\u0003", 0, 0, 3);
                                changeCfg1[4] = (byte)ecrType;
                                changeCfg1[7] = fn.CalcLRC(changeCfg1, 1, 6);
                                if (comms.SendData(log, szOutFile, changeCfg1, 8) != 8)
                                {
                                    logging.WriteLog_1(log, "CHANGE CONFIG WRITE FAILED", szOutFile);
                                    if (i > limit)          //Maximum 10 tries if failure
                                    {
                                        comms.CloseConnection(log, szOutFile, 1);
                                        return false;
                                    }
                                    i++;
                                    continue;
                                }

                                fn.ClrIt(Response1, 0, Response1.Length);
                                rcv_chk = -1;
                                rcv_chk = comms.ReadData(log, szOutFile, out Response1, 3, 0, 18);
                                if (rcv_chk <= 0)
                                {
                                    logging.WriteLog_1(log, "CHANGE CONFIG READ FAILED", szOutFile);
                                    if (i > limit)          //Maximum 10 tries if failure
                                    {
                                        comms.CloseConnection(log, szOutFile, 1);
                                        return false;
                                    }
                                    i++;
                                    continue;
                                }
                                // A non-ACK reply to the config change is not treated as an error;
                                // the check still succeeds with the ID already read.
                                if (Response1[0] == 0x06)
                                {
                                    logging.WriteLog_1(log, "CHANGE CONFIG SUCCESS", szOutFile);
                                }
                            }
                        }
                        else
                        {
                            // ACK replies of any other length carry no ID, so the placeholder text
                            // is kept.
                            fn.MoveIt(tid, "TID UNAVAILABLE ", 0, 0, 16);
                            logging.WriteLog_1(log, "CHKDEVICE RCVD ACK OK TID absent", szOutFile);
                        }

                        // A Bluetooth link is left open after a successful check so that later
                        // calls do not have to reconnect; other links are closed.
                        if (commsType != COMMS_BT)
                        {
                            comms.CloseConnection(log, szOutFile, 1);
                        }
                        
                        return true;
                    }

                    // A reply that does not start with ACK uses an attempt and waits one second
                    // before resending the enquiry.
                    logging.WriteLog_1(log, "CHKDEVICE RCV ACK FAILED - LEN(" + rcv_chk.ToString() + ") ERR  ", szOutFile);
                    if (i > limit)          //Maximum 10 tries if failure
                    {
                        comms.CloseConnection(log, szOutFile, 1);
                        return false;
                    }
                    i++;
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in checkDeviceFn: " + ex.Message);
            }

            // Reached only when an exception was caught; Bluetooth links are again left open.
            if (commsType != COMMS_BT)
            {
                comms.CloseConnection(log, szOutFile, 0);
            }

            logging.WriteLog_1(log, "=====================================================", szOutFile);
            return false;
        }

        /// <summary>
        /// ASCII conversions used for protocol text and logging; characters outside ASCII are not
        /// preserved.
        /// </summary>
        private static byte[] String2Bytes(String s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        private static String Bytes2String(byte[] b)
        {
            return Encoding.ASCII.GetString(b);
        }

        private static String Bytes2String2(byte[] b, int pos, int ln)
        {
            return Encoding.ASCII.GetString(b, pos, ln);
        }

        /// <summary>
        /// Returns the cached flag, which can be up to one timer period old.
        /// </summary>
        public bool getBtConnStatus()
        {
            return btConnStatus;
        }

        /// <summary>
        /// Asks the connection directly for its state, and returns 0 when no connection has been
        /// set up.
        /// </summary>
        public int getBtConnStatus2()
        {
            if (comms != null)
            {
                return comms.getBtConnStatus2();
            }
            return 0;
        }

        /// <summary>
        /// Closes the link only when the current connection is Bluetooth; other links are left
        /// alone.
        /// </summary>
        public void BtDisconnect()
        {
            if (comms != null && COMMS_BT == comms.GetCommsType())
            {
                comms.CloseConnection(log, szOutFile, 0);
            }
        }

        /// <summary>
        /// Sets up and opens a Bluetooth link with logging on, then starts the background poll that
        /// keeps the cached link state current.
        /// </summary>
        public void BtConnect(String cm)
        {
            SetComms(1, cm);
            if (comms != null && COMMS_BT == comms.GetCommsType())
            {
                comms.OpenConnection(log, szOutFile);
                if (!btConnTmr.Enabled)
                {
                    // The handler is attached only while the timer is not running, so calling
                    // BtConnect again while polling is active does not add a second handler.
                    btConnTmr.Elapsed += btConnTmr_Elapsed;
                    btConnTmr.Start();
                }
            }
        }
    }
}
