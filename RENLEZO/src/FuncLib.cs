/*
 * Provides stateless byte-buffer helpers for the register. They copy and fill ranges, convert
 * between packed hex or BCD nibbles and ASCII characters, compute XOR checksums, test character
 * classes, and format amounts, counts and timestamps. Most methods take a buffer plus explicit
 * start offsets and lengths and write in place, so callers own and size the arrays and no method
 * checks bounds. Higher routines are built from lower ones: AddAmt unpacks with BfAscii, measures
 * with StrLn and repacks with AscHex, and the terminal-ID routines feed three-digit groups through
 * Get2DigitBase36No. SavExcp is the only method that touches anything outside its arguments,
 * appending to a dated file beside the executing assembly.
 */
using System;

namespace RENLEZO
{
public class FuncLib
{
    /// <summary>
    /// Copies len bytes forward, one at a time, from src starting at pos2 to dest starting at pos1;
    /// a len of zero or less copies nothing.
    /// </summary>
    public void MoveIt(byte[] dest, byte[] src, int pos1, int pos2, int len)
    {
        for (int i = 0; i < len; ++i)
            dest[pos1++] = src[pos2++];
    }
    /// <summary>
    /// Packs len ASCII hex characters into bytes, high nibble first. If any of the first len
    /// characters is outside 0-9, A-F and a-f, the method returns before writing anything, leaving
    /// hex untouched.
    /// </summary>
    public void AscHex(byte[] hex, byte[] pAscii, int pos1, int pos2, int len)
    {
        byte var = 0;
        byte var2 = 0;
        for (int i = pos2, j = 0; j < len;j++)
        {
            if (pAscii[i] < 48 || pAscii[i] > 57)
                if (pAscii[i] < 65 || pAscii[i] > 70)
                    if (pAscii[i] < 97 || pAscii[i] > 102)
                        return;
            i += 1;
        }
        for (int j = pos2, i= 0; i < len; i += 2)
        {
            if (pAscii[j] >= 48 && pAscii[j] <= 57)
            {
                var = (byte)(pAscii[j] << 4 & 0xf0);
            }
            else if ((pAscii[j] >= 65 && pAscii[j] <= 70) || (pAscii[j] >= 97 && pAscii[j] <= 102))
            {
                // Letters use the low nibble of the character plus 9: 'A' is 65, and 65+9=74=0x4A;
                // 'a' is 97, and 97+9=106=0x6A. Both keep nibble A, so upper and lower case give
                // 10.
                var = (byte)(((pAscii[j] + 9) << 4) & 0xf0);
            }
            if (i + 1 < len && pAscii[j + 1] >= 48 && pAscii[j + 1] <= 57)
            {
                var2 = (byte)(((byte)pAscii[j + 1]) & 0xf);
            }
            else if (i + 1 < len && ((pAscii[j + 1] >= 65 && pAscii[j + 1] <= 70) || (pAscii[j + 1] >= 97 && pAscii[j + 1] <= 102)))
            {
                var2 = (byte)((pAscii[j + 1] + 9) & 0xf);
            }
            hex[pos1 ++] = (byte)(var | var2);
            j += 2;
        }
        // For an odd len the final byte keeps the high nibble from the last character and has its
        // low nibble forced to F, so "123" packs to 0x12 0x3F.
        if (len % 2 > 0)
            hex[pos1 - 1] |= 0xf;
    }
    public void ChrIt(byte[] buf, byte pbyte, int pos, int len)
    {
        for (int i = 0; i < len; ++i)
            buf[pos++] = pbyte;
    }
    /// <summary>
    /// Unpacks len bytes from bufHex at pos2 into 2*len uppercase hex characters at bufAscii pos1,
    /// high nibble first. Nibbles 10-15 add 55 to reach 'A'-'F', so 0x3C becomes '3','C'.
    /// </summary>
    public void BfAscii(byte[] bufAscii, byte[] bufHex, int pos1, int pos2, int len)
    {
        for (int i = pos2, j = 0; j < len; ++j)
        {
            byte hnib = (byte)((bufHex[i] & 0xF0) >> 4),lnib = (byte)((bufHex[i] &0x0F));
            if (hnib >= 0 && hnib <= 9) hnib += 48; else if (hnib >= 10 && hnib <= 15) hnib += 55;
            if (lnib >= 0 && lnib <= 9) lnib += 48; else if (lnib >= 10 && lnib <= 15) lnib += 55;
            bufAscii[pos1 ++] = hnib;
            bufAscii[pos1++] = lnib;
            i += 1;
        }
    }
    /// <summary>
    /// XORs len bytes starting at pos. An empty range returns 0, and XORing the same range together
    /// with its LRC gives 0.
    /// </summary>
    public byte CalcLRC(byte[] buf, int pos, int len)
    {
        byte result = 0;
        for (int i = 0; i < len; ++i)
            result ^= buf[pos++];
        return result;
    }
    public void ClrIt(byte[] buf, int pos, int len)
    {
        for (int i = 0; i < len; ++i)
            buf[pos++] = 0;
    }
    /// <summary>
    /// Counts bytes from pos up to the first zero byte, capped at maxlen. For example
    /// "12" followed by a zero with maxlen 5 gives 2.
    /// </summary>
    public int StrLn(byte[] buf, int pos, int maxlen)
    {
        int j = maxlen;
        for (int i=0; i < maxlen; ++i)
        {
                if (buf[pos] == 0)
                {
                    j = i;
                    break;
                }
            pos += 1;
        }
        return j;
    }
    /// <summary>
    /// Adds two packed BCD amounts. Both are unpacked to ASCII digits and added from the rightmost
    /// digit with carry, and the ASCII sum is repacked into result at pos3. The return value is the
    /// final carry, 1 when the sum did not fit in the width.
    /// </summary>
    public int AddAmt(byte[] amt1, byte[] amt2, int pos1, int pos2, int len1, int len2, byte[] result, int pos3)
    {
        byte[] ascAmt1 = new byte[len1 * 2];
        byte[] ascAmt2 = new byte[len2 * 2];
        // temp starts zero-filled, so StrLn at the end stops right after the summed digits.
        byte[] temp = new byte[20];
        int j;
        int k;
        int len;
        BfAscii(ascAmt1, amt1, 0, pos1, len1);
        BfAscii(ascAmt2, amt2, 0, pos2, len2);
        j = StrLn(ascAmt1, 0, (len1 * 2));
        k = StrLn(ascAmt2, 0, (len2 * 2));
        // The width is the longer unpacked length and digits line up from the right, the shorter
        // amount counting as zeros on its left.
        len = j >= k ? j : k;
        int var = 0;
        for (int i = len - 1; i > -1; --i)
        {
            int i1 = i - len + j, i2 = i - len + k;
            temp[i] = (byte)((i1 < 0 ? 0 : ascAmt1[i1] - 48) + (i2 < 0 ? 0 : ascAmt2[i2] - 48) + var);
            if (temp[i] > 9)
            {
                var = 1;
                // A column sum above 9 drops 10 and carries 1: 7+8 gives 15, stored as '5' with 1
                // added to the next digit on the left.
                temp[i] = (byte)((temp[i] - 9) - 1);
            }
            else var = 0;
            temp[i] += 48;
        }
        // Repacking reads at most 12 digits, so result receives up to 6 bytes at pos3.
        AscHex(result, temp, pos3, 0, StrLn(temp, 0, 12));
        return var;
    }
    /// <summary>
    /// Compares byte ranges the way memcmp does. It returns -1 or 1 at the first differing byte, by
    /// unsigned value, and 0 when all len bytes match or len is zero.
    /// </summary>
    public int CmpBuf(byte[] buf1, byte[] buf2, int pos1, int pos2, int len)
    {
        int result = 0;
        for (int j = 0; j < len; ++j)
        {
            if (buf1[pos1] != buf2[pos2])
            {
                result = buf1[pos1] <= buf2[pos2] ? -1 : 1;
                break;
            }
            pos1 ++;
            pos2 ++;
        }
        return result;
    }
    public int Compar(byte buf1, byte buf2)
    {
        int result = 0;
        if (buf1 != buf2)
        {
            result = buf1 <= buf2 ? -1 : 1;
        }
        return result;
    }
    /// <summary>
    /// Turns leading '0' characters into spaces and stops at the first other byte or after maxlen,
    /// so "00120" becomes "  120".
    /// </summary>
    public void LeadSpace(byte[] buf, int pos, int maxlen)
    {
        for (int i = 0; i < maxlen; ++i, ++pos)
        {
            if (buf[pos] == '0')
                buf[pos] = (byte)' ';
            else break;
        }
    }
    /// <summary>
    /// Copies from index 0 until the first StopChar or maxlen bytes. Bytes of dest from the stop
    /// position onward are left as they were.
    /// </summary>
    public void MoveTillChar(byte[] dest, byte[] src, int maxlen, byte StopChar)
    {
        for (int i = 0; i < maxlen; ++i)
            if (Compar(src[i], StopChar) == 0) break;
            else 
            dest[i] = src[i];
    }
    /// <summary>
    /// Copies only bytes that are neither 0 nor space, each to the same index. Where src holds 0 or
    /// a space, dest keeps its old byte, so nothing shifts left.
    /// </summary>
    public void MovTrim(byte[] dest, byte[] src, int maxlen)
    {
        for (int i = 0; i < maxlen; ++i)
            if (src[i] != 0 && src[i] != 32)
                dest[i] = src[i];
    }
    /// <summary>
    /// Copies bytes up to the first zero in src, then zeroes dest from there to maxlen, leaving no
    /// stale bytes after the terminator.
    /// </summary>
    public void MoveAscZFill(byte[] dest, byte[] src, int maxlen)
    {
        for (int i = 0; i < maxlen; ++i)
            if (src[i] != 0)
            {
                dest[i] = src[i];
            }
            else {
                while (i < maxlen)
                {
                    dest[i++] = 0;
                }
                return;
            }
    }
    /// <summary>
    /// Unpacks len BCD bytes into buf as ASCII and returns 1 when the digit count found by StrLn is
    /// below minDigits, otherwise 0.
    /// </summary>
    public int MovAmt(byte[] buf, byte[] bcd, int len, int minDigits, int decPtPos)
    {
        BfAscii(buf, bcd, 0, 0, len);
        return (StrLn(buf, 0, len * 2) < minDigits ? 1 : 0);
    }
    /// <summary>
    /// Returns the offset from pos of the first endbyte within maxlen bytes, or maxlen when it is
    /// absent; searching "12 4" for a space gives 2.
    /// </summary>
    public int StrLnChr(byte[] buf, byte endbyte, int pos, int maxlen)
    {
        int j = maxlen;
        for (int i = 0; i < maxlen; ++i)
        {
            if (buf[pos] == endbyte)
            {
                j = i;
                break;
            }
            pos += 1;
        }
        return j;
    }
    /// <summary>
    /// Returns the offset from pos where endbyte1 is immediately followed by endbyte2, or maxlen if
    /// that pair is not found.
    /// </summary>
    public int StrLnChr2(byte[] buf, byte endbyte1, byte endbyte2, int pos, int maxlen)
    {
        int j = maxlen;
        for (int i = 0; i < maxlen; ++i)
        {
            if (buf[pos] == endbyte1 && i + 1 < maxlen && buf[pos + 1] == endbyte2)
            {
                j = i;
                break;
            }
            pos += 1;
        }
        return j;
    }
    public void SpcIt(byte[] buf, int pos, int maxlen)
    {
        for (int i = 0; i < maxlen; ++i)
        {
            buf[pos] = (byte)' ';
            pos ++;
        }
    }
    public void FFIt(byte[] buf, int pos, int maxlen)
    {
        for (int i = 0; i < maxlen; ++i)
        {
            buf[pos] = 0xff;
            pos ++;
        }
    }
    /// <summary>
    /// Unlike SpcIt and FFIt, this always fills from index 0.
    /// </summary>
    public void FillIt(byte[] buf, int maxlen, byte pattern)
    {
        for (int i = 0; i < maxlen; ++i)
            buf[i] = pattern;
    }
    /// <summary>
    /// Unpacks a BCD card number into ASCII digits at bufAscii pos1 and returns 19 minus the number
    /// of digits written.
    /// </summary>
    public int MovPanAsc(byte[] bufAscii, byte[] bufHex, int pos1, int pos2, int len)
    {
        int result = 0;
        // Converts the digit count to a byte count, rounding up: 16 digits give 8 bytes and 19
        // digits give 10.
        int k = len % 2 <= 0 ? len / 2 : ((len + 1) / 2);
        int hexPanLen = k;
        for (int i = pos2, j = 0; j < hexPanLen; j++, i++)
        {
            // Any nibble of 10 or more in those bytes makes the method return 0 before it writes
            // anything.
            if (((bufHex[i] & 0xf0) >> 4) >= 10 || (bufHex[i] & 0xf) >= 10)
                return 0;
        }
        for (int i = pos2, j = 0; j < hexPanLen; j++)
        {
            bufAscii[pos1 ++] = (byte)((((bufHex[i] & 0xf0) >> 4) | 48));
            result += 1;
            if ((bufHex[i] & 0xf) <= 9)
            {
                bufAscii[pos1 ++] = (byte)(((bufHex[i] & 0xf) | 48));
                result += 1;
            }
            i ++;
        }
        return 19 - result;
    }
    /// <summary>
    /// Copies cnt bytes from pos into a new array of size cnt, dropping spaces. Each dropped space
    /// leaves a trailing zero byte, so "1 2" becomes '1','2',0.
    /// </summary>
    public byte[] trim(byte[] num, int pos, int cnt)
    {
        int j = 0;
        byte[] arr = new byte[cnt];
        for (int i = 0; i < cnt; ++i) {
            if (num[pos] != ' ') {
                arr[j++] = num[pos];
            }
            pos++;
        }
        return arr;
    }
    // var tells whether to use "space" in string processing. Internally we use "space" for padding, but externally as delimiter,
    // so if we are processing amounts this will be set to false. Also internally we use 0x1C as delimiter in certain cases (QR data)
    public bool IsNumber(byte[] num, int pos, int cnt, bool var)
    {
        bool result = true;
        int chkcnt = cnt;
        // When var is set, the digit check stops at the first space (32) or 0x1C (28), whichever
        // comes first, so "123 ABC" counts as a number.
        if (var)
        {
            chkcnt = StrLnChr(num, 32, pos, cnt);
            int k = StrLnChr(num, 28, pos, cnt);
            if (k < chkcnt) // 1C check
                chkcnt = k;
        }
        // An empty range, or a delimiter right at pos, returns true.
        for (int i=0; i < chkcnt; i++)
        {
            if (num[pos] < 48 || num[pos] > 57)
            {
                result = false;
                break;
            }
            pos ++;
        }
        return result;
    }
    /// <summary>
    /// Maps each byte to the char with the same code, so bytes above 127 become Latin-1 code
    /// points; a len of 0 means the whole array.
    /// </summary>
    public string ByteArrToString(byte[] Input, int len)
    {
        string result = "";
        if (len == 0) len = Input.Length;
        for (int i=0; i < len; ++i)
        {
            result += ((char)(Input[i])).ToString();
        }
        return result;
    }
    /// <summary>
    /// Keeps only the low 8 bits of each char, which reverses ByteArrToString for codes up to 255.
    /// </summary>
    public byte[] StringToByteArr(string str)
    {
        byte[] result = new byte[str.Length];
        for (int i = 0; i < str.Length; ++i)
            result[i] = (byte)str[i];
        return result;
    }
    /// <summary>
    /// Uses the same nibble-to-uppercase-hex mapping as BfAscii, but returns a new array of
    /// 2*inputLen characters starting at index 0.
    /// </summary>
    public byte[] HexToAscString(byte[] arr, int inputLen) {
        byte[] result = new byte[inputLen * 2];
        int i = 0;
        int k = 0;
        for (; i < inputLen; ++i)
        {
            if (((arr[i] >> 4) >= 0) && (arr[i] >> 4) <= 9)
            {
                result[k++] = (byte)(((arr[i] >> 4) + 48));
            }
            else if (((arr[i] >> 4) >= 10) && (arr[i] >> 4) <= 15)
            {
                result[k++] = (byte)(((arr[i] >> 4) + 55));
            }
            if (((arr[i] & 0xf) >= 0) && ((arr[i] & 0xf) <= 9))
            {
                result[k++] = (byte)((arr[i] & 0xf) + 48);
            }
            else if (((arr[i] & 0xf) >= 10) && ((arr[i] & 0xf) <= 15))
            {
                result[k++] = (byte)((arr[i] & 0xf) + 55);
            }
        }
        return result;
    }
    /// <summary>
    /// Builds the same characters as HexToAscString and returns them as an ASCII string, so 0xAB
    /// 0x01 gives "AB01".
    /// </summary>
    public string HexToAscString2(byte[] arr, int inputLen)
    {
        byte[] result = new byte[inputLen * 2];
        int i = 0;
        int k = 0;
        for (; i < inputLen; ++i)
        {
            if (((arr[i] >> 4) >= 0) && (arr[i] >> 4) <= 9)
            {
                result[k++] = (byte)(((arr[i] >> 4) + 48));
            }
            else if (((arr[i] >> 4) >= 10) && (arr[i] >> 4) <= 15)
            {
                result[k++] = (byte)(((arr[i] >> 4) + 55));
            }
            if (((arr[i] & 0xf) >= 0) && ((arr[i] & 0xf) <= 9))
            {
                result[k++] = (byte)((arr[i] & 0xf) + 48);
            }
            else if (((arr[i] & 0xf) >= 10) && ((arr[i] & 0xf) <= 15))
            {
                result[k++] = (byte)((arr[i] & 0xf) + 55);
            }
        }
        return System.Text.Encoding.ASCII.GetString(result);
    }
    /// <summary>
    /// Checks every byte without stopping early and returns false if any is outside 0-9, A-F and
    /// a-f; an inputLen of 0 returns true.
    /// </summary>
    public bool checkHex(byte[] arr,int inputLen) { 
        bool ret = true;
        for(int i=0; i < inputLen; ++i)
        {
            if (arr[i] < 48 || arr[i] > 57) {
                if (arr[i] < 65 || arr[i] > 70) {
                    if(arr[i]<97 || arr[i] > 102) {
                        ret = false;
                    }
                }
            }
        }
        return ret;
    }
    public bool checkNum(byte[] arr, int inputLen)
    {
        bool ret = true;
        for (int i = 0; i < inputLen; ++i)    
        {
            if (arr[i] < 48 || arr[i] > 57)
            {
                ret = false;
            }
        }
        return ret;
    }
    /// <summary>
    /// Accepts digits and uppercase A-Z only; lowercase letters make it return false.
    /// </summary>
    public bool checkAlphaNum(byte[] arr, int inputLen)
    {
        bool ret = true;
        for (int i = 0; i < inputLen; ++i)
        {
            if (arr[i] < 48 || arr[i] > 57)
            {
                if (arr[i] < 65 || arr[i] > 90)
                {
                    ret = false;
                }
            }
        }
        return ret;
    }
    public bool checkAlphaNumSpace(byte[] arr, int inputLen)
    {
        bool ret = true;
        for (int i = 0; i < inputLen; ++i)
        {
            if (arr[i] < 48 || arr[i] > 57)
            {
                if (arr[i] < 65 || arr[i] > 90)
                {
                    if(arr[i] < 97 || arr[i] > 122)
                    {
                        if(arr[i] != ' ')
                        ret = false;
                    }
                }
            }
        }
        return ret;
    }
    /// <summary>
    /// Reads three ASCII digits as a number from 0 to 999 and writes it as two base-36 characters.
    /// "123" gives 123/36=3 and 123%36=15, which is "3F". Since 999/36 is 27, the first character
    /// never goes past 'R'.
    /// </summary>
    public byte[] Get2DigitBase36No(byte[] arr)
    {
        byte[] b36digits = new byte[] { (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F', (byte)'G', (byte)'H', (byte)'I', (byte)'J', (byte)'K', (byte)'L', (byte)'M', (byte)'N', (byte)'O', (byte)'P', (byte)'Q', (byte)'R', (byte)'S', (byte)'T', (byte)'U', (byte)'V', (byte)'W', (byte)'X', (byte)'Y', (byte)'Z' };
        int p = 0;
        byte[] fac = new byte[] { 100, 10, 1 };
        byte[] op = new byte[2];
        for (int i = 0; i < 3; ++i)
        {
            // Masking with 0xf turns an ASCII digit into its value, so '7' (0x37) gives 7.
            p += fac[i] * (arr[i] & 0xf);
        }
        op[0] = b36digits[(p / 36)];
        op[1] = b36digits[p % 36];
        return op;
    }
    /// <summary>
    /// Computes 36*a+b from two base-36 characters ('0'-'9', 'A'-'Z') and splits the result into
    /// three decimal digit values, not ASCII characters. "34" gives 3*36+4=112, which becomes 1,1,2,
    /// and "3F" gives 3*36+15=123.
    /// </summary>
    public byte[] GetActNoFromBase36No(byte[] arr)
    {
        int k = 0;
        int[] fac = new int[] { 36, 1 };
        byte[] op = new byte[3];
        for (int i = 0; i < 2; ++i)
        {
            k += fac[i] * (arr[i] <= '9' ? arr[i] - '0' : arr[i] - 'A' + 10);
        }
        op[0] = (byte)(k / 100);
        op[1] = (byte)((k % 100) / 10);
        op[2] = (byte)(k % 10);
        return op;
    }
    /// <summary>
    /// Rotates a copy of arr by one place on each of ShiftPos passes. With Rght equal to 1 each
    /// byte moves to the next index and the last wraps to index 0; otherwise the rotation is to the
    /// left. For example, 1,2,3 rotated right once gives 3,1,2.
    /// </summary>
    public byte[] ShiftByteArr(byte[] arr, byte arrLen, byte ShiftPos, byte Rght)
    {
        byte[] temp = new byte[arrLen];
        byte[] width;
        width = new byte[arrLen];
        MoveIt(width, arr, 0, 0, (byte)arrLen);
        for (byte i = 0; i < ShiftPos; ++i)
        {
            MoveIt(temp, width, 0, 0, (byte)arrLen);
            ChrIt(width, 0, 0, (byte)arrLen);
            if (Rght == 1)
            {
                MoveIt(width, temp, 1, 0, (byte)(arrLen - 1));
                width[0] = temp[arrLen - 1];
            }
            else
            {
                MoveIt(width, temp, 0, 1, (byte)(arrLen - 1));
                width[arrLen - 1] = temp[0];
            }
        }
        return width;
    }
    /// <summary>
    /// Appends arr to a file named from the current year, month and day (yyyyMMdd.dat), inside a
    /// folder with the same name under Excplogs next to the executing assembly. The folders and the
    /// file are created on first use.
    /// </summary>
    public void SavExcp(string arr)
    {
        string s1, s2, s3, fn;
        DateTime dt = DateTime.Now;
        s1 = dt.Year.ToString();
        s2 = dt.Month.ToString().PadLeft(2, '0');
        s3 = dt.Day.ToString().PadLeft(2, '0');
        fn = s1 + s2 + s3 + ".dat";
        if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Excplogs\\"))
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Excplogs\\");
        }
        string dbp = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Excplogs\\" + dt.Year.ToString() + dt.Month.ToString().PadLeft(2, '0') + dt.Day.ToString().PadLeft(2, '0');
        if (!(System.IO.Directory.Exists(dbp)))
        {
            System.IO.Directory.CreateDirectory(dbp);
        }
        if (System.IO.File.Exists(dbp + "\\" + fn))
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.Open(dbp + "\\" + fn, System.IO.FileMode.Append));
            // BinaryWriter.Write(string) writes a 7-bit-encoded length prefix and then the UTF-8
            // bytes, so the file is a series of length-prefixed records rather than plain text.
            bw.Write(arr);
            bw.Close();
        }
        else
        {
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.Open(dbp + "\\" + fn, System.IO.FileMode.CreateNew));
            bw.Write(arr);
            bw.Close();
        }
    }
    /// <summary>
    /// Builds 8 characters from the first 12 ASCII digits of SerialNo, turning each group of three
    /// into two base-36 characters.
    /// </summary>
    public byte[] GetAucTid(byte[] SerialNo)
    {
        byte[] temp = new byte[3];
        byte[] arr1 = new byte[2];
        byte[] res = new byte[8];
        for (int i = 0; i < 4; ++i)
        {
            MoveIt(temp, SerialNo, 0, i * 3, 3);
            arr1 = Get2DigitBase36No(temp);
            MoveIt(res, arr1, i * 2, 0, 2);
        }
        return res;
    }
    /// <summary>
    /// Packs a binary value into BCD nibbles: 123 becomes 0x0123 and 4567 becomes 0x4567. Values
    /// above 9999 return BCD 9999, 0x9999.
    /// </summary>
    public short BinBcdW(short uwBIN)
    {
        short res;
        if (uwBIN <= 999)
        {
            byte[] arr = new byte[3];
            arr[0] = (byte)((uint)uwBIN / 100);
            arr[1] = (byte)(((uint)uwBIN % 100) / 10);
            arr[2] = (byte)((uint)uwBIN % 10);
            res = (short)((arr[0] << 8) | (arr[1] << 4) | arr[2]);
        }
        else if (uwBIN <= 9999)
        {
            byte[] arr = new byte[4];
            arr[0] = (byte)(uwBIN / 1000);
            arr[1] = (byte)(((uwBIN % 1000) / 100));
            arr[2] = (byte)(((uwBIN % 1000) % 100) / 10);
            arr[3] = (byte)(((uwBIN % 1000) % 100) % 10);
            res = (short)((arr[0] << 12) | (arr[1] << 8) | (arr[2] << 4) | arr[3]);
        }
        else
        {
            res = unchecked((short)0x9999);
        }
        return res;
    }
    /// <summary>
    /// Takes the last 12 characters of serialno, which must all be digits, and converts them three
    /// at a time into 8 base-36 characters; "000000000999" gives "000000RR". Shorter input or any
    /// non-digit returns an empty string.
    /// </summary>
    public string GetBase36TidFromSerNo(string serialno)
    {
        string retstr = "";
        if (serialno.Length < 12) return retstr;
        string sernum;
        if(serialno.Length == 12)
        {
            sernum = serialno;
        }
        else
        {
            sernum = serialno.Substring((serialno.Length - 12));
        }
        byte[] ser = System.Text.Encoding.ASCII.GetBytes(sernum);
        if (!(checkNum(ser, ser.Length))) return retstr; 
        byte[] temp = new byte[3];
        byte[] arr1;
        arr1 = new byte[2];
        for (int i = 0; i < 12; i += 3)
        {
            MoveIt(temp, ser, 0, i, 3);
            arr1 = Get2DigitBase36No(temp);
            retstr += System.Text.Encoding.ASCII.GetString(arr1);
        }
        return retstr;
    }
    /// <summary>
    /// Parses two hex characters into one byte through AscHex, so "3F" gives 0x3F. Invalid
    /// characters leave the zero-initialised result, which returns 0.
    /// </summary>
    public byte GetByteFrom2CharString(string inp)
    {
        byte[] arr = System.Text.Encoding.ASCII.GetBytes(inp);
        byte[] res = new byte[1];
        AscHex(res, arr, 0, 0, 2);
        return res[0];
    }
    /// <summary>
    /// Builds a 16-byte array by interleaving bytes of ser (indexes 2-7) and rnd (indexes 0-3) with
    /// XORs of pairs of them. ser needs at least 8 bytes and rnd at least 4.
    /// </summary>
    public byte[] GetKey(byte[] ser,byte[] rnd)
    {
        byte[] key = new byte[]{ser[6], ser[4], ser[2], rnd[3], (byte)(ser[2] ^ rnd[3]), (byte)(ser[3] ^ rnd[3]),
                                (byte)(ser[6] ^ rnd[1]), rnd[1], rnd[0], (byte)(ser[4] ^ rnd[2]), (byte)(ser[5] ^ rnd[2]),
                                (byte)(ser[7] ^ rnd[0]), rnd[2], ser[7], ser[3], ser[5]};
        return key;
    }
    /// <summary>
    /// Packs a value from 0 to 99 into one BCD byte, so 45 becomes 0x45; 100 and above return 0.
    /// </summary>
    public byte BinBcdB(byte ubBIN)
    {
        if (ubBIN < 100)
        {
            return (byte)(((byte)(ubBIN / 10) << 4) | ((byte)(ubBIN % 10)));
        }
        return 0;
    }
    /// <summary>
    /// Splits an int into four big-endian bytes, so 0x01020304 gives 1,2,3,4.
    /// </summary>
    public byte[] Int2ByteArr(int ii)
    {
        int j = 4;
        byte[] num = new byte[j];
        for (int i = 0; i < j; ++i)
            num[i] = (byte)((ii >> ((j - 1 - i) * 8)) & 0xff);
        return num;
    }
    /// <summary>
    /// Returns a new array with ASCII a-z lowered by 32 to A-Z; all other bytes are copied
    /// unchanged.
    /// </summary>
    public byte[] ToUpperCase(byte[] b)
    {
        byte[] bbb = new byte[b.Length];
        for(int i = 0; i < b.Length; ++i)
        {
            bbb[i] = b[i];
            if(b[i] >= 97 && b[i] <= 122)
            {
                bbb[i] -= 32;
            }
        }
        return bbb;
    }
    public byte[] ReverseBuf(byte[] b)
    {
        byte[] a = new byte[b.Length];
        for (int i = b.Length - 1, j = 0; i >= 0; --i, ++j)
        {
            a[j] = b[i];
        }
        return a;
    }
    /// <summary>
    /// Treats the trimmed digits as minor units with two decimal places: "0012345" becomes "123.45"
    /// and "5" becomes "0.05". All zeros or an empty string give "0.00", and any non-digit returns
    /// "NOT NUMBER".
    /// </summary>
    public string FormatAmount(string amtStr)
    {
        string retstr;
        byte[] barr;
        barr = System.Text.Encoding.ASCII.GetBytes(amtStr.Trim());
        if(!(checkNum(barr,barr.Length)))
        {
            return "NOT NUMBER";
        }
        int pos = 0;
        
        for(;pos < barr.Length; ++pos)
        {
            if (barr[pos] != '0') break;
        }
        int Amnt_Len = barr.Length - pos;

        retstr = System.Text.Encoding.ASCII.GetString(barr, pos, barr.Length - pos);
        
        if(Amnt_Len <= 0)
        {
            return "0.00";
        }
        if (Amnt_Len == 1)
        {
            return "0.0" + retstr.Substring(0, 1);
        }
        if (Amnt_Len == 2)
        {
            return "0." + retstr.Substring(0, 2);
        }
        {
            return retstr.Substring(0, Amnt_Len - 2) + "." + retstr.Substring(Amnt_Len - 2, 2); 
        }
    }
    /// <summary>
    /// Input string has numeral characters 0-9, output string has numeral characters ٠-٩
    /// </summary>
    public string ConvertToEasternArabicNumerals(string input)
    {
        System.Text.Decoder utf8Decoder = new System.Text.UTF8Encoding().GetDecoder();
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        char[] charsRead = new char[1];
        byte[] utf8Bytes = new byte[] { 0xD9, 0xA0 };
        foreach (var c in input.ToCharArray())
        {
            if (char.IsDigit(c))
            {
                // char.IsDigit and GetNumericValue accept any Unicode decimal digit, and the value
                // 0-9 is added to the second UTF-8 byte; '7' gives 0xA7.
                utf8Bytes[1] = Convert.ToByte(0xA0 + char.GetNumericValue(c));
                utf8Decoder.GetChars(utf8Bytes, 0, 2, charsRead, 0);
                sb.Append(charsRead[0]);
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
    /// <summary>
    /// Strips leading zeros from a trimmed digit string, so "00042" becomes "42" and "000" becomes
    /// "0". Non-digits return "NOT NUMBER".
    /// </summary>
    public string FormatCount(string cntStr)
    {
        string retstr;
        byte[] barr;
        barr = System.Text.Encoding.ASCII.GetBytes(cntStr.Trim());
        if (!(checkNum(barr, barr.Length)))
        {
            return "NOT NUMBER";
        }
        int pos = 0;

        for (; pos < barr.Length; ++pos)
        {
            if (barr[pos] != '0') break;
        }

        retstr = System.Text.Encoding.ASCII.GetString(barr, pos, barr.Length - pos);

        if (retstr == "") retstr = "0";

        return retstr;
        
    }
    /// <summary>
    /// Reads characters 0-3, 4-5 and 6-7 as year-month-day and 8-13 as hour:minute:second, with two
    /// spaces between date and time. Input shorter than 14 characters throws
    /// ArgumentOutOfRangeException from Substring.
    /// </summary>
    public string ToYYYY_MM_DD_hh_mm_ss(string dttm)
    {
        return dttm.Substring(0,4)+"-"+dttm.Substring(4,2)+"-" + dttm.Substring(6, 2) + "  " + dttm.Substring(8, 2) + ":" + dttm.Substring(10, 2) + ":" + dttm.Substring(12, 2);
    }
}
}
