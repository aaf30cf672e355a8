using System.Text;
using dotNET_ECRLIB;
using Xunit;

[Collection("Terminal")]
public class ValidationTests
{
    static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

    static int StartSend(string amount)
    {
        ECRLIB ecr = ECRLIB.GetInstance();
        ecr.SetComms(0, "127.0.0.2");
        return ecr.Start_Send(B("PUR"), B("123"), B("0123456789"), B(amount), B("E"), B(" "), B(" "), new byte[] { 0x11 }, B(" "),
            0, 0, new byte[20000], 0x8021, new byte[1], 0);
    }

    [Fact]
    public void RequestIsValidatedBeforeAnyConnection()
    {
        Assert.Equal(0xF0, StartSend("12.50"));
        Assert.Equal(0x01, StartSend("1250"));
    }
}
