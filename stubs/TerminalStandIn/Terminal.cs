/*
 * Stand-in for the card-payment terminal, a device this machine lacks. It plays the terminal's
 * side of the ECR protocol over TCP 127.0.0.1:2000, or with --serial PATH on a serial line (the far
 * end of a socat pty pair), so that ECRLIB's calls can run here. It reads no card and asks no bank:
 * every request is approved, and its response is computed from the request. It prints, in hex,
 * each frame it receives (<<) and sends (>>).
 *   dotnet run --project stubs/TerminalStandIn [-- --serial PATH] [--spoil-lrc]
 * --spoil-lrc spoils the LRC of the first response once, as a line fault would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TerminalStandIn
{
    /// <summary>
    /// Serve reads the ECR's bytes one at a time. A byte other than STX is kept in Acks, and STX
    /// starts a frame that ReadFrame completes by its kind byte or, for requests, by the four-digit
    /// length field plus ETX and LRC. Answer replies to enquiry and change-config frames with a
    /// 19-byte ACK holding TID and EcrType, and to resend frames with lastResponse. It answers
    /// requests with ACK or NAK by their LRC, then, except for RES and DOW, with an MSG display
    /// frame and an RSP frame. ResponseData builds the RSP record from fixed-width fields through
    /// Put and numbers each response from stan.
    /// </summary>
    public class Terminal
    {
        //The terminal's own settings
        public const String TID = "1850004312345678";
        private const String MID = "100000000001";
        private const String BANK_ID = "BANK";
        private const String MCC = "5411";
        private const String SWID = "1.00";
        private static readonly String[] NAME = { "متجر التجربة", "TRIAL STORE" };
        private static readonly String[] ADDRESS = { "طريق الملك فهد", "KING FAHD ROAD" };
        private static readonly String[] CITY = { "الرياض", "RIYADH" };

        private static readonly Dictionary<String, String[]> TXN_NAMES = new Dictionary<String, String[]>
        {
            { "PUR", new String[] { "شراء", "PURCHASE" } },
            { "REF", new String[] { "استرداد", "REFUND" } },
            { "PCB", new String[] { "شراء مع نقد", "PURCHASE WITH NAQD" } },
            { "REV", new String[] { "عملية معكوسة", "REVERSAL" } },
            { "AUT", new String[] { "تفويض", "AUTHORISATION" } },
            { "ADV", new String[] { "إشعار بالشراء", "PURCHASE ADVICE" } },
        };

        private const int PAUSE = 400;          //between the frames of one transaction

        public int EcrType = 5;                 //until a change-config frame sets another
        public bool SpoilNextLrc = false;
        public bool SpoilNextStx = false;
        public readonly List<byte[]> Received = new List<byte[]>();
        public readonly List<byte> Acks = new List<byte>();     //ACK and NAK bytes of the ECR

        private int stan = 0;
        private byte[] lastResponse = null;
        private readonly Encoding arabic = CodePagesEncodingProvider.Instance.GetEncoding("ISO-8859-6");

        public static void Main(String[] args)
        {
            Terminal terminal = new Terminal();
            terminal.SpoilNextLrc = Array.IndexOf(args, "--spoil-lrc") >= 0;
            int serial = Array.IndexOf(args, "--serial");
            if (serial >= 0)
            {
                Console.WriteLine("TERMINAL STAND-IN ON " + args[serial + 1]);
                terminal.ServeSerial(args[serial + 1]);
                return;
            }
            terminal.Listen();
            Console.WriteLine("TERMINAL STAND-IN ON 127.0.0.1:2000");
            Thread.Sleep(Timeout.Infinite);
        }

        //Takes one connection after another, as Comms opens one per check and per transaction
        public TcpListener Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 2000);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            Serve(client.GetStream());
                        }
                    }
                }
                catch (Exception)
                {
                    //listener stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public void ServeSerial(String path)
        {
            using (FileStream io = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                Serve(io);
            }
        }

        public void Serve(Stream io)
        {
            try
            {
                int b;
                while ((b = io.ReadByte()) >= 0)
                {
                    if (b != 0x02)
                    {
                        Print("<<", new byte[] { (byte)b });     //ACK or NAK of the ECR
                        lock (Acks)
                        {
                            Acks.Add((byte)b);
                        }
                        continue;
                    }
                    byte[] frame = ReadFrame(io);
                    Print("<<", frame);
                    lock (Received)
                    {
                        Received.Add(frame);
                    }
                    Answer(io, frame);
                }
            }
            catch (IOException)
            {
                //the ECR side closed the line
            }
        }

        private static byte[] ReadFrame(Stream io)
        {
            List<byte> frame = new List<byte> { 0x02 };
            Read(io, frame, 1);
            if (frame[1] == 0x0B)
                Read(io, frame, 2);             //enquiry: ETX, LRC
            else if (frame[1] == 0x0C)
                Read(io, frame, 6);             //change config
            else if (frame[1] == 0x0F)
                Read(io, frame, 1);             //resend: ETX
            else
            {
                Read(io, frame, 8);             //request: ecrConst low byte, Msg ID, data length
                Read(io, frame, int.Parse(Encoding.ASCII.GetString(frame.ToArray(), 6, 4)) + 2);
            }
            return frame.ToArray();
        }

        private static void Read(Stream io, List<byte> frame, int n)
        {
            for (int i = 0; i < n; i++)
            {
                int b = io.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                frame.Add((byte)b);
            }
        }

        private void Answer(Stream io, byte[] frame)
        {
            if (frame[1] == 0x0B || frame[1] == 0x0C)
            {
                if (frame[1] == 0x0C)
                    EcrType = frame[4];
                byte[] reply = new byte[19];                 //flags byte 18: direct entry and rest mode off
                reply[0] = 0x06;
                Encoding.ASCII.GetBytes(TID, 0, 16, reply, 1);
                reply[17] = (byte)EcrType;
                Send(io, reply);
                return;
            }
            if (frame[1] == 0x0F)
            {
                if (lastResponse != null)
                    Send(io, lastResponse);
                return;
            }
            if (CalcLRC(frame, 1, frame.Length - 2) != frame[frame.Length - 1])
            {
                Send(io, new byte[] { 0x15 });
                return;
            }
            Send(io, new byte[] { 0x06 });

            String msgId = Encoding.ASCII.GetString(frame, 3, 3);
            if (msgId == "RES" || msgId == "DOW")
                return;

            String[] txnName = TXN_NAMES.ContainsKey(msgId) ? TXN_NAMES[msgId] : new String[] { msgId, msgId };
            String amount = (long.Parse(Encoding.ASCII.GetString(frame, 23, 12)) / 100m).ToString("0.00");

            Thread.Sleep(PAUSE);
            MemoryStream mirror = new MemoryStream();
            mirror.Write(new byte[] { 0x02, (byte)'M', (byte)'S', (byte)'G', 0x11 });
            Put(mirror, txnName[1] + " SAR " + amount, 30, Encoding.ASCII);
            mirror.WriteByte(0x03);
            Send(io, mirror.ToArray());

            Thread.Sleep(PAUSE);
            byte[] data = ResponseData(frame, txnName, amount);
            MemoryStream rsp = new MemoryStream();
            rsp.Write(new byte[] { 0x02, frame[1], frame[2], (byte)'R', (byte)'S', (byte)'P' });
            Put(rsp, data.Length.ToString("D4"), 4, Encoding.ASCII);
            rsp.Write(data);
            rsp.WriteByte(0x03);
            rsp.WriteByte(CalcLRC(rsp.ToArray(), 1, (int)rsp.Length - 1));
            lastResponse = rsp.ToArray();

            byte[] sent = (byte[])lastResponse.Clone();
            if (SpoilNextLrc)
            {
                sent[sent.Length - 1] ^= 0xFF;
                SpoilNextLrc = false;
            }
            if (SpoilNextStx)
            {
                sent[0] ^= 0xFF;
                SpoilNextStx = false;
            }
            Send(io, sent);
        }

        //The record that RENLEZO.parseEcrResponse reads, at its widths
        private byte[] ResponseData(byte[] frame, String[] txnName, String amount)
        {
            DateTime now = DateTime.Now;
            String stanNo = (++stan).ToString("D6");
            String rrn = now.ToString("yyMMdd") + stanNo;
            String date = now.ToString("dd/MM/yyyy");
            String time = now.ToString("HH:mm:ss");
            Encoding en = Encoding.ASCII;

            MemoryStream d = new MemoryStream();
            d.Write(frame, 10, 25);                              //ECR no., receipt no., amount
            Put(d, "000", 3, en);                                //response code: approved
            Put(d, "", 20 + 4 + 10, en);                         //PAN, expiry, issuer: no card read
            Put(d, stanNo, 6, en);                               //auth code
            Put(d, now.ToString("ddMM") + now.ToString("HHmmss") + rrn + TID, 4 + 6 + 12 + 16, en);
            d.Write(new byte[] { 0x1D, 0x1D });

            Put(d, NAME[0], 32, arabic);
            Put(d, NAME[1], 32, en);
            Put(d, ADDRESS[0], 32, arabic);
            Put(d, ADDRESS[1], 32, en);
            Put(d, CITY[0], 32, arabic);
            Put(d, CITY[1], 32, en);
            Put(d, date, 10, en);
            Put(d, time, 8, en);
            Put(d, String.Join(" ", BANK_ID, MID, TID, MCC, stanNo, SWID, rrn), 80, en);
            Put(d, "", 26 + 26, en);                             //card type
            Put(d, txnName[0], 32, arabic);
            Put(d, txnName[1], 32, en);
            Put(d, "المبلغ", 32, arabic);
            Put(d, amount + " ريال", 34, arabic);
            Put(d, "AMOUNT", 32, en);
            Put(d, "SAR " + amount, 34, en);
            Put(d, "مقبولة", 16, arabic);
            Put(d, "APPROVED", 16, en);
            Put(d, "", 42 + 42 + 32 + 32 + 42 + 42 + 42 + 32, en);   //response, signature texts
            Put(d, stanNo, 32, en);                              //auth code
            Put(d, "رمز الموافقة", 32, arabic);
            Put(d, "APPROVAL CODE", 32, en);
            Put(d, date, 10, en);
            Put(d, time, 8, en);
            Put(d, "", 32 + 32, en);
            Put(d, "شكرا لكم", 32, arabic);
            Put(d, "THANK YOU", 32, en);
            Put(d, "نسخة العميل", 32, arabic);
            Put(d, "CUSTOMER COPY", 32, en);
            Put(d, "", 120 + 42 + 42, en);                       //EMV data, campaign texts
            return d.ToArray();
        }

        private static void Put(MemoryStream d, String text, int width, Encoding enc)
        {
            d.Write(enc.GetBytes(text.PadRight(width)), 0, width);
        }

        private static byte CalcLRC(byte[] buf, int pos, int len)
        {
            byte lrc = 0;
            for (int i = 0; i < len; i++)
            {
                lrc ^= buf[pos++];
            }
            return lrc;
        }

        private static void Send(Stream io, byte[] buf)
        {
            io.Write(buf, 0, buf.Length);
            io.Flush();
            Print(">>", buf);
        }

        private static void Print(String dir, byte[] frame)
        {
            Console.WriteLine(dir + " " + Convert.ToHexString(frame));
        }
    }
}
