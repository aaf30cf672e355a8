using System;
using System.IO;
using System.Reflection;
using System.Text;
using dotNET_ECRLIB;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Sharing a collection with TerminalTests keeps xUnit from running both in parallel against the
/// same static ECRLIB state.
/// </summary>
[Collection("Terminal")]
public class NoTerminalTests
{
    static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

    static int StartSend(string amount)
    {
        ECRLIB ecr = ECRLIB.GetInstance();
        ecr.SetComms(1, "127.0.0.2");
        return ecr.Start_Send(B("PUR"), B("123"), B("0123456789"), B(amount), B("E"), B(" "), B(" "), new byte[] { 0x11 }, B(" "),
            0, 1, new byte[20000], 0x8021, new byte[1], 0);
    }

    [Fact]
    public void RequestIsValidatedBeforeAnyConnection()
    {
        // A decimal point fails with 0xF0 and writes the reason to the day's comms log; with 1250
        // the request passes validation and returns 0x01 instead.
        Assert.Equal(0xF0, StartSend("12.50"));
        Assert.Contains("AMOUNT NOT NUMERIC", File.ReadAllText("logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__comms.txt"));
        Assert.Equal(0x01, StartSend("1250"));
    }

    [Fact]
    public void BadAddressInAProgramsFirstCallLeavesNoTransactionOpen()
    {
        //no address has made the connection object yet, as when a program starts
        typeof(ECRLIB).GetField("comms", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        byte[] ret = ECRLIB.GetInstance().StartAUCECRTran(B("PUR"), B("123"), B("0123456789"), B("1000"), B("E"), B(" "), B(" "),
            new byte[] { 0x11 }, B(" "), "PORT1", 1);
        // A zero two-byte length means no reply data, and the next Start_Send still returns 0x01,
        // as after a clean start.
        Assert.Equal(0, ret[0] | ret[1]);
        Assert.Equal(0x01, StartSend("1250"));
    }

    [Fact]
    public void UnreachableTerminalGivesAFailRecord()
    {
        JObject rec = JObject.Parse(RENLEZO.RENLEZO.StartTran("PUR", "1000", "127.0.0.2"));
        Assert.Equal("FAIL", (string)rec["STATUS"]);
    }

    [Fact]
    public void BtConnectWithoutAnAdapterLeavesTheLinkDown()
    {
        ECRLIB ecr = ECRLIB.GetInstance();
        ecr.BtConnect("00:11:22:33:44:55");
        Assert.False(ecr.getBtConnStatus());
        Assert.Equal(0, ecr.getBtConnStatus2());
        ecr.BtDisconnect();
    }
}
