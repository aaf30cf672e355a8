/*
 * Stateless helpers for fixed-length byte buffers: copying, filling and trimming ranges,
 * converting between ASCII hex text and packed nibble (BCD) bytes, adding and formatting BCD
 * amounts, checking digit, hex and masked-PAN fields, and packing 12-digit serial numbers into 8
 * base-36 characters. The class has no fields; most methods work on arrays the caller passes, with
 * explicit start offsets and lengths, and either write in place or return a new array.
 * Higher-level methods are built from the primitives here: AddAmt chains BfAscii, StrLn and
 * AscHex; GetAucTid and GetBase36TidFromSerNo call Get2DigitBase36No once per 3-digit group; the
 * offset memcmp goes through subBytes. Offsets and lengths are not range-checked, so going past an
 * array end throws IndexOutOfRangeException.
 */
using System;
using System.IO;
namespace dotNET_ECRLIB
{
     /// <summary>
     /// Holds no state, so every instance gives the same results and callers can create one
     /// wherever it is needed.
     /// </summary>
     public class FuncLib
     {
         public FuncLib()
         {}
         /// <summary>
         /// Copies len bytes from src starting at pos2 into dest starting at pos1, one byte at a
         /// time in ascending order; len of zero or less copies nothing.
         /// </summary>
         public void MoveIt(byte[] dest, byte[] src, int pos1, int pos2, int len)
         {
             int    i;

             for (i = 0; i < len; i++)
             {
                 dest[pos1++] = src[pos2++];
             }
         }
         public void MoveIt(byte[] dest, String srcStr, int destPos, int srcPos, int len)
         {
             // The whole string is encoded first, so srcPos and len index the encoded bytes;
             // characters outside ASCII become '?' under the standard ASCII encoder.
             byte []   src = System.Text.Encoding.ASCII.GetBytes(srcStr);
             int    i;

             for (i = 0; i < len; i++)
             {
                 dest[destPos++] = src[srcPos++];
             }
         }
         /// <summary>
         /// Packs len ASCII hex characters from pAscii[pos2] into (len+1)/2 bytes at hex[pos1], two
         /// characters per byte, first character in the high nibble. Upper and lower case letters
         /// give the same value, so "1f" and "1F" both give 0x1F.
         /// </summary>
         public void AscHex(byte[] hex, byte[] pAscii, int pos1, int pos2, int len)
         {
             int i;
             int pos;
             byte high, low;

             pos = pos2;

             // Validation pass over all len characters; if any one is not a hex digit the method
             // returns before writing anything, leaving hex unchanged.
             for (i = 0; i < len; i++)
             {
                 if ((pAscii[pos] < '0' || pAscii[pos] > '9') &&
                         (pAscii[pos] < 'A' || pAscii[pos] > 'F') &&
                         (pAscii[pos] < 'a' || pAscii[pos] > 'f'))
                 {
                     return;
                 }

                 pos++;
             }
             pos = pos2;
             for (i = 0; i < len; i += 2)
             {
                 if (pAscii[pos] >= '0' && pAscii[pos] <= '9')
                 {
                     // For a digit the character's own low nibble is the value: '7' is 0x37,
                     // shifted left 4 gives 0x370, masked to 0x70.
                     high = (byte)((pAscii[pos] << 4) & 0xF0);
                 }
                 else if ((pAscii[pos] >= 'A' && pAscii[pos] <= 'F') ||
                         (pAscii[pos] >= 'a' && pAscii[pos] <= 'f'))
                 {
                     // Adding 9 maps a letter's low nibble to its value: 'A' (0x41) plus 9 is
                     // 0x4A, shifted and masked gives 0xA0; 'a' (0x61) plus 9 is 0x6A and gives
                     // the same 0xA0.
                     high = (byte)((pAscii[pos] + 9) << 4 & 0xF0);
                 }
                 else
                 {
                     high = 0;
                 }
                 // The i + 1 < len guard stops the low-nibble read at the last character of an
                 // odd-length input, leaving low as zero for that final byte.
                 if (i + 1 < len && pAscii[pos + 1] >= '0' && pAscii[pos + 1] <= '9')
                 {
                     low = (byte)(pAscii[pos + 1] & 0x0F);
                 }
                 else if (i + 1 < len && ((pAscii[pos + 1] >= 'A' && pAscii[pos + 1] <= 'F') ||
                         (pAscii[pos + 1] >= 'a' && pAscii[pos + 1] <= 'f')))
                 {
                     low = (byte)((pAscii[pos + 1] + 9) & 0x0F);
                 }
                 else
                 {
                     low = 0;
                 }
                 hex[pos1++] = (byte)(high  | low);
                 pos += 2;
             }
             // An odd character count leaves an empty low nibble in the last byte, which is filled
             // with 0xF: "123" packs to 0x12, 0x3F.
             if (len % 2 > 0)
             {
                 hex[pos1 - 1] |= 0xf;
             }
         }
         public void ChrIt(byte[] buf, byte pbyte, int pos, int len)
         {
             int i;
             for (i = 0; i < len; i++)
             {
                 buf[pos++] = pbyte;
             }
         }
         /// <summary>
         /// Unpacks len bytes from bufHex[pos2] into 2*len uppercase hex characters at
         /// bufAscii[pos1], high nibble first; 0x3F becomes '3','F'. The reverse of AscHex for even
         /// lengths.
         /// </summary>
         public void BfAscii(byte[] bufAscii, byte[] bufHex, int pos1, int pos2, int len)
         {
             int i;
             int pos;
             byte a, b;
             pos = pos2;

             for (i = 0; i < len; i++)
             {
                 a = (Byte)((bufHex[pos] & 0xF0) >> 4);
                 b = (Byte)(bufHex[pos] & 0x0F);

                 if (a >= 0 && a <= 9)
                 {
                     a += 0x30;
                 }
                 else if (a >= 10 && a <= 15)
                 {
                     // 0x37 moves nibble values 10..15 onto 'A'..'F': 10 + 0x37 = 0x41, which is
                     // 'A'.
                     a += 0x37;
                 }

                 if (b >= 0 && b <= 9)
                 {
                     b += 0x30;
                 }
                 else if (b >= 10 && b <= 15)
                 {
                     b += 0x37;
                 }

                 bufAscii[pos1++] = a;
                 bufAscii[pos1++] = b;

                 pos++;
             }

         }
         /// <summary>
         /// XOR of len bytes from buf[pos]; zero when len is zero. Example: 0x02 ^ 0x31 = 0x33,
         /// then ^ 0x03 = 0x30.
         /// </summary>
         public byte CalcLRC(byte[] buf, int pos, int len)
         {
             int i;
             byte lrc;

             lrc = 0;
             for (i = 0; i < len; i++)
             {
                 lrc ^= buf[pos++];
             }
             return lrc;

         }
         public void ClrIt(byte[] buf, int pos, int len)
         {
             int i;
             for (i = 0; i < len; i++)
             {
                 buf[pos++] = 0;
             }
         }
         /// <summary>
         /// Counts bytes from buf[pos] up to the first zero byte, like a C string length, scanning
         /// at most maxlen bytes; returns maxlen (or the capped length) when no zero is found.
         /// </summary>
         public int StrLn(byte[] buf, int pos, int maxlen)
         {
             int i, len;

             len = maxlen;

             // Caps the scan at the end of the array so a maxlen larger than what is left after
             // pos does not read past buf.
             if (buf.Length - pos < maxlen)
                 len = buf.Length - pos;

             for (i = 0; i < len; i++)
             {
                 if (buf[pos] == 0)
                 {
                     len = i;

                     break;
                 }

                 pos++;
             }

             return len;
         }
         /// <summary>
         /// Adds two packed BCD amounts and writes the packed sum at result[pos3], returning the
         /// carry out of the most significant digit (0 or 1). Each amount is unpacked to ASCII
         /// digits, the digits are added right-aligned, and the sum is repacked. Example:
         /// {0x00,0x15} + {0x00,0x27} gives "0015" and "0027", digit sums 12 (write 2, carry 1)
         /// then 1+2+1 = 4, result {0x00,0x42}, return 0.
         /// </summary>
         public int AddAmt(byte[] amt1, byte[] amt2, int pos1, int pos2, int len1, int len2, byte[] result, int pos3)
         {
             byte[] abuf1, abuf2, dbuf;
             abuf1 = new byte[(len1) * 2];
             abuf2 = new byte[(len2) * 2];
             // dbuf holds one ASCII digit per position, so the longer amount may have at most 10
             // bytes (20 digits).
             dbuf = new byte[20];
             long[] pows ={ 0, 10, 100, 1000, 10000, 100000, 1000000, 
							10000000, 100000000, 1000000000, 10000000000, 
							100000000000, };
             int i;
             int max;
             int carry = 0;

             BfAscii(abuf1, amt1, 0, pos1, len1);
             BfAscii(abuf2, amt2, 0, pos2, len2);

             // BfAscii never writes a zero byte, so these lengths come out as len1*2 and len2*2,
             // the full digit counts.
             pos1 = StrLn(abuf1, 0, len1 * 2);
             pos2 = StrLn(abuf2, 0, len2 * 2);

             // The sum has as many digits as the longer operand; a carry out of the top digit is
             // not stored but returned.
             max = (pos1 < pos2) ? pos2 : pos1;

             for (i = max - 1; i > -1; i--)
             {
                 // Index shift right-aligns the shorter operand: with max 6 and pos1 4, position 5
                 // reads abuf1[3]; positions where i1 falls below zero count as digit 0.
                 int i1 = i - max + pos1, i2 = i - max + pos2;
                 // Digits are taken as character minus '0', so each nibble is expected to be 0..9;
                 // the sum plus carry is at most 19.
                 dbuf[i] = (byte)((i1 < 0 ? 0 : abuf1[i1] - 0x30) + (i2 < 0 ? 0 : abuf2[i2] - 0x30) + carry);

                 if (dbuf[i] > 9)
                 {
                     carry = 1;

                     dbuf[i] -= (9 + 1);
                 }
                 else
                 {
                     carry = 0;
                 }

                 // Turns the digit back into its ASCII character so StrLn and AscHex below can
                 // treat dbuf as digit text.
                 dbuf[i] += 0x30;
             }
             // StrLn returns the smaller of max and 12, so only the leftmost 12 digits (6 packed
             // bytes) are written to result.
             AscHex(result, dbuf, pos3, 0, StrLn(dbuf, 0, 12)); // Resize it to 12 digits.

             return carry;
         }
         /// <summary>
         /// Compares len bytes as unsigned values from the two offsets; returns 1 or -1 at the
         /// first difference by which side is larger, 0 when all match or len is zero.
         /// </summary>
         public int CmpBuf(byte[] buf1, byte[] buf2, int pos1, int pos2, int len)
         {
             int i;

             for (i = 0; i < len; i++)
             {
                 if (buf1[pos1 + i] != buf2[pos2 + i])
                 {
                     if (buf1[pos1 + i] > buf2[pos2 + i])
                     {
                         return 1;
                     }

                     return -1;
                 }
             }

             return 0;
         }
         /// <summary>
         /// Three-way compare of two bytes, returning 1, -1 or 0; MoveTillChar uses it to test for
         /// its stop byte.
         /// </summary>
         public int Compar(byte buf1, byte buf2)
         {
             int ret = 0;

             if (buf1 != buf2)
             {
                 if (buf1 > buf2)
                 {
                     ret = 1;
                 }
                 else
                 {
                     ret = -1;
                 }
             }

             return ret;
         }
         /// <summary>
         /// Replaces leading '0' characters with spaces, stopping at the first other byte or after
         /// maxlen bytes: "0012" becomes "  12", and an all-zero field becomes all spaces.
         /// </summary>
         public void LeadSpace(byte[] buf, int pos, int maxlen)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 if (buf[pos] != '0')
                 {
                     break;
                 }

