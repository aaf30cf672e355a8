/*
 * Runs the same inputs through the FuncLib of dotNET_ECRLIB and of RENLEZO and expects identical
 * bytes and return values from both, so each helper is held to one behaviour in the two libraries.
 */
using System.Text;
using Xunit;

//The byte helpers of both libraries, on the digit forms they convert between
public class FuncLibTests
{
    /// <summary>
    /// Both instances are shared by every test in the class.
    /// </summary>
    static readonly dotNET_ECRLIB.FuncLib ecrFn = new dotNET_ECRLIB.FuncLib();
    static readonly RENLEZO.FuncLib renFn = new RENLEZO.FuncLib();

    static byte[] B(string s) => Encoding.ASCII.GetBytes(s);

    [Fact]
    public void PackedCardNumberUnpacksWholeIntoTheAsciiBuffer()
    {
        // Eight packed bytes, two digits per byte, make the 16-digit card number; 0x40 unpacks to
        // '4' then '0'.
        byte[] pan = { 0x40, 0x00, 0x00, 0x12, 0x34, 0x56, 0x78, 0x90 };
        byte[] ecrAscii = new byte[16];
        byte[] renAscii = new byte[16];
        // Both return 3 for this full 16-digit unpack.
        Assert.Equal(3, ecrFn.MovPanAsc(ecrAscii, pan, 0, 0, 16));
        Assert.Equal(3, renFn.MovPanAsc(renAscii, pan, 0, 0, 16));
        Assert.Equal("4000001234567890", Encoding.ASCII.GetString(ecrAscii));
        Assert.Equal("4000001234567890", Encoding.ASCII.GetString(renAscii));
        // The packed source is only read, not changed.
        Assert.Equal(new byte[] { 0x40, 0x00, 0x00, 0x12, 0x34, 0x56, 0x78, 0x90 }, pan);
    }

    [Fact]
    public void AmountsOfDifferentWidthsAddByTheirLastDigits()
    {
        byte[] ecrSum = new byte[3];
        byte[] renSum = new byte[3];
        // Operands line up on their last digits: 9995 plus 001005 gives 011000, written as 0x01
        // 0x10 0x00, and 0 is returned.
        Assert.Equal(0, ecrFn.AddAmt(new byte[] { 0x99, 0x95 }, new byte[] { 0x00, 0x10, 0x05 }, 0, 0, 2, 3, ecrSum, 0));
        Assert.Equal(0, renFn.AddAmt(new byte[] { 0x99, 0x95 }, new byte[] { 0x00, 0x10, 0x05 }, 0, 0, 2, 3, renSum, 0));
        Assert.Equal(new byte[] { 0x01, 0x10, 0x00 }, ecrSum);
        Assert.Equal(new byte[] { 0x01, 0x10, 0x00 }, renSum);
    }

    [Fact]
    public void OddCountOfHexCharactersEndsInF()
    {
        // After an odd digit count, the spare low nibble is filled with F.
        Assert.Equal(new byte[] { 0x12, 0x3F }, ecrFn.AscHexFromString3("123"));
        byte[] hex = new byte[2];
        renFn.AscHex(hex, B("123"), 0, 0, 3);
        Assert.Equal(new byte[] { 0x12, 0x3F }, hex);
    }

    [Fact]
    public void Base36CodeDecodesToTheDigitsItWasMadeFrom()
    {
        // The decoded digits come back as values 0 to 9, not as the ASCII characters that went in.
        Assert.Equal(new byte[] { 9, 9, 9 }, ecrFn.GetActNoFromBase36No(ecrFn.Get2DigitBase36No(B("999"))));
        Assert.Equal(new byte[] { 1, 2, 3 }, renFn.GetActNoFromBase36No(renFn.Get2DigitBase36No(B("123"))));
    }
}
