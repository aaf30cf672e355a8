/*
 * Example POS program: calls ECRLIB and RENLEZO as a cash register would.
 *   check <dest>                          checkDevice2, prints the terminal's TID
 *   tran <type> <amount> <dest>           RENLEZO.StartTran, prints the terminal's display text
 *                                         while it runs, then the JSON reply
 *   bill <type> <amount> <billNo> <dest>  StartAUCECRTranWithBillNo, prints the reply's length and data
 *   bt <mac>                              BtConnect, getBtConnStatus, BtDisconnect
 * <dest> is an IP address (port 2000), a serial port COMx or a Bluetooth MAC address; the amount is
 * in minor units (1000 is 10.00).
 */
using System;
using System.Text;
using System.Threading;
using dotNET_ECRLIB;

class Program
{
    static byte[] B(String s)
    {
        return Encoding.ASCII.GetBytes(s);
    }

    static void Main(String[] args)
    {
        ECRLIB ecr = ECRLIB.GetInstance();
        switch (args[0])
        {
            case "check":
                byte[] tid = ecr.checkDevice2(args[1]);
                Console.WriteLine("TID: " + (tid == null ? "NONE" : Encoding.ASCII.GetString(tid)));
                break;
            case "tran":
                String json = null;
                Thread tran = new Thread(() => json = RENLEZO.RENLEZO.StartTran(args[1], args[2], args[3]));
                tran.Start();
                String shown = "";
                while (tran.IsAlive)
                {
                    String msg = ECRLIB.mirrorMessage();
                    if (msg != shown)
                        Console.WriteLine("TERMINAL: " + (shown = msg));
                    Thread.Sleep(50);
                }
                Console.WriteLine(json);
                break;
            case "bill":
                byte[] ret = ecr.StartAUCECRTranWithBillNo(B(args[1]), B("123"), B("0123456789"), B(args[2]),
                    B("E"), B(" "), B(" "), new byte[] { 0x11 }, B(" "), args[4], 1, B(args[3]));
                int len = (ret[0] << 8) | ret[1];
                Console.WriteLine("LENGTH: " + len);
                Console.WriteLine("DATA: " + Encoding.ASCII.GetString(ret, 2, len));
                break;
            case "bt":
                ecr.BtConnect(args[1]);
                Console.WriteLine("BT CONNECTED: " + ecr.getBtConnStatus());
                ecr.BtDisconnect();
                break;
        }
    }
}