                 buf[pos] = 0x20;
                 pos++;
             }
         }
         /// <summary>
         /// Copies src into dest from index 0 until StopChar or maxlen bytes; the stop byte is not
         /// copied and dest beyond that point keeps its old contents.
         /// </summary>
         public void MoveTillChar(byte[] dest, byte[] src, int maxlen, byte StopChar)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 if (Compar(src[i], StopChar) == 0)
                 {
                     break;
                 }

                 dest[i] = src[i];
             }
         }
         /// <summary>
         /// Copies each byte that is neither zero nor a space to the same index in dest; positions
         /// holding zero or space in src keep whatever dest already had, so nothing is shifted or
         /// compacted.
         /// </summary>
         public void MovTrim(byte[] dest, byte[] src, int maxlen)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 if (src[i] != 0 && src[i] != 0x20)
                 {
                     dest[i] = src[i];
                 }
             }

         }
         /// <summary>
         /// Copies up to maxlen bytes from index 0; from the first zero byte in src onward dest is
         /// filled with zeros to maxlen.
         /// </summary>
         public void MoveAscZFill(byte[] dest, byte[] src, int maxlen)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 if (src[i] == 0)
                 {
                     while (i < maxlen)
                         dest[i++] = 0;
                     return;
                 }

                 dest[i] = src[i];
             }
         }
         /// <summary>
         /// Unpacks len BCD bytes into buf as 2*len characters and returns 1 if fewer than
         /// minDigits characters result, else 0. Since BfAscii writes no zero bytes, the count is
         /// len*2 when buf holds that many; decPtPos does not take part.
         /// </summary>
         public int MovAmt(byte[] buf, byte[] bcd, int len, int minDigits, int decPtPos)
         {
             BfAscii(buf, bcd, 0, 0, len);

             if (StrLn(buf, 0, len * 2) < minDigits)
             {
                 return 1;
             }

             return 0;
         }
         /// <summary>
         /// Returns the index of the first endbyte within maxlen bytes from buf[pos], or maxlen
         /// when it is absent. Unlike StrLn, the scan is not capped at the array end.
         /// </summary>
         public int StrLnChr(byte[] buf, byte endbyte, int pos, int maxlen)
         {
             int i, len;

             len = maxlen;

             for (i = 0; i < maxlen; i++)
             {
                 if (buf[pos] == endbyte)
                 {
                     len = i;

                     break;
                 }
                 pos++;
             }

             return len;
         }
         /// <summary>
         /// Returns the offset of the first endbyte1 immediately followed by endbyte2, or maxlen
         /// when no such pair fits entirely inside maxlen bytes. Example: "AB" then 0x0D 0x0A with
         /// maxlen 4 returns 2; with maxlen 3 the pair straddles the limit and 3 is returned.
         /// </summary>
         public int StrLnChr2(byte[] buf, byte endbyte1, byte endbyte2, int pos, int maxlen)
         {
             int i, len;

             len = maxlen;

             for (i = 0; i < maxlen; i++)
             {
                 if (buf[pos] == endbyte1 && i + 1 < maxlen && buf[pos + 1] == endbyte2)
                 {
                     len = i;

                     break;
                 }

                 pos++;
             }

             return len;
         }
         /// <summary>
         /// Writes maxlen spaces (0x20) starting at buf[pos].
         /// </summary>
         public void SpcIt(byte[] buf, int pos, int maxlen)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 buf[pos] = 0x20;

                 pos++;
             }
         }
         /// <summary>
         /// Writes maxlen bytes of 0xFF starting at buf[pos].
         /// </summary>
         public void FFIt(byte[] buf, int pos, int maxlen)
         {
             int i;
             for (i = 0; i < maxlen; i++)
             {
                 buf[pos] = 0xFF;
                 pos++;
             }
         }
         /// <summary>
         /// Fills the first maxlen bytes with pattern; unlike ChrIt there is no start offset.
         /// </summary>
         public void FillIt(byte[] buf, int maxlen, byte pattern)
         {
             int i;

             for (i = 0; i < maxlen; i++)
             {
                 buf[i] = pattern;
             }
         }
         /// <summary>
         /// Unpacks a BCD-packed PAN of len digits from bufHex[pos2] into ASCII digits at
         /// bufAscii[pos1] and returns 19 minus the number of digits written. Example: len 16 reads
         /// 8 bytes, writes 16 digits, returns 3.
         /// </summary>
         public int MovPanAsc(byte[] bufAscii, byte[] bufHex, int pos1, int pos2, int len)
         {
             int i;
             int ln;
             int pos;
             int cnt;
             int endpos0 = 0;
             // Rounds the digit count up to whole bytes: len 15 or 16 both give 8 bytes.
             if ((len % 2) > 0)
             {
                 cnt = ((len + 1) / 2);
             }
             else
             {
                 cnt = (len / 2);
             }

             ln = cnt;
             pos = pos2;

             // Checks every nibble of the cnt bytes first; any nibble of 0xA or above makes the
             // method return 0 before anything is written.
             for (i = 0; i < ln; i++)
             {
                 if ((((bufHex[pos] & 0xF0) >> 4) >= 0x0a))
                     return (0);
                 if (((bufHex[pos] & 0x0F) >= 0x0a))
                     return (0);

                 pos++;

             }

             pos = pos2;
             for (i = 0; i < ln; i++)
             {
                 // OR with 0x30 turns a nibble value 0..9 into its ASCII digit.
                 bufAscii[pos1++] = (byte)((((bufHex[pos] & 0xF0) >> 4) | 0x30));

                 endpos0++;

                 if (((bufHex[pos] & 0x0F) <= 9))
                 {
                     bufAscii[pos1++] = (byte)(((bufHex[pos] & 0x0F) | 0x30));
                     endpos0++;
                 }
                 pos++;
             }

             // endpos0 counts digits written, so the result is how far the number falls short of
             // 19 digits.
             endpos0 = 19 - endpos0;
             return endpos0;
         }
         /// <summary>
         /// Returns a new cnt-byte array with all spaces among num[pos..pos+cnt) removed and the
         /// other bytes packed to the front; unused tail bytes stay zero. "1 2 3" with cnt 5 gives
         /// "123" plus two zero bytes.
         /// </summary>
         public byte[] trim(byte[] num, int pos, int cnt)
         {
             int i = 0;
             int j;
             byte[] newnum = new byte[cnt];

             for (j = 0; j < cnt; j++, pos++)
             {
                 if (num[pos] != ' ')
                 {
                     newnum[i++] = num[pos];
                 }
             }

             return newnum;
         }
         /// <summary>
         /// True when every checked byte is an ASCII digit; zero bytes checked also gives true.
         /// With var set, the check stops at the first space or 0x1C byte, whichever comes first,
         /// instead of covering all cnt bytes.
         /// </summary>
         public bool IsNumber(byte[] num, int pos, int cnt, bool var)
         {
             bool flag = true;
             int i;
             int len = cnt, len1;

             len = cnt;
             len1 = cnt;

             if (var)
             {
                 len = StrLnChr(num, 0x20, pos, cnt);
                 len1 = StrLnChr(num, 0x1c, pos, cnt);

                 // StrLnChr returns cnt when the byte is absent, so the smaller value is the
                 // position of whichever terminator appears first.
                 if (len1 < len)
                     len = len1;
             }

             for (i = 0; i < len; i++)
             {
                 if (num[pos] < '0' || num[pos] > '9')
                 {
                     flag = false;
                     break;
                 }
                 pos++;
             }

             return flag;
         }
     
         /// <summary>
         /// Maps each byte to the char with the same code (0..255) and joins them; a len of 0 means
         /// the whole array.
         /// </summary>
         public String ByteArrToString(byte[] Input, int len)
         {
             String strr = "";
             if (len == 0)
             {
                 len = Input.Length;
             }
             for (int i = 0; i < len; i++)
             {
                 strr += ((char)(Input[i])).ToString();
             }
             return strr;
         }
         /// <summary>
         /// As above but starting at pos; a len of 0 means from pos to the end of the array.
         /// </summary>
         public String ByteArrToString(byte[] Input,int pos, int len)
         {
             String strr = "";
             if (len == 0)
             {
                 len = Input.Length-pos;
             }
             for (int i = 0; i < len; i++)
             {
                 strr += ((char)(Input[i+pos])).ToString();
             }
             return strr;
         }
         /// <summary>
         /// Decodes len bytes from pos as UTF-8, so multi-byte sequences become single characters,
         /// unlike the byte-per-char overloads.
         /// </summary>
         public String ByteArrToString_utf(byte[] Input, int pos, int len)
         {
             return System.Text.Encoding.UTF8.GetString(Input,pos,len);
         }
         /// <summary>
         /// Keeps only the low 8 bits of each char, so it reverses ByteArrToString for characters
         /// up to 0xFF; higher characters lose their upper bits.
         /// </summary>
         public byte[] StringToByteArr(String str)
         {
             byte[] Arrr= new byte[str.Length];
             for (int i = 0; i < str.Length; i++)
             {
                 Arrr[i]=(byte)str[i];
             }
             return Arrr;
         }
         /// <summary>
         /// Same conversion as BfAscii but into a new 2*inputLen array starting at index 0: {0x1F,
         /// 0xA0} becomes "1FA0". Shifting a byte right by 4 gives 0..15, so exactly one branch
         /// writes each nibble.
         /// </summary>
         public byte[] HexToAscString(byte[] arr, int inputLen)
         {
             byte[] strr = new byte[inputLen * 2];
             int i = 0;
             int k = 0;
             for (; i < inputLen; i++)
             {
                 if ((arr[i] >> 4) >= 0 && (arr[i] >> 4) <= 9)
                 {
                     strr[k++] = (byte)((arr[i] >> 4) + '0');
                 }
                 else if ((arr[i] >> 4) >= 10 && (arr[i] >> 4) <= 15)
                 {
                     // Adding '0' and 7 maps 10..15 onto 'A'..'F': 10 + 0x30 + 7 = 0x41.
                     strr[k++] = (byte)((arr[i] >> 4) + '0' + 7);
                 }
                 if ((arr[i] & 0x0F) >= 0 && (arr[i] & 0x0F) <= 9)
                 {
                     strr[k++] = (byte)((arr[i] & 0x0F) + '0');
                 }
                 else if ((arr[i] & 0x0F) >= 0x0A && (arr[i] & 0x0F) <= 0x0F)
                 {
                     strr[k++] = (byte)((arr[i] & 0x0F) + '0' + 7);
                 }
             }
             return strr;
         }
         /// <summary>
         /// As HexToAscString, but returns the hex text as a string and returns an empty string at
         /// once for zero length.
         /// </summary>
         public string HexToAscString2(byte[] arr, int inputLen)
         {
             if (inputLen == 0)
             {
                 return "";
             }
             byte[] strr = new byte[inputLen * 2];
             int i = 0;
             int k = 0;
             for (; i < inputLen; i++)
             {
                 if ((arr[i] >> 4) >= 0 && (arr[i] >> 4) <= 9)
                 {
                     strr[k++] = (byte)((arr[i] >> 4) + '0');
                 }
                 else if ((arr[i] >> 4) >= 10 && (arr[i] >> 4) <= 15)
                 {
                     strr[k++] = (byte)((arr[i] >> 4) + '0' + 7);
                 }
                 if ((arr[i] & 0x0F) >= 0 && (arr[i] & 0x0F) <= 9)
                 {
                     strr[k++] = (byte)((arr[i] & 0x0F) + '0');
                 }
                 else if ((arr[i] & 0x0F) >= 0x0A && (arr[i] & 0x0F) <= 0x0F)
                 {
                     strr[k++] = (byte)((arr[i] & 0x0F) + '0' + 7);
                 }
             }
             return System.Text.Encoding.ASCII.GetString(strr);
         }
         /// <summary>
         /// True when each of the first inputLen bytes is 0-9, A-F or a-f; it does not stop early,
         /// and a length of zero gives true.
         /// </summary>
         public bool checkHex(byte[] arr, int inputLen)
         {
             bool flag = true;
             for (int i = 0; i < inputLen; i++)
             {
                 if ((arr[i] < '0' || arr[i] > '9') && (arr[i] < 'A' || arr[i] > 'F') && (arr[i] < 'a' || arr[i] > 'f'))
                 {
                     flag = false;
                 }
             }
             return flag;
         }
         /// <summary>
         /// True when each of the first inputLen bytes is an ASCII digit; zero length gives true.
         /// </summary>
         public bool checkNum(byte[] arr, int inputLen)
         {
             int i = 0;
             bool flag = true;
             for (; i < inputLen; i++)
             {
                 if ((arr[i + 0] < '0' || arr[i + 0] > '9'))
                 {
                     flag = false;
                 }
             }
             return flag;
         }
         /// <summary>
         /// Offset form of checkNum: tests inputLen bytes starting at arr[pos].
         /// </summary>
         public bool checkNum(byte[] arr, int pos, int inputLen)
         {
             bool flag = true;
             for (int i = 0; i < inputLen; i++)
             {
                 if ((arr[i + pos] < '0' || arr[i + pos] > '9'))
                 {
                     flag = false;
                 }
             }
             return flag;
         }
         public bool checkNum(string strArr, int inputLen)
         {
             bool flag = true;
             // The string is encoded as ASCII first, so any non-ASCII character becomes '?' and
             // fails the digit test.
             byte[] arr = System.Text.Encoding.ASCII.GetBytes(strArr);
             for (int i = 0; i < inputLen; i++)
             {
                 if ((arr[i] < '0' || arr[i] > '9'))
                 {
                     flag = false;
                 }
             }
             return flag;
         }
         /// <summary>
         /// Accepts only digits and uppercase A-Z; lowercase letters make it false.
         /// </summary>
         public bool checkAlphaNum(byte[] arr, int inputLen)
         {
             bool flag = true;
             for (int i = 0; i < inputLen; i++)
             {
                 if ((arr[i] < '0' || arr[i] > '9') && (arr[i] < 'A' || arr[i] > 'Z'))
                 {
                     flag = false;
                 }
             }
             return flag;
         }
         /// <summary>
         /// Packs three decimal digits from arr[0..2] into two base-36 characters. Only the low
         /// nibble of each byte is used, so ASCII digits and raw values 0..9 both work. Example:
         /// "123" is 123 = 3*36 + 15, giving '3','F'; the largest input 999 = 27*36 + 27 gives
         /// 'R','R', which stays inside the 36-entry table.
         /// </summary>
         public byte[] Get2DigitBase36No(byte[] arr)
         {
             byte[] NewBase36Coding = { (byte)('0'), (byte)('1'), (byte)('2'), (byte)('3'), (byte)('4'), (byte)('5'),
						(byte)('6'),(byte)('7'), (byte)('8'), (byte)('9'),
						(byte)('A'),(byte)('B'), (byte)('C'), (byte)('D'), (byte)('E'), (byte)('F'),(byte)('G'), (byte)('H'),
						(byte)('I'),(byte)('J'), (byte)('K'), (byte)('L'), (byte)('M'), (byte)('N'), (byte)('O'), (byte)('P'),
						(byte)('Q'),(byte)('R'), (byte)('S'), (byte)('T'), (byte)('U'), (byte)('V'), (byte)('W'), (byte)('X'),
						(byte)('Y'),(byte)'Z' };
             int size = 0;
             byte[] PosVal = { 100, 10, 1 };
             byte[] ret = new byte[2];
             for (int i = 0; i < 3; i++)
             {
                 size += PosVal[i] * (arr[i] & 0x0F);
             }
             ret[0] = NewBase36Coding[size / 36];
             ret[1] = NewBase36Coding[size % 36];
             return ret;
         }
         /// <summary>
         /// Reverses Get2DigitBase36No: two base-36 characters (digits or uppercase letters) become
         /// three digit values 0..9, not ASCII characters. Example: "3F" is 3*36 + 15 = 123, giving
         /// {1,2,3}.
         /// </summary>
         public byte[] GetActNoFromBase36No(byte[] arr)
         {
             int size = 0;
             int[] PosVal = { 36, 1 };
             byte[] ret = new byte[3];
             for (int i = 0; i < 2; i++)
             {
                 size += PosVal[i] * (arr[i] <= '9' ? arr[i] - '0' : arr[i] - 'A' + 10);
             }
             ret[0] = (byte)(size / 100);
             ret[1] = (byte)((size % 100) / 10);
             ret[2] = (byte)(size % 10);
             return ret;
         }
         /// <summary>
         /// Rotates the first arrLen bytes of arr by ShiftPos places, right when Rght is 1 and left
         /// otherwise, and returns a new array; arr is not changed. Example: {1,2,3} right by 1
         /// gives {3,1,2}, left by 1 gives {2,3,1}.
         /// </summary>
         public byte[] ShiftByteArr(byte[] arr, byte arrLen, byte ShiftPos, byte Rght)
         {
             byte[] newArr = new byte[arrLen];
             byte[] tmpsd = new byte[arrLen];
             MoveIt(tmpsd, arr, 0, 0, arrLen);
             for (byte i = 0; i < ShiftPos; i++)
             {
                 // Each pass snapshots the current result into newArr, clears tmpsd, and rebuilds
                 // it shifted by one place, so ShiftPos passes give a shift of ShiftPos places.
                 MoveIt(newArr, tmpsd, 0, 0, arrLen);
                 ChrIt(tmpsd, 0, 0, arrLen);
                 if (Rght == 1)
                 {
                     MoveIt(tmpsd, newArr, 1, 0, arrLen - 1);
                     // The byte pushed off the right end wraps round to index 0, which makes this
                     // a rotation rather than a shift.
                     tmpsd[0] = newArr[arrLen - 1];
                 }
                 else
                 {
                     MoveIt(tmpsd, newArr, 0, 1, arrLen - 1);
                     tmpsd[arrLen - 1] = newArr[0];
                 }
             }
             return tmpsd;
         }
         /// <summary>
         /// Turns the first 12 bytes of SerialNo into 8 base-36 characters: each 3-digit group
         /// yields 2 characters at retTid[i*2]. Unlike GetBase36TidFromSerNo it does no length or
         /// digit checks.
         /// </summary>
         public byte[] GetAucTid(byte[] SerialNo)
         {
             byte[] tmp = new byte[3];
             byte[] base36val = new byte[2];
             byte[] retTid = new byte[8];
             for (int i = 0; i < 4; i++)
             {
                 MoveIt(tmp, SerialNo, 0, i * 3, 3);
                 base36val = Get2DigitBase36No(tmp);
                 MoveIt(retTid, base36val, i * 2, 0, 2);
             }
             base36val = null;
             tmp = null;
             return retTid;
         }
         /// <summary>
         /// Converts 0..9999 to packed BCD, one decimal digit per nibble: 1234 gives 0x1234 and 999
         /// gives 0x0999; larger values give 0x9999. The result is a bit pattern in a short, so
         /// values with a thousands digit of 8 or 9, and the 0x9999 case, come back as negative
         /// numbers with those bits.
         /// </summary>
         public short BinBcdW(short uwBIN)
         {
             short ret = 0;
             short uwBCD;
             byte ti;
             byte temp;
             if (uwBIN <= 999)
             {  /* Maximum limit we can handle */
                 // Three-digit path: the hundreds digit goes to bits 8..11, tens to bits 4..7,
                 // units to bits 0..3.
                 ti = (byte)(uwBIN / 100);
                 temp = (byte)(uwBIN % 100);
                 uwBCD = ti;
                 uwBCD <<= 8;

                 ti = (byte)(temp / 10);
                 temp = (byte)(temp % 10);
                 uwBCD |= (short)(ti << 4);

                 uwBCD |= temp;
             }
             else if (uwBIN <= 9999)
             {
                 ti = (byte)(uwBIN / 1000);
                 temp = (byte)(uwBIN % 1000);
                 uwBCD = ti;
                 // Four-digit path: the thousands digit takes the top nibble, and the hundreds
                 // digit goes in through ret shifted to bits 8..11.
                 uwBCD <<= 12;

                 ti = (byte)(temp / 100);
                 temp = (byte)(temp % 100);
                 ret = ti;
                 uwBCD |= (short)(ret << 8);
                 ti = (byte)(temp / 10);
                 temp = (byte)(temp % 10);
                 uwBCD |= (short)(ti << 4);
                 uwBCD |= temp;

             }
             else
             {
                 uwBCD = unchecked((short)0x9999);
             }
             return uwBCD;
         }
         /// <summary>
         /// Builds an 8-character base-36 terminal id from the last 12 characters of serialno, or
         /// returns an empty string if it is shorter than 12 or those 12 are not all digits.
         /// Example: "000123456789" gives groups 000, 123, 456, 789, hence "00", "3F", "CO", "LX",
         /// so "003FCOLX".
         /// </summary>
         public string GetBase36TidFromSerNo(string serialno)
         {
             string ret = "";
             if (serialno.Length < 12)
             {
                 return ret;
             }
             string temp = serialno;
             // Only the last 12 characters count, so leading characters of a longer serial number
             // are dropped.
             if (serialno.Length > 12)
             {
                 temp = serialno.Substring(serialno.Length - 12);
             }
             byte[] arr = System.Text.Encoding.ASCII.GetBytes(temp);
             if (!checkNum(arr, arr.Length))
             {
                 return ret;
             }
             byte[] tmp = new byte[3];
             byte[] base36val = new byte[2];
             for (int i = 0; i < 12; i = i + 3)
             {
                 MoveIt(tmp, arr, 0, i, 3);
                 base36val = Get2DigitBase36No(tmp);
                 ret += System.Text.Encoding.ASCII.GetString(base36val);
             }

             base36val = null;
             tmp = null;
             arr = null;
             return ret;
         }
         /// <summary>
         /// Parses the first two characters as one hex byte: "1F" gives 0x1F. If either is not a
         /// hex digit AscHex writes nothing and the result is 0.
         /// </summary>
         public byte GetByteFrom2CharString(String inp)
         {
             byte[] arr = System.Text.Encoding.ASCII.GetBytes(inp);
             byte[] ret = new byte[1];
             AscHex(ret, arr, 0, 0, 2);
             arr = null;
             return ret[0];
         }
         /// <summary>
         /// Builds a 16-byte array from ser[2..7] and rnd[0..3], some bytes taken as they are and
         /// others XORed in pairs; ser needs at least 8 bytes and rnd at least 4.
         /// </summary>
         public byte[] GetKey(byte[] ser, byte[] rnd)
         {
             byte[] nkey = { ser[6], ser[4], ser[2], rnd[3], (byte)(ser[2] ^ rnd[3]),(byte)(ser[3] ^ rnd[3]),
					(byte)(ser[6] ^ rnd[1]), rnd[1],rnd[0], (byte)(ser[4] ^ rnd[2]),(byte)(ser[5] ^ rnd[2]),(byte)(ser[7] ^ rnd[0]),
					rnd[2],ser[7],ser[3],ser[5],};
             return nkey;
         }
         /// <summary>
         /// Converts 0..99 to one packed BCD byte, tens in the high nibble: 42 gives 0x42. 100 or
         /// more gives 0.
         /// </summary>
         public byte BinBcdB(byte ubBIN)
         {
             byte ret;
             byte ubBCD;
             byte temp;
             byte ti;

             if (ubBIN < 100)
             {
                 ti = (byte)(ubBIN / 10);
                 ubBCD = ti;
                 ubBCD <<= 4;                    /* Low 4 bits */
                 temp = (byte)(ubBIN % 10);
                 ubBCD |= temp;
                 ret = ubBCD;
             }
             else
             {
                 ret = 0;
             }

             return ret;
         }
         /// <summary>
         /// Splits an int into 4 bytes, most significant first: 0x01020304 gives {1,2,3,4}, and -1
         /// gives four 0xFF bytes.
         /// </summary>
         public byte[] Int2ByteArr(int ii)
         {
             int nDsz = 4;
             byte[] bDat = new byte[nDsz];
             for (int i = 0; i < nDsz; i++)
             {
                 bDat[i] = (byte)((ii >> (((nDsz - 1) - i) * 8)) & 0xFF);
             }
             return bDat;
         }
         /// <summary>
         /// Returns a copy with ASCII a..z (97..122) moved to A..Z by subtracting 32; all other
         /// bytes are copied as they are.
         /// </summary>
         public byte[] ToUpperCase(byte[] b)
         {
             byte[] outp = new byte[b.Length];
             for (int i = 0; i < b.Length; i++)
             {
                 outp[i] = b[i];
                 if (b[i] >= 97 && b[i] <= 122)
                 {
                     outp[i] -= 32;
                 }
             }
             return outp;
         }
         /// <summary>
         /// Returns a new array with the bytes in reverse order; the input is not changed.
         /// </summary>
         public byte[] ReverseBuf(byte[] b)
         {
             byte[] outp = new byte[b.Length];
             int j = 0;
             for (int i = b.Length - 1; i >= 0; i--)
             {
                 outp[j++] = b[i];
             }
             return outp;
         }
         /// <summary>
         /// Formats a string of whole minor units as an amount with two decimals: "000123" gives
         /// "1.23", "5" gives "0.05", "0" or an empty string gives "0.00". Surrounding whitespace
         /// is trimmed first, and any other non-digit gives "NOT NUMBER".
         /// </summary>
         public string FormatAmount(string amtStr)
         {
             byte[] arr = System.Text.Encoding.ASCII.GetBytes(amtStr.Trim());
             if (!checkNum(arr, arr.Length))
             {
                 return "NOT NUMBER";
             }
             int i;
             // Leaves i at the first non-zero digit, or at the end when the string is all zeros,
             // so cutStr holds the significant digits.
             for (i = 0; i < arr.Length; i++)
             {
                 if (arr[i] != '0')
                 {
                     break;
                 }
             }
             string cutStr = System.Text.Encoding.ASCII.GetString(arr, i, arr.Length - i);
             int lenCut = cutStr.Length;
             if (lenCut > 0)
             {
                 if (lenCut == 1)
                 {
                     return "0.0" + cutStr.Substring(0, 1);
                 }
                 else
                     if (lenCut == 2)
                     {
                         return "0." + cutStr.Substring(0, 2);
                     }
                     else
                     {
                         // The last two digits become the fraction: "12345" gives "123.45".
                         return cutStr.Substring(0, lenCut - 2) + "." + cutStr.Substring(lenCut - 2, 2);
                     }
             }
             return "0.00";
         }
         /// <summary>
         /// Replaces every character that char.IsDigit accepts with the digit of the same value
         /// from U+0660..U+0669 and copies every other character unchanged.
         /// </summary>
         public string ConvertToEasternArabicNumerals(string input)
         {
             System.Text.Decoder decoder = new System.Text.UTF8Encoding().GetDecoder();
             System.Text.StringBuilder sb = new System.Text.StringBuilder();
             char[] chars = new char[1];
             byte[] bytes = { 0xd9, 0xa0 };
             foreach (char c in input.ToCharArray())
             {
                 if (char.IsDigit(c))
                 {
                     // D9 A0..D9 A9 is the UTF-8 form of U+0660..U+0669, so adding the digit value
                     // to the second byte selects the matching digit; each two-byte sequence is
                     // complete, so the decoder yields one char per call.
                     bytes[1] = Convert.ToByte(0xa0 + char.GetNumericValue(c));
                     decoder.GetChars(bytes, 0, 2, chars, 0);
                     sb.Append(chars[0]);
                 }
                 else
                 {
                     sb.Append(c);
                 }
             }
             return sb.ToString();
         }
         /// <summary>
         /// Trims, checks for digits only, and strips leading zeros: "00042" gives "42"; all zeros
         /// or an empty string gives "0"; any other character gives "NOT NUMBER".
         /// </summary>
         public string FormatCount(string cntStr)
         {
             byte[] arr = System.Text.Encoding.ASCII.GetBytes(cntStr.Trim());
             if (!checkNum(arr, 0, arr.Length))
             {
                 return "NOT NUMBER";
             }
             int i;
             for (i = 0; i < arr.Length; i++)
             {
                 if (arr[i] != '0')
                 {
                     break;
                 }
             }
             string cutStr = System.Text.Encoding.ASCII.GetString(arr, i, arr.Length - i);
             if (cutStr == "")
             {
                 cutStr = "0";
             }
             return cutStr;
         }
         /// <summary>
         /// Reformats a 14-character yyyyMMddhhmmss string into "yyyy-MM-dd  hh:mm:ss" with two
         /// spaces between date and time; it needs at least 14 characters or Substring throws.
         /// </summary>
         public string ToYYYY_MM_DD_hh_mm_ss(string dttm)
         {
             return (dttm.Substring(0, 4) + "-" + dttm.Substring(4, 2) + "-" + dttm.Substring(6, 2) + "  " + dttm.Substring(8, 2) + ":" + dttm.Substring(10, 2) + ":" + dttm.Substring(12, 2));
         }

         /// <summary>
         /// Returns 1 when each of len bytes from buf[pos] lies in 0x20..0x7F (127 included), else
         /// 0; a length of zero gives 1.
         /// </summary>
         public byte CheckAscii(byte[] buf, int pos, int len)
         {
             byte ret = 1;
             int i;

             for (i = 0; i < len; i++)
             {
                 if (buf[pos + i] < ' ' || buf[pos + i] > 127)
                 {
                     ret = 0;

                     break;
                 }
             }

             return ret;
         }
         /// <summary>
         /// Checks a masked PAN of length ln: returns 1 when the first 6 and last 4 characters are
         /// digits and everything between them is '*'. Returns -1 if ln is under 12, -2 if over 19,
         /// -3 or -4 for a non-digit in the leading 6 or trailing 4, and -5 for a bad mask.
         /// Example: "123456******7890" with ln 16 compares 6 middle bytes and gives 1.
         /// </summary>
         public int CheckPanMask(byte[] buf, int ln)
         {
             int ret = 1;
             // Nine bytes cover the longest masked middle section, 19 - 10 digits.
             byte[] mask = new byte[9];

             if (ln < 12)
             {
                 ret= -1;
             }
             else if (ln > 19)
             {
                 ret= -2;
             }
             else if (!checkNum(buf, 0, 6))
             {
                 ret= -3;
             }
             else if (!checkNum(buf, (ln-4), 4))
             {
                 ret= -4;
             }
             else
             {
                 ChrIt(mask, 0x2A, 0, mask.Length);
                
                 if (CmpBuf(buf, mask, 6, 0, (ln - 10)) != 0)
                 {
                     ret= -5;
                 }
             }

             return ret;
         }
         /// <summary>
         /// Right-aligns src (up to its first zero byte) in a new len-byte array and pads the left
         /// with '0': "42" with len 5 gives "00042". When src is longer than len, only its last len
         /// bytes are kept.
         /// </summary>
         public void PadLeftZeroes(byte[] src, int len, out byte[] dest)
         {
             int l, i;
             dest = new byte[len];
             l = StrLn(src, 0, src.Length);
             for (i = len - 1; i >= 0; i--)
             {
                 if (l > 0)
                     dest[i] = src[--l];
                 else
                     dest[i] = 0x30;
             }
         }
         /// <summary>
         /// Reads the file fname and returns 1 if it exists, else 0. buf always comes back as a new
         /// bytes2Read-byte array holding the first bytes of the file and zeros after the file's
         /// end.
         /// </summary>
         public int GetBytesFromFile(out byte[] buf, String fname, int bytes2Read)
         {
             byte[] iBuf = new byte[bytes2Read];
             int ret = 0;
             if (System.IO.File.Exists(fname))
             {
                 byte[] fBuf = System.IO.File.ReadAllBytes(fname);
                 if (fBuf != null)
                 {
                     if (fBuf.Length > bytes2Read)
                     {
                         MoveIt(iBuf, fBuf, 0, 0, bytes2Read);
                     }
                     else
                     {
                         MoveIt(iBuf, fBuf, 0, 0, fBuf.Length);
                     }
                     buf = fBuf;
                     ret = 1;
                 }
             }
             // This assignment runs on every path and sets the value callers see, so buf is always
             // iBuf, bytes2Read long.
             buf = iBuf;
             return ret;
         }
         /// <summary>
         /// Copies len bytes starting at src[begin] into a new array; a null src returns null
         /// instead of throwing.
         /// </summary>
         public byte[] subBytes(byte[] src, int begin, int len)
         {
             if (src == null) return null;
             byte[] ret = new byte[len];
             for (int i = begin; i < begin + len; i++)
             {
                 ret[i-begin] = src[i];
             }
             return ret;
         }
         public byte[] subBytes(byte[] src, int begin)
         {
             if (src == null) return null;
             // Length runs to the end of src, so begin equal to src.Length gives an empty array.
             int len = src.Length - begin;
             return subBytes(src, begin, len);
         }
         /// <summary>
         /// Copies the tails of both arrays from the given offsets, then compares the first len
         /// bytes of the copies.
         /// </summary>
         public int memcmp(byte[] data1, int pos1, byte[] data2, int pos2, int len)
         {
             byte[] src = subBytes(data1, pos1);
             byte[] dest = subBytes(data2, pos2);
             return memcmp(src, dest, len);
         }
         /// <summary>
         /// Compares len bytes of data1 with the low bytes of data2Str's characters, returning 1,
         /// -1 or 0 at the first difference; when both are null the result is 0.
         /// </summary>
         public int memcmp(byte[] data1, String data2Str, int len)
         {
             if (data1 == null && data2Str == null)
             {
                 return 0;
             }
             byte[] data2 = StringToByteArr(data2Str);
             for (int i = 0; i < len; i++)
             {
                 if ((data1[i] & 0xFF) > (data2[i] & 0xFF))
                 {
                     return 1;
                 }
                 else if ((data1[i] & 0xFF) < (data2[i] & 0xFF))
                 {
                     return -1;
                 }
             }
             return 0;
         }
         /// <summary>
         /// Unsigned byte-by-byte compare of the first len bytes, returning 1 or -1 at the first
         /// difference and 0 when all match or both arrays are null.
         /// </summary>
         public int memcmp(byte[] data1,byte[] data2 ,int len)
         {
             if (data1 == null && data2 == null)
             {
                 return 0;
             }
             for (int i = 0; i < len; i++)
             {
                 if ((data1[i] & 0xFF) > (data2[i] & 0xFF))
                 {
                     return 1;
                 }
                 else if ((data1[i] & 0xFF) < (data2[i] & 0xFF))
                 {
                     return -1;
                 }
             }
             return 0;
         }
         /// <summary>
         /// Masking a byte with 0xFF keeps every bit, so the result is a copy with the same values.
         /// </summary>
         public byte[] AdjustBytes(byte[] b)
         {
             byte[] res = new byte[b.Length];
             for (int i = 0; i < b.Length; i++)
             {
                 res[i] = (byte)(b[i] & 0xFF);
             }
             return res;
         }
         /// <summary>
         /// Same packing as AscHex, but it reads from the start of asciiString, allocates the
         /// (len+1)/2-byte output itself, and returns null instead of leaving the output untouched
         /// when a character is not hex. Example: "ABC" with pos1 0 and len 3 gives {0xAB, 0xCF}.
         /// </summary>
         public byte[] AscHexFromString2(String asciiString, int pos1, int len)
         {
             int i;
             int pos;
             byte high, low;

             byte[] hex = new byte[(len + 1) / 2];
             int pos2 = 0;

             byte[] pAscii = AdjustBytes(StringToByteArr(asciiString));
             pos = pos2;
             // Any non-hex character among the first len makes the whole conversion return null.
             for (i = 0; i < len; i++)
             {
                 if ((pAscii[pos] < '0' || pAscii[pos] > '9') &&
                         (pAscii[pos] < 'A' || pAscii[pos] > 'F') &&
                         (pAscii[pos] < 'a' || pAscii[pos] > 'f'))
                 {
                     hex = null;
                     pAscii = null;
                     return null;
                 }
                 pos++;
             }
             pos = pos2;
             for (i = 0; i < len; i += 2)
             {
                 if (pAscii[pos] >= '0' && pAscii[pos] <= '9')
                 {
                     high = (byte)((pAscii[pos] << 4) & 0xF0);
                 }
                 else if ((pAscii[pos] >= 'A' && pAscii[pos] <= 'F') ||
                         (pAscii[pos] >= 'a' && pAscii[pos] <= 'f'))
                 {
                     high = (byte)((pAscii[pos] + 9) << 4 & 0xF0);
                 }
                 else
                 {
                     high = 0;
                 }
                 if (i + 1 < len && pAscii[pos + 1] >= '0' && pAscii[pos + 1] <= '9')
                 {
                     low = (byte)(pAscii[pos + 1] & 0x0F);
                 }
                 else if (i + 1 < len && ((pAscii[pos + 1] >= 'A' && pAscii[pos + 1] <= 'F') ||
                         (pAscii[pos + 1] >= 'a' && pAscii[pos + 1] <= 'f')))
                 {
                     low = (byte)((pAscii[pos + 1] + 9) & 0x0F);
                 }
                 else
                 {
                     low = 0;
                 }
                 hex[pos1++] = (byte)(high | low);
                 pos += 2;
             }
             // As in AscHex, an odd digit count fills the last low nibble with 0xF.
             if (len % 2 > 0)
             {
                 hex[pos1 - 1] |= 0xf;
             }
             pAscii = null;
             return hex;
         }
         /// <summary>
         /// Packs the whole string from offset 0: "1A2B" gives {0x1A, 0x2B}; an odd length ends in
         /// 0xF and a non-hex character gives null.
         /// </summary>
         public byte[] AscHexFromString3(String asciiString)
         {
             return AscHexFromString2(asciiString, 0, asciiString.Length);
         }
     }
}
