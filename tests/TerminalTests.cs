using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using dotNET_ECRLIB;
using Newtonsoft.Json.Linq;
using TerminalStandIn;
using Xunit;

[Collection("Terminal")]
public class TerminalTests : IDisposable
{
    private readonly Terminal terminal = new Terminal();
    private readonly TcpListener listener;

    public TerminalTests()
    {
        listener = terminal.Listen();
    }

    public void Dispose()
    {
        listener.Stop();
    }

    static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

    byte[] LastRequest()
    {
        // The serving thread fills Received, so it is read under its lock; request frames carry
        // 0x80 or 0x81 after STX.
        lock (terminal.Received)
        {
            return terminal.Received.Last(f => f[1] == 0x80 || f[1] == 0x81);
        }
    }

    static int StartSend(string msgId, byte[] oBfr)
    {
        ECRLIB ecr = ECRLIB.GetInstance();
        ecr.SetComms(1, "127.0.0.1");
        return ecr.Start_Send(B(msgId), B("123"), B("0123456789"), B("1000"), B("E"), B(" "), B(" "), new byte[] { 0x11 }, B(" "),
            0, 1, oBfr, 0x8021, new byte[1], 0);
    }

    static void AssertPurchase(JObject rec, string amount)
    {
        Assert.Equal("SUCCESS", (string)rec["STATUS"]);
        Assert.Equal("000", (string)rec["RESP_CODE"]);
        // Amounts are sent in minor units: 1000 shows as SAR 10.00 and 1234 as SAR 12.34.
        Assert.Equal("SAR " + amount, (string)rec["TXNAMT_EN"]);
        Assert.Equal(Terminal.TID, (string)rec["TID"]);
        Assert.Equal("الرياض", (string)rec["TCCITY_AR"]);
    }

    [Fact]
    public void StartTranReturnsTheTerminalsReply()
    {
        JObject rec = JObject.Parse(RENLEZO.RENLEZO.StartTran("PUR", "1000", "127.0.0.1"));
        AssertPurchase(rec, "10.00");
        Assert.Equal("شراء", (string)rec["TXN_AR"]);
    }

    [Fact]
    public void CheckDeviceReadsTheTidAndSetsTheEcrType()
    {
        byte[] tid = ECRLIB.GetInstance().checkDevice2("127.0.0.1");
        Assert.Equal(Terminal.TID, Encoding.ASCII.GetString(tid));
        Assert.Equal(7, terminal.EcrType);
    }

    [Fact]
    public void CheckDeviceTriesAgainAfterAShortFrame()
    {
        listener.Stop();
        TcpListener echoFirst = new TcpListener(IPAddress.Loopback, 2000);
        echoFirst.Start();
        new Thread(() =>
        {
            using (TcpClient client = echoFirst.AcceptTcpClient())
            {
                NetworkStream io = client.GetStream();
                io.ReadExactly(new byte[4]);
                io.Write(new byte[] { 0x02, 0x0B, 0x03, 0x08 });     //the enquiry echoed, and nothing more
                terminal.Serve(io);
            }
        }) { IsBackground = true }.Start();
        try
        {
            Assert.Equal(Terminal.TID, Encoding.ASCII.GetString(ECRLIB.GetInstance().checkDevice2("127.0.0.1")));
        }
        finally
        {
            echoFirst.Stop();
        }
    }

    [Fact]
    public void BillNumberGoesInTheRequestWhenItIsDigits()
    {
        foreach (string billNo in new[] { "998877", "99AB" })
        {
            byte[] ret = ECRLIB.GetInstance().StartAUCECRTranWithBillNo(B("PUR"), B("123"), B("0123456789"), B("2500"),
                B("E"), B(" "), B(" "), new byte[] { 0x11 }, B(" "), "127.0.0.1", 1, B(billNo));
            // Both bill numbers get a 1494-byte reply; the tail skips the last two bytes, ETX and
            // LRC.
            Assert.Equal(1494, (ret[0] << 8) | ret[1]);
            byte[] req = LastRequest();
            string tail = Encoding.ASCII.GetString(req, req.Length - 16, 14);
            if (billNo == "998877")
            {
                // A digit-only bill number changes the header byte to 0x81 and ends the data with
                // 06 and its six digits; 99AB keeps 0x80 and adds no bill field.
                Assert.Equal(new byte[] { 0x81, 0x21 }, req[1..3]);
                Assert.Equal("01100106998877", tail);
            }
            else
            {
                Assert.Equal(new byte[] { 0x80, 0x21 }, req[1..3]);
                Assert.DoesNotContain("011001", tail);
            }
        }
    }

