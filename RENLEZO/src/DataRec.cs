/*
 * Holds the values of one card-transaction receipt and the settlement totals in two plain record
 * types that have public fields and no behaviour. DataRec carries status, identifiers and receipt
 * text, mostly in paired Arabic and English fields, plus an array of TotalsRec entries, one per
 * card issuer. TotalsRec keeps each issuer's figures in two groups of fields prefixed h and t,
 * with every amount and count stored as a string.
 */
using Newtonsoft.Json;

namespace RENLEZO
{
internal class DataRec
{
    public string STATUS;
    public string ERROR_MSG;
    public string TCNAME_EN;
    public string TCADDR_EN;
    public string TCCITY_EN;
    public string TCNAME_AR;
    public string TCADDR_AR;
    public string TCCITY_AR;
    public string ST_DATE_STR;
    public string ST_TIME_STR;
    public string BANK_ID;
    public string MID;
    public string TID;
    public string MCC;
    public string STAN;
    public string SWID;
    public string RRN;
    public string CSH_AR;
    public string CSH_EN;
    public string TXN_TYPE;
    public string TXN_AR;
    public string TXN_EN;
    public string TXNAMT_AR;
    public string TXNAMT_EN;
    public string TXNAMT_TXT_AR;
    public string TXNAMT_TXT_EN;
    public string PAN_STR;
    public string EXP_STR;
    public string CBAMT_AR;
    public string CBAMT_EN;
    public string CBAMT_TXT_AR;
    public string CBAMT_TXT_EN;
    public string BASEAMT_AR;
    public string BASEAMT_EN;
    public string BASEAMT_TXT_AR;
    public string BASEAMT_TXT_EN;
    public string RESP_AR;
    public string RESP_EN;
    public string RESP_TXT_AR;
    public string RESP_TXT_EN;
    public string SIGN_TXT1_AR;
    public string SIGN_TXT1_EN;
    public string SIGN_TXT2;
    public string SIGN_TXT3_AR;
    public string SIGN_TXT3_EN;
    public string AUTH_TXT_AR;
    public string AUTH_TXT_EN;
    public string AUTH_AR;
    public string AUTH_EN;
    public string END_DATE_STR;
    public string END_TIME_STR;
    public string COPY_STR_AR;
    public string COPY_STR_EN;
    public string EMVDATA_STR;
    public string QRDATA_STR;
    public string CAMPAIGN_AR;
    public string CAMPAIGN_EN;
    public string FTR_MADA_AR;
    public string FTR_MADA_EN;
    public string FTR_RCPT_AR;
    public string FTR_RCPT_EN;
    public string RESP_CODE;
    /// <summary>
    /// These three issuer counts are ints, while each TotalsRec keeps its own TOTISSCNT as a
    /// string.
    /// </summary>
    public int TOTISSCNT;
    public int TOTISSCNT_WITHRECS;
    public int TOTISSCNT_NORECS;
    public string TXN_STR;
    public string TXN_DTTM;
    /// <summary>
    /// The array starts with ten null slots, so each TotalsRec must be created before its fields
    /// are set, and an eleventh issuer has no slot.
    /// </summary>
    public TotalsRec[] TOTS = new TotalsRec[10];    // maximum of 10 issuers, read totals for all, keep in this array...
}
internal class TotalsRec
{
    /// <summary>
    /// Amounts and counts here are digit strings that can go straight to FuncLib.FormatAmount or
    /// FormatCount; those methods return "NOT NUMBER" for anything else.
    /// </summary>
    public string ISID;
    public string AQSAMAID;
    public string hTOTDBCNT;
    public string hTOTDBAMT;
    public string hTOTCRCNT;
    public string hTOTCRAMT;
    public string hTOTCBAMT;
    public string hTOTCASHAMT;
    public string hTOTAUTHCNT;
    public string hTOTAMT;

    public string tTOTDBCNT;
    public string tTOTDBAMT;
    public string tTOTCRCNT;
    public string tTOTCRAMT;
    public string tTOTCBAMT;
    public string tTOTCASHAMT;
    public string tTOTAUTHCNT;
    public string tTOTAMT;
    public string tTOTPUROFLAMT;
    public string tTOTPUROFLCNT;
    public string tTOTPURONLAMT;
    public string tTOTPURONLCNT;
    public string tTOTCBPURAMT;
    public string tTOTCBPURCNT;
    public string tTOTADVAMT;
    public string tTOTADVCNT;
    public string tTOTREFAMT;
    public string tTOTREFCNT;
    public string tTOTREVCNT;
    public string tTOTREVAMT;

    public string TXNS_PRESENT_EN;
    public string TXNS_PRESENT_AR;
    public string TOTISSCNT;
    public string CSHNAME_EN;
    public string CSHNAME_AR;
}
}
