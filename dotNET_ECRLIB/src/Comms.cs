/*
 * Carries byte frames to and from a device over one of three transports: a serial port, a TCP
 * socket or a Bluetooth client. The constructor's type code picks the transport and its
 * destination string gives the port name, IP address or Bluetooth address. Callers open the link
 * with OpenConnection, then pair SendData and ReadData calls, and end with CloseConnection. Each
 * method branches on the same type code, logs exceptions instead of throwing them, and reports the
 * outcome as an integer. ReadData does most of the work: it inspects the first bytes received to
 * recognise the frame kind and keeps reading until the length that kind implies has arrived.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace dotNET_ECRLIB
{
    /// <summary>
    ///COMMS class with related methods
    /// </summary>
    class Comms
    {
        /// <summary>
        /// Transport codes compared against COMMS_TYPE in every public method; any other value
        /// makes each method skip all I/O and fall through to its failure result.
        /// </summary>
        private const int COMMS_SERIAL = 1;
        private const int COMMS_TCP = 2;
        private const int COMMS_BT = 3;

        /// <summary>
        /// Static, so every Comms instance shares one Bluetooth stream even though btClient is per
        /// instance; closing it through one instance leaves any other with btStream null.
        /// </summary>
        private static NetworkStream btStream = null;

        private BluetoothClient btClient;

        private Logging logging;

        /// <summary>
        /// Stays -1 only if the constructor is never run; it is set once there and never changed,
        /// so the transport cannot be switched on an existing instance.
        /// </summary>
        private int COMMS_TYPE = -1;
        /// <summary>
        /// Interpreted per transport: serial port name, IPv4/IPv6 address text for IPAddress.Parse,
        /// or Bluetooth address text for BluetoothAddress.Parse.
        /// </summary>
        private String COMMS_DEST = "";

        private SerialPort serialPort;

        private IPAddress ipAddress;
        private IPEndPoint remoteEP;
        private Socket clientSocket;


        private static string UUID_STR = "9252ba3c-a80d-4d64-940e-c4a7ed17f6bc";

        /// <summary>
        /// Service GUID passed to BluetoothClient.Connect together with the device address.
        /// </summary>
        private System.Guid BT_GUID = System.Guid.Parse(UUID_STR);

        private static System.Timers.Timer btConnTmr = new System.Timers.Timer();

        /// <summary>
        /// Both status flags are set only by a fresh Bluetooth connect in OpenConnection and
        /// cleared only by CloseConnection, so they do not track a link that drops by itself.
        /// </summary>
        private bool btConnStatus;

        private int btConnStatus2;

        private FuncLib fn = new FuncLib();
        /// <summary>
        /// Byte patterns ReadData compares against the received buffer to tell the two multi-byte
        /// frame kinds apart; RSP_BYTES is matched three bytes after the frame start and MSG_BYTES
        /// right after it.
        /// </summary>
        private readonly byte[] RSP_BYTES = { 0x52, 0x53, 0x50 };
        private readonly byte[] MSG_BYTES = { 0x4D, 0x53, 0x47, 0x11 };

        /// <summary>
        /// Emulate ECR connection
        /// </summary>
        /// <param name="type">COMMS_TYPE</param>
        /// <param name="dest">dest COM short address</param>
        /// <param name="lg">logging object</param>
        public Comms(int type, String dest, Logging lg)
        {
            // Only stores the settings; no port, socket or Bluetooth link exists until
            // OpenConnection runs.
            COMMS_TYPE = type;
            COMMS_DEST = dest;

            logging = lg;
        }


        private void btConnTmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            btConnTmr.Stop();
            int interval = 2000;

            btConnTmr.Interval = interval;
            btConnTmr.Start();
        }

        private byte[] String2Bytes(string s)
        {
            return System.Text.Encoding.ASCII.GetBytes(s);
        }


        /// <summary>
        /// OPENS COMMS CONN; SERIAL/TCP/BT
        /// </summary>
        public int OpenConnection(int log, String fname)
        {
            // Returns 1 on success and 0 on failure; exceptions from any transport are logged and
            // leave the result at 0.
            int retCode = 0;

            if (COMMS_TYPE == COMMS_SERIAL)
            {
                try
                {
                    serialPort = new SerialPort();

                    serialPort.PortName = COMMS_DEST;
                    // Fixed at 115200 baud, 8 data bits, no parity, one stop bit and no flow
                    // control; the 500 ms read timeout is overridden by ReadData on each call.
                    serialPort.BaudRate = 115200; 
                    serialPort.Parity = Parity.None;
                    serialPort.DataBits = 8;
                    serialPort.StopBits = StopBits.One;
                    serialPort.Handshake = Handshake.None;

                    serialPort.ReadTimeout = 500;
                    serialPort.WriteTimeout = 500;

                    serialPort.Open();

                    retCode = 1;
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_TCP)
            {
                try
                {
                    ipAddress = IPAddress.Parse(COMMS_DEST);
                    // The TCP port is fixed at 2000; only the address comes from COMMS_DEST.
                    remoteEP = new IPEndPoint(ipAddress, 2000);

                    clientSocket = new
                        Socket(remoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    clientSocket.Connect(remoteEP);
                    if (clientSocket.Connected)
                    {
                        retCode = 1;
                    }
                    else
                    {
                        retCode = 0;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_BT)
            {
                try
                {
                    // An existing, still-connected client is reused and returns 1 without
                    // reconnecting, which is what lets CloseConnection keep the Bluetooth link
                    // open across calls when skipBT is nonzero.
                    if (btClient == null || !btClient.Connected)
                    {
                        btClient = new BluetoothClient();
                        btClient.Connect(BluetoothAddress.Parse(COMMS_DEST), BT_GUID);
                        // The stream goes into the static btStream that SendData and ReadData use
                        // for all Bluetooth I/O.
                        btStream = btClient.GetStream();
                        btConnStatus = true;
                        btConnStatus2 = 1;
                    }
                    retCode = 1;
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }

            if (retCode == 1)
            {
                logging.WriteLog_1(log, "OPEN CONNECTION FOR " + COMMS_DEST + ": SUCCESS", fname);
            }
            else
            {
                logging.WriteLog_1(log, "OPEN CONNECTION ERR " + COMMS_DEST + ": FAILED [" + retCode.ToString() + "]", fname);
            }

            return retCode;
        }


        /// <summary>
        /// SENDS DATA; SERIAL/TCP/BT
        /// </summary>
        public int SendData(int log, String fname, byte[] buf, int ln)
        {
            // Returns the number of bytes sent, or 0 on failure or when no port or socket is
            // ready; a call with ln of 0 therefore also logs a send error.
            int retCode = 0;

            if (COMMS_TYPE == COMMS_SERIAL)
            {
                try
                {
                    // A serial port that was closed is reopened here, so a send can succeed after
                    // the port closed, provided OpenConnection created the object and
                    // CloseConnection has not nulled it.
                    if (serialPort != null && !serialPort.IsOpen) serialPort.Open();

                    if (serialPort != null)
                    {
                        serialPort.Write(buf, 0, ln);
                        // Serial and Bluetooth report ln itself because their Write returns
                        // nothing, while the TCP branch reports the count Socket.Send returns.
                        retCode = ln;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_TCP)
            {
                try
                {
                    if (clientSocket != null && clientSocket.Connected)
                    {
                        retCode = clientSocket.Send(buf, ln, SocketFlags.None);
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_BT)
            {
                try
                {
                    if (btStream != null)
                    {
                        btStream.Write(buf, 0, ln);

                        retCode = ln;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }

            if (retCode == 0)
            {
                logging.WriteLog_1(log, "SEND DATA ERROR FOR " + COMMS_DEST + " ", fname);
            }

            return retCode;
        }


        /// <summary>
        /// READS DATA; SERIAL/TCP/BT
        /// </summary>
        public int ReadData(int log, String fname, out byte[] dta, int tout, int txnReqSent, int expectedLn)
        {
            // One 20480-byte buffer per call; dta refers to it before any read, so the caller sees
            // every byte stored later and must use the return value, not dta.Length, as the data
            // length.
            byte[] buffer = new byte[20480];

            dta = buffer;

            // Remains -1 when no first read happened (unknown type, null port or socket,
            // disconnected socket) or when that first read threw; the caller sees -1 in those
            // cases.
            int numBytes = -1;

            if (COMMS_TYPE == COMMS_SERIAL)
            {
                try
                {
                    if (serialPort != null)
                    {
                        // tout is in seconds; the same seconds-to-milliseconds conversion is
                        // repeated before every later socket and Bluetooth read.
                        serialPort.ReadTimeout = tout * 1000;

                        numBytes = serialPort.Read(buffer, 0, buffer.Length);

                        // When no request is pending (txnReqSent 0), a short first read gets
                        // exactly one more read appended after it, even if the total is still
                        // below expectedLn.
                        if (numBytes < expectedLn && txnReqSent == 0)
                        {
                            numBytes += serialPort.Read(buffer, numBytes, buffer.Length - numBytes);
                        }
                        else if (txnReqSent == 1)
                        {
                            // During a transaction a lone 0x06 byte, or a short frame of 2 to 49
                            // bytes with 0x02 first and 0x11 at index 4, is returned as it is;
                            // anything else is read further below.
                            if (numBytes == 1 && buffer[0] == 0x06)
                            {
                                logging.WriteLog_comms(1, 1, buffer, numBytes);
                            }
                            else if (numBytes > 1 && numBytes < 50 && buffer[0] == 0x02 && buffer[4] == 0x11) //in case of BT effect, repeat the previous status msg
                            {
                                logging.WriteLog_comms(1, 2, buffer, numBytes);
                            }
                            else
                            {
                                int rptCount = 0;

                                // Collects at least 100 bytes using up to 11 reads; a read timeout
                                // throws to the catch below, which keeps the bytes gathered so
                                // far.
                                while (numBytes < 100)
                                {
                                    numBytes += serialPort.Read(buffer, numBytes, buffer.Length - numBytes);

                                    rptCount++;

                                    logging.WriteLog_comms(1, 3, buffer, numBytes);

                                    if (rptCount > 10)
                                    {
                                        break;
                                    }
                                }

                                if (numBytes > 100)
                                {
                                    byte[] buffer_copy = new Byte[numBytes];

                                    fn.MoveIt(buffer_copy, buffer, 0, 0, numBytes);

                                    int mvLn;

                                    // Walks 36-byte blocks that start with 0x02, then the
                                    // MSG_BYTES sequence, and end with 0x03 at offset 35, stopping
                                    // at the first block that does not match or that has no bytes
                                    // after it. With 150 bytes whose first two blocks match, mvLn
                                    // ends at 72.
                                    for (mvLn = 0; mvLn < numBytes; mvLn += 36)
                                    {
                                        if (mvLn + 36 >= numBytes || buffer_copy[mvLn] != 2 || buffer_copy[mvLn + 1] != 0x4D || buffer_copy[mvLn + 2] != 0x53 || buffer_copy[mvLn + 3] != 0x47 || buffer_copy[mvLn + 4] != 0x11 || buffer_copy[mvLn + 35] != 3)
                                            break;
                                    }

                                    // Leading matched blocks are dropped: the buffer is cleared
                                    // and the bytes from mvLn on are moved to index 0, so 150
                                    // bytes with mvLn 72 leave 78 bytes at the start.
                                    if (mvLn > 0)
                                    {
                                        fn.ClrIt(buffer, 0, buffer.Length);

                                        fn.MoveIt(buffer, buffer_copy, 0, mvLn, numBytes - mvLn);

                                        numBytes -= mvLn;
                                    }

                                }

                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_TCP)
            {
                try
                {
                    if (clientSocket != null && clientSocket.Connected)
                    {
                        clientSocket.ReceiveTimeout = tout * 1000;

                        numBytes = clientSocket.Receive(buffer, buffer.Length, SocketFlags.None);

                        if (numBytes < expectedLn && txnReqSent == 0)
                        {
                            numBytes += clientSocket.Receive(buffer, numBytes, buffer.Length - numBytes, SocketFlags.None);
                        }
                        else if (txnReqSent == 1)
                        {
                            // The TCP branch applies the same checks as the serial branch but
                            // neither logs these two cases nor strips leading 36-byte blocks.
                            if (numBytes == 1 && buffer[0] == 0x06)
                            {
                            }
                            else if (numBytes > 1 && numBytes < 50 && buffer[0] == 0x02 && buffer[4] == 0x11) //in case of BT effect, repeat the previous status msg
                            {
                            }
                            else
                            {
                                int rptCount = 0;

                                while (numBytes < 100)
                                {
                                    numBytes += clientSocket.Receive(buffer, numBytes, buffer.Length - numBytes, SocketFlags.None);

                                    rptCount++;

                                    if (rptCount > 10)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_BT)
            {
                try
                {
                    if (btStream != null)
                    {
                        btStream.ReadTimeout = tout * 1000;

                        // Bluetooth takes a single read here; any further bytes come only from the
                        // common checks below.
                        numBytes = btStream.Read(buffer, 0, buffer.Length);
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }

            // mm is the frame start offset: a leading 0x06 or 0x09 byte in front of the frame
            // shifts every later header check by one.
            int mm = 0;

            if (buffer[0] == 0x06 || buffer[0] == 0x09)
            {
                mm = 1;
            }

            // Three cases count as complete after the first read and get no further reads: a lone
            // 0x06, a 16- or 18-byte frame (plus mm) with 0x35 at mm+1 or mm+2, and a frame whose
            // first five bytes equal the hex-string prefix at offset 0.
            if (!(numBytes == 1 && buffer[0] == 0x06))
            {
                if (!((numBytes == mm + 16 || numBytes == mm + 18) && (buffer[mm + 1] == 0x35 || buffer[mm + 2] == 0x35)))
                {
                    if (!(numBytes >= 5 && fn.memcmp(buffer, 0, fn.AscHexFromString3("024D534711"), 0, 5) == 0))
                    {
                        // A short frame that starts with 0x02 gets one more read after a 500 ms
                        // pause, so the header checks below see more than a fragment.
                        if (numBytes < 10 && buffer[mm] == 2)
                        {
                            Thread.Sleep(500);

                            int numBytes2 = 0;

                            try
                            {
                                if (COMMS_TYPE == COMMS_SERIAL)
                                {
                                    // Unlike the other branches, this read does not check
                                    // serialPort for null.
                                    numBytes2 = serialPort.Read(buffer, numBytes, buffer.Length - numBytes);
                                }
                                else if (COMMS_TYPE == COMMS_TCP)
                                {
                                    if (clientSocket != null)
                                    {
                                        clientSocket.ReceiveTimeout = tout * 1000;

                                        numBytes2 = clientSocket.Receive(buffer, numBytes, buffer.Length - numBytes, SocketFlags.None);
                                    }
                                }
                                else if (COMMS_TYPE == COMMS_BT)
                                {
                                    if (btStream != null)
                                    {
                                        btStream.ReadTimeout = tout * 1000;
                                        numBytes2 = btStream.Read(buffer, numBytes, buffer.Length - numBytes);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                logging.WriteLog_1(log, exc.Message, fname);
                            }

                            numBytes += numBytes2;
                        }

                        // A frame matching MSG_BYTES has a fixed length of 36 bytes, so reads
                        // continue until 36 + mm bytes are held.
                        if (buffer[mm] == 2 && fn.memcmp(buffer, mm + 1, MSG_BYTES, 0, MSG_BYTES.Length) == 0)
                        {
                            expectedLn = 36;

                            try
                            {
                                while (numBytes < expectedLn + mm)
                                {
                                    int numBytes2 = 0;

                                    if (COMMS_TYPE == COMMS_SERIAL)
                                    {
                                        numBytes2 = serialPort.Read(buffer, numBytes, buffer.Length - numBytes);
                                    }
                                    else if (COMMS_TYPE == COMMS_TCP)
                                    {
                                        if (clientSocket != null)
                                        {
                                            clientSocket.ReceiveTimeout = tout * 1000;

                                            numBytes2 = clientSocket.Receive(buffer, numBytes, buffer.Length - numBytes, SocketFlags.None);
                                        }
                                    }
                                    else if (COMMS_TYPE == COMMS_BT)
                                    {
                                        if (btStream != null)
                                        {
                                            btStream.ReadTimeout = tout * 1000;

                                            numBytes2 = btStream.Read(buffer, numBytes, buffer.Length - numBytes);
                                        }
                                    }

                                    // A zero-byte read ends the loop, so a closed connection
                                    // cannot make it spin; a timeout throws to the catch and keeps
                                    // the bytes already read.
                                    if (numBytes2 == 0) break;

                                    numBytes += numBytes2;

                                    logging.WriteLog_comms(1, 4, buffer, numBytes);
                                }
                            }
                            catch (Exception exc)
                            {
                                logging.WriteLog_1(log, exc.Message, fname);
                            }
                        }
                        else if (buffer[mm] == 2 && fn.memcmp(buffer, mm + 3, RSP_BYTES, 0, 3) == 0)
                        {
                            int rspLn;

                            // The four characters at mm+6 hold the payload length and the total
                            // frame is 12 header bytes plus that payload. Text 0040 gives 52, so
                            // with mm 1 reading goes on to 53 bytes. The upper bound keeps
                            // expectedLn + mm within the buffer, so each read still has room.
                            if (int.TryParse(fn.ByteArrToString(buffer, mm + 6, 4), out rspLn) && rspLn >= 0 && rspLn <= buffer.Length - 12 - mm)
                            {
                                expectedLn = 12 + rspLn;
                            }
                            else
                            {
                                logging.WriteLog_1(log, "INVALID RESPONSE LENGTH FROM " + COMMS_DEST + " ", fname);
                                // With an unreadable length, expectedLn 0 makes the loop below
                                // stop at once and returns what has already been read.
                                expectedLn = 0;
                            }

                            try
                            {
                                while (numBytes < expectedLn + mm)
                                {
                                    int numBytes2 = 0;

                                    if (COMMS_TYPE == COMMS_SERIAL)
                                    {
                                        numBytes2 = serialPort.Read(buffer, numBytes, buffer.Length - numBytes);
                                    }
                                    else if (COMMS_TYPE == COMMS_TCP)
                                    {
                                        if (clientSocket != null)
                                        {
                                            clientSocket.ReceiveTimeout = tout * 1000;

                                            numBytes2 = clientSocket.Receive(buffer, numBytes, buffer.Length - numBytes, SocketFlags.None);
                                        }
                                    }
                                    else if (COMMS_TYPE == COMMS_BT)
                                    {
                                        if (btStream != null)
                                        {
                                            btStream.ReadTimeout = tout * 1000;

                                            numBytes2 = btStream.Read(buffer, numBytes, buffer.Length - numBytes);
                                        }
                                    }

                                    if (numBytes2 == 0) break;

                                    numBytes += numBytes2;

                                    logging.WriteLog_comms(1, 5, buffer, numBytes);
                                }
                            }
                            catch (Exception exc)
                            {
                                logging.WriteLog_1(log, exc.Message, fname);
                            }
                        }
                    }
                }
            }

            // The log records either an error, when no bytes came, or the received bytes; the
            // return value is the same count the caller must use.
            if (numBytes <= 0)
            {
                logging.WriteLog_1(log, "READ ERROR; DATA NOT RCVD " + COMMS_DEST + " ", fname);
            }
            else
            {
                logging.WriteLog_rcvd(log, buffer, numBytes);
            }

            logging.WriteLog_comms(1, 0, fn.StringToByteArr(">> RETURNING >>"), 12);

            return numBytes;
        }


        /// <summary>
        /// CLOSE COMMS CONN; SERIAL/TCP/BT
        /// </summary>
        public int CloseConnection(int log, String fname, int skipBT)
        {
            // Returns 1 only when a connection object was actually closed; 0 means nothing was
            // open, the close threw, or Bluetooth was kept on purpose, and nothing is logged for
            // 0.
            int retCode = 0;

            if (COMMS_TYPE == COMMS_SERIAL)
            {
                try
                {
                    if (serialPort != null)
                    {
                        serialPort.Close();
                        // Nulling the port makes a later SendData skip the write and return 0
                        // instead of reopening the port; OpenConnection must create it again.
                        serialPort = null;
                        retCode = 1;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_TCP)
            {
                try
                {
                    if (clientSocket != null)
                    {
                        clientSocket.Close();
                        clientSocket = null;
                        retCode = 1;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }
            else if (COMMS_TYPE == COMMS_BT)
            {
                try
                {
                    // A nonzero skipBT keeps the Bluetooth link and the shared stream open, so the
                    // next OpenConnection reuses the still-connected client.
                    if (skipBT == 0 && btStream != null)
                    {
                        btStream.Close();
                        // The stream is closed before the client. Both fields and the status flags
                        // are reset so the next OpenConnection builds a new client.
                        btClient.Close();
                        btStream = null;
                        btClient = null;
                        btConnStatus = false;
                        btConnStatus2 = 0;
                        retCode = 1;
                    }
                }
                catch (Exception exc)
                {
                    logging.WriteLog_1(log, exc.Message, fname);
                }
            }

            if (retCode == 1)
            {
                logging.WriteLog_1(log, "CLOSE CONNECTION FOR " + COMMS_DEST + ": SUCCESS", fname);
            }

            return retCode;
        }


        /// <summary>
        /// Reports the flag set by the last Bluetooth connect and cleared by CloseConnection, not a
        /// live check of the link.
        /// </summary>
        public bool getBtConnStatus()
        {
            return btConnStatus;
        }

        /// <summary>
        /// Integer form of the same state: 1 after a Bluetooth connect, 0 after a close or before
        /// any connect.
        /// </summary>
        public int getBtConnStatus2()
        {
            return btConnStatus2;
        }

        /// <summary>
        /// Returns the transport code given to the constructor, 1 to 3 for known transports.
        /// </summary>
        public int GetCommsType()
        {
            return COMMS_TYPE;
        }

        /// <summary>
        /// Returns the destination string exactly as passed to the constructor.
        /// </summary>
        public String GetCommsDest()
        {
            return COMMS_DEST;
        }

    }
}
