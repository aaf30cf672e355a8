/*
 * Appends timestamped text lines to log files, but only when the log flag is exactly 1. Byte
 * buffers are first turned into hex text by HexToAscString2. WriteLog_comms puts a type number in
 * front and passes the line to WriteLog_1 for a daily comms file, while WriteLog_rcvd writes its
 * own daily Rcvd file. Each call opens the file, appends one line and closes it again.
 */
using System;
using System.IO;
namespace dotNET_ECRLIB
{
    public class Logging
    {
        public void WriteLog_1(int log, string txt, String fname)
        {
            if (log != 1)
                return;
            // "FFF" drops trailing zeros of the milliseconds, so the width of the timestamp varies
            // from line to line.
            String tst = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF") + ": " + txt + "\n";
            FileStream fs = File.Open(fname, FileMode.Append);
            if (fs != null)
            {
                // ASCII encoding turns any non-ASCII character in the text into '?'.
                byte[] lineBytes = String2Bytes(tst);
                fs.Write(lineBytes, 0, lineBytes.Length);
                fs.Flush();
                fs.Close();
                lineBytes = null;
            }
        }
        public void WriteLog_rcvd(int log, byte[] dta, int ln)
        {
            if (log != 1)
                return;
            String tat = HexToAscString2(dta, ln);
            String tst = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF") + ": " + tat + "\n";
            // The name carries the current date, so a new file starts each day. The relative logs
            // folder must already exist, since File.Open does not create directories.
            FileStream fs = File.Open("logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__Rcvd.txt", FileMode.Append);
            if (fs != null)
            {
                byte[] lineBytes = String2Bytes(tst);
                fs.Write(lineBytes, 0, lineBytes.Length);
                fs.Flush();
                fs.Close();
                lineBytes = null;
            }
        }
        public void WriteLog_comms(int log, int typ, byte[] dta, int ln)
        {
            WriteLog_1(log, typ.ToString() + ": " + HexToAscString2(dta, ln), "logs\\" + DateTime.Now.ToString("yyyy-MM-dd") + "__comms.txt");
        }
        private byte[] String2Bytes(string s)
        {
            return System.Text.Encoding.ASCII.GetBytes(s);
        }
        /// <summary>
        /// Gives two uppercase hex characters per byte for the first inputLen bytes, high nibble
        /// first; for example {0x1F, 0xA0} gives "1FA0". An inputLen larger than arr throws.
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
                    // Adding 7 past '0' maps 10..15 onto 'A'..'F', because 'A' comes seven places
                    // after '9'+1.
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
        
    }

}
