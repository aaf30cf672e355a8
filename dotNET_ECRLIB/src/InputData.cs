/*
 * Holds the fixed-length byte buffers for one transaction's input fields. The constructor
 * allocates each buffer at its declared size and then zeroes them all through clear, which passes
 * each whole buffer to ClrIt. Calling clear again resets the buffers for reuse.
 */
namespace dotNET_ECRLIB
{
    internal class InputData
    {
        /// <summary>
        /// Buffer sizes in bytes. The five addfield buffers all use S_addfield.
        /// </summary>
        public const int S_Msg_ID = 3,
            S_ECR_No = 3,
            S_ECR_Recpt_No = 10,
            S_Trans_Amt = 12,
            S_Track_2 = 40,
            S_addfield = 50,
            S_ORIGDATE = 8;
        public byte[] Msg_ID,
            ECR_No,
            ECR_Recpt_No,
            Trans_Amt,
            Track_2,
            addfield1,
            addfield2,
            addfield3,
            addfield4,
            addfield5,
            OriginalDate,
            ECR_BranchCode, //-> 25 
            CustomData;   //-> 1000
        public InputData()
        {
            Msg_ID = new byte[S_Msg_ID];
            ECR_No = new byte[S_ECR_No];
            ECR_Recpt_No = new byte[S_ECR_Recpt_No];
            Trans_Amt = new byte[S_Trans_Amt];
            Track_2 = new byte[S_Track_2];
            addfield1 = new byte[S_addfield];
            addfield2 = new byte[S_addfield];
            addfield3 = new byte[S_addfield];
            addfield4 = new byte[S_addfield];
            addfield5 = new byte[S_addfield];
            OriginalDate = new byte[S_ORIGDATE];
            ECR_BranchCode = new byte[25];
            CustomData = new byte[1000];

            clear();
        }
        /// <summary>
        /// Zeroes the existing arrays in place instead of replacing them, so any reference a caller
        /// already holds to a buffer stays valid.
        /// </summary>
        public void clear()
        {
            ClrIt(this.Msg_ID, 0, this.Msg_ID.Length);
            ClrIt(this.ECR_No, 0, this.ECR_No.Length);
            ClrIt(this.ECR_Recpt_No, 0, this.ECR_Recpt_No.Length);
            ClrIt(this.Trans_Amt, 0, this.Trans_Amt.Length);
            ClrIt(this.Track_2, 0, this.Track_2.Length);
            ClrIt(this.addfield1, 0, this.addfield1.Length);
            ClrIt(this.addfield2, 0, this.addfield2.Length);
            ClrIt(this.addfield3, 0, this.addfield3.Length);
            ClrIt(this.addfield4, 0, this.addfield4.Length);
            ClrIt(this.addfield5, 0, this.addfield5.Length);
            ClrIt(this.OriginalDate, 0, this.OriginalDate.Length);
            ClrIt(this.ECR_BranchCode, 0, this.ECR_BranchCode.Length);
            ClrIt(this.CustomData, 0, this.CustomData.Length);
        }
        /// <summary>
        /// Writes zero to len bytes starting at index pos. For example, pos 2 and len 3 clears
        /// indices 2 to 4. A len of zero or less clears nothing, and a range past the end of buf
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void ClrIt(byte[] buf, int pos, int len)
        {
            int i;
            for (i = 0; i < len; i++)
            {
                buf[pos++] = 0;
            }
        }

    }
}
