/*
 * Feeds parseEcrResponse hand-built response buffers and checks the JSON record it returns: how
 * each response type reads its length prefix, and when the receipt block is read.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

public class ParseTests
{
    //ECR no., receipt no., amount, response code, PAN, expiry, issuer, auth, date, time, RRN, TID
    const string HEADER = "123" + "0123456789" + "000000001000" + "000" + "440647******1234    " + "1228" + "ISSUER    "
        + "654321" + "1812" + "104315" + "261218000001" + "1850004312345678";
    /// <summary>
    /// Two 0x1D bytes open the receipt, followed by 32-character lines; the second line holds the
    /// store name.
    /// </summary>
    const string RECEIPT = "\u001D\u001D" + "                                " + "TRIAL STORE                     ";

    static JObject Parse(byte type, string msgId, string data)
    {
        // Type 0xB5 takes a one-byte length and any other type a two-byte big-endian one: HEADER
        // alone is 106 characters, HEADER plus RECEIPT is 172, prefixed 0x00 0xAC.
        int start = type == 0xB5 ? 1 : 2;
        byte[] ret = new byte[start + data.Length + 100];
        if (type == 0xB5)
            ret[0] = (byte)data.Length;
        else
        {
            ret[0] = (byte)(data.Length >> 8);
            ret[1] = (byte)data.Length;
        }
        Encoding.Latin1.GetBytes(data).CopyTo(ret, start);
        return JObject.Parse(RENLEZO.RENLEZO.parseEcrResponse(ret, new byte[] { type }, msgId, "msg"));
    }

    [Fact]
    public void TypeB5ReadsAOneByteLength()
    {
        JObject rec = Parse(0xB5, "PUR", HEADER);
        Assert.Equal("000", (string)rec["RESP_CODE"]);
        // The amount 000000001000 reads as SAR 10.00.
        Assert.Equal("SAR 10.00", (string)rec["TXNAMT_EN"]);
        Assert.Equal("1228", (string)rec["EXP_STR"]);
    }

    [Fact]
    public void ReceiptBlockIsReadOnlyForTheSixTransactionTypes()
    {
        // The store name comes back without its padding; type 5, or message ID REC, still parses
        // the header but yields no name.
        Assert.Equal("TRIAL STORE", (string)Parse(0x11, "PUR", HEADER + RECEIPT)["TCNAME_EN"]);
        foreach (JObject rec in new[] { Parse(5, "PUR", HEADER + RECEIPT), Parse(0x11, "REC", HEADER + RECEIPT) })
        {
            Assert.Equal("000", (string)rec["RESP_CODE"]);
            Assert.Null((string)rec["TCNAME_EN"]);
        }
    }
}
