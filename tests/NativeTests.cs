/*
 * Calls BuildReqMsg and ExtractResponse in the native library directly. It checks the error code
 * that each invalid request field gives, the exact layout of a built request frame, and the inputs
 * for which a response is refused.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

//The native part's rules, called as ECRLIB's DllImport lines call them
public class NativeTests
{
    [DllImport("DllNative.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int BuildReqMsg(byte[] Msg_ID, byte[] ECR_No, byte[] ECR_Recpt_No, byte[] Trans_Amt, byte[] A1, byte[] A2, byte[] A3,
        byte[] A4, byte[] A5, int log, byte[] arr, int ecrConst, byte[] CustomData, int CustomDataLn);

    [DllImport("DllNative.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int ExtractResponse(byte[] InBuf, int inLen, byte[] outBfr, int ecrType, byte[] ECR_No,
        byte[] ECR_Recpt_No, byte[] Trans_Amt, int verifyEcrNo, byte[] Msg_ID, int log);

    /// <summary>
    /// Latin1 maps each char below 0x100 to one byte, so 0x80 in a frame stays a single byte.
    /// </summary>
    static byte[] B(string s) => Encoding.Latin1.GetBytes(s);

    static int Build(string msgId, string ecrNo, string rcpt, string amount, byte[] arr)
    {
        // Only the four fields under test vary; the extra fields are fixed as E, null, space, 0x11
        // and null, and 0x8021 gives the two header bytes after STX.
        return BuildReqMsg(B(msgId), B(ecrNo), B(rcpt), B(amount), B("E"), null, B(" "), new byte[] { 0x11 }, null, 0, arr, 0x8021, null, 0);
    }

    [Fact]
    public void BuildReqMsgNamesTheFieldThatFailsValidation()
    {
        byte[] arr = new byte[4096];
        // Each case spoils one field: lowercase letters in the ID, a letter in the ECR number, a
        // dash in the receipt number or a decimal point in the amount.
        Assert.Equal(0xF01, Build("Pur", "123", "1", "100", arr));
        Assert.Equal(0xF02, Build("PUR", "12A", "1", "100", arr));
        Assert.Equal(0xF03, Build("PUR", "123", "1-", "100", arr));
        Assert.Equal(0xF04, Build("PUR", "123", "1", "1.00", arr));
    }

    [Fact]
    public void BuildReqMsgPadsTheFieldsAndEndsWithEtxAndLrc()
    {
        byte[] arr = new byte[4096];
        int n = Build("PUR", "7", "42", "1000", arr);
        // 0038 counts the 38 characters up to ETX: ECR number zero-padded to 3, receipt to 10,
        // amount to 12, then each extra field as a two-digit length and its bytes, 00 for a null
        // one.
        Assert.Equal("\u0002\u0080\u0021PUR0038" + "007" + "0000000042" + "000000001000" + "01E" + "00" + "01 " + "01\u0011" + "00" + "\u0003",
            Encoding.Latin1.GetString(arr, 0, n - 1));
        byte lrc = 0;
        // The LRC is the XOR of every byte after STX up to and including ETX; BuildReqMsg returns
        // the frame length including it.
        for (int i = 1; i < n - 1; i++)
            lrc ^= arr[i];
        Assert.Equal(lrc, arr[n - 1]);
    }

    [Fact]
    public void ExtractResponseRefusesWhatIsNotTheRequestsResponse()
    {
        byte[] rsp = B("\u0006\u0002\u0080\u0021RSP0025" + "1230123456789000000001000" + "\u0003\u0000");
        byte[] outBfr = new byte[100];
        int Extract(int inLen, int verify, string amount) =>
            ExtractResponse(rsp, inLen, outBfr, 7, B("123"), B("123456789"), B(amount), verify, B("PUR"), 0);

        // A full match returns 27 and puts the data length 25 in the first two bytes of outBfr. A
        // different amount with verification on, a frame cut to 20 bytes, or a frame without the
        // 0x80 header each give 0.
        Assert.Equal(27, Extract(rsp.Length, 1, "1000"));
        Assert.Equal(new byte[] { 0, 25 }, outBfr[0..2]);
        Assert.Equal(0, Extract(rsp.Length, 1, "1001"));
        Assert.Equal(0, Extract(20, 0, "1000"));
        Assert.Equal(0, ExtractResponse(B("\u0002MSG\u0011" + new string(' ', 30) + "\u0003"), 36, outBfr, 7, null, null, null, 0, null, 0));
        // Index 8 falls inside the length field 0025, making it non-numeric.
        rsp[8] = (byte)'X';
        Assert.Equal(0, Extract(rsp.Length, 0, "1000"));
    }
}