    [Fact]
    public void ResRequestEndsAfterTheAck()
    {
        byte[] oBfr = new byte[20000];
        // RES returns 0x50 with a zero length in the output buffer.
        Assert.Equal(0x50, StartSend("RES", oBfr));
        Assert.Equal(0, oBfr[0] | oBfr[1]);
    }

    [Fact]
    public void TransactionRunsOverASerialLine()
    {
        File.Delete("COM7");
        File.Delete("TERM7");
        using (Process socat = Process.Start("socat", "pty,link=COM7,raw,echo=0 pty,link=TERM7,raw,echo=0"))
        {
            try
            {
                // Waits at most 50 times 100 ms for both links to appear.
                for (int i = 0; i < 50 && !(File.Exists("COM7") && File.Exists("TERM7")); i++)
                    Thread.Sleep(100);
                new Thread(() => terminal.ServeSerial("TERM7")) { IsBackground = true }.Start();
                AssertPurchase(JObject.Parse(RENLEZO.RENLEZO.StartTran("PUR", "1234", "COM7")), "12.34");
            }
            finally
            {
                socat.Kill();
            }
        }
    }

    [Fact]
    public void MirrorMessageShowsTheTerminalsDisplay()
    {
        List<string> shown = new List<string>();
        Thread tran = new Thread(() => RENLEZO.RENLEZO.StartTran("REF", "1000", "127.0.0.1"));
        tran.Start();
        // Samples the display every 20 ms while the refund runs; lines are padded to 30
        // characters.
        while (tran.IsAlive)
        {
            shown.Add(ECRLIB.mirrorMessage());
            Thread.Sleep(20);
        }
        Assert.Contains("REFUND SAR 10.00".PadRight(30), shown);
        Assert.Equal("TRANSACTION END", ECRLIB.mirrorMessage());
        Assert.Equal("TRANSACTION END", ECRLIB.mirrorMessageArabic());
    }

    [Fact]
    public void CommsLogHoldsLinesAfterATransaction()
    {
        string file = "logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__comms.txt";
        // The log is per day and other tests write to it, so only growth is checked.
        int before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
        RENLEZO.RENLEZO.StartTran("PUR", "1000", "127.0.0.1");
        Assert.True(File.ReadAllLines(file).Length > before);
    }

    [Fact]
    public void SpoiledLrcIsResentAndTheReplyVerified()
    {
        terminal.SpoilNextLrc = true;
        byte[] oBfr = new byte[20000];
        Assert.Equal(0xFF, StartSend("PUR", oBfr));
        Assert.Contains(terminal.Received, f => f[1] == 0x0F);
        Assert.Equal("1230123456789000000001000000", Encoding.ASCII.GetString(oBfr, 2, 28));
    }

    [Fact]
    public void SpoiledStxIsAnsweredWithNakAndResent()
    {
        terminal.SpoilNextStx = true;
        byte[] oBfr = new byte[20000];
        Assert.Equal(0xFF, StartSend("PUR", oBfr));
        // Acks is shared with the serving thread; its first two entries are NAK bytes.
        lock (terminal.Acks)
        {
            Assert.Equal(new byte[] { 0x15, 0x15 }, terminal.Acks.Take(2));
        }
        Assert.Equal("1230123456789000000001000000", Encoding.ASCII.GetString(oBfr, 2, 28));
    }
}
