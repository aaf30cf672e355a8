/*
 * DllNative: the native part of dotNET_ECRLIB. BuildReqMsg writes the request frame that
 * Start_Send sends to the terminal, ExtractResponse takes the data out of the terminal's response
 * frame; Test and Test2 are the calls Start_Send makes before them. The frames are the ones in the
 * project's terminal protocol notes. Input arrays come from .NET without a length: each is read up
 * to its width or its first zero byte.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>

#define STX 0x02
#define ETX 0x03

typedef unsigned char byte;

static void MoveIt(byte *dest, const byte *src, int pos1, int pos2, int len)
{
    int i;

    for (i = 0; i < len; i++)
    {
        dest[pos1++] = src[pos2++];
    }
}

static byte CalcLRC(const byte *buf, int pos, int len)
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

static int StrLn(const byte *buf, int maxlen)
{
    int i;

    if (buf == NULL)
        return 0;

    for (i = 0; i < maxlen; i++)
    {
        if (buf[i] == 0)
            break;
    }
    return i;
}

static int checkRange(const byte *buf, int len, byte lo, byte hi)
{
    int i;

    for (i = 0; i < len; i++)
    {
        if (buf[i] < lo || buf[i] > hi)
            return 0;
    }
    return 1;
}

/* Appends one line to log file 3, the day's comms log that ECRLIB writes too */
static void WriteLog_3(int log, const char *txt)
{
    char fname[40];
    char tst[24];
    time_t now;
    FILE *fs;

    if (log != 1)
        return;

    now = time(NULL);
    strftime(fname, sizeof(fname), "logs\\%Y-%m-%d__comms.txt", localtime(&now));
    strftime(tst, sizeof(tst), "%Y-%m-%d %H:%M:%S", localtime(&now));
    fs = fopen(fname, "a");
    if (fs != NULL)
    {
        fprintf(fs, "%s: %s\n", tst, txt);
        fclose(fs);
    }
}

/* Digits of src left-padded with '0' to width into dest; 0 when src holds a non-digit */
static int PadLeftZeroes(byte *dest, const byte *src, int width)
{
    int l = StrLn(src, width);

    if (!checkRange(src, l, '0', '9'))
        return 0;

    memset(dest, '0', width - l);
    MoveIt(dest, src, width - l, 0, l);
    return 1;
}

int Test(int a, int b)
{
    return a + b;
}

int BuildReqMsg(byte *Msg_ID, byte *ECR_No, byte *ECR_Recpt_No, byte *Trans_Amt, byte *A1, byte *A2, byte *A3,
    byte *A4, byte *A5, int log, byte *arr, int ecrConst, byte *CustomData, int CustomDataLn)
{
    byte *addfld[5] = { A1, A2, A3, A4, A5 };
    char digits[12];
    int pos, ln, i;

    if (StrLn(Msg_ID, 3) != 3 || !checkRange(Msg_ID, 3, 'A', 'Z'))
    {
        WriteLog_3(log, "BuildReqMsg: MSG ID NOT 3 LETTERS A-Z");
        return 0xF01;
    }
    if (!PadLeftZeroes(arr + 10, ECR_No, 3))
    {
        WriteLog_3(log, "BuildReqMsg: ECR NO NOT NUMERIC");
        return 0xF02;
    }
    if (!PadLeftZeroes(arr + 13, ECR_Recpt_No, 10))
    {
        WriteLog_3(log, "BuildReqMsg: ECR RECEIPT NO NOT NUMERIC");
        return 0xF03;
    }
    if (!PadLeftZeroes(arr + 23, Trans_Amt, 12))
    {
        WriteLog_3(log, "BuildReqMsg: AMOUNT NOT NUMERIC");
        return 0xF04;
    }

    arr[0] = STX;
    arr[1] = (byte)(ecrConst >> 8);
    arr[2] = (byte)ecrConst;
    MoveIt(arr, Msg_ID, 3, 0, 3);

    pos = 35;
    for (i = 0; i < 5; i++)
    {
        ln = StrLn(addfld[i], 24);
        sprintf(digits, "%02d", ln);
        MoveIt(arr, (byte *)digits, pos, 0, 2);
        MoveIt(arr, addfld[i], pos + 2, 0, ln);
        pos += 2 + ln;
    }
    if (CustomDataLn > 0)
    {
        MoveIt(arr, CustomData, pos, 0, CustomDataLn);
        pos += CustomDataLn;
    }

    sprintf(digits, "%04d", pos - 10);
    MoveIt(arr, (byte *)digits, 6, 0, 4);
    arr[pos++] = ETX;
    arr[pos] = CalcLRC(arr, 1, pos - 1);
    return pos + 1;
}

/* The same build as BuildReqMsg, as a dry run that logs nothing */
int Test2(byte *Msg_ID, byte *ECR_No, byte *ECR_Recpt_No, byte *Trans_Amt, byte *A1, byte *A2, byte *A3,
    byte *A4, byte *A5, int log, byte *arr, int ecrConst, byte *CustomData, int CustomDataLn)
{
    return BuildReqMsg(Msg_ID, ECR_No, ECR_Recpt_No, Trans_Amt, A1, A2, A3, A4, A5, 0, arr, ecrConst, CustomData, CustomDataLn);
}

int ExtractResponse(byte *InBuf, int inLen, byte *outBfr, int ecrType, byte *ECR_No,
    byte *ECR_Recpt_No, byte *Trans_Amt, int verifyEcrNo, byte *Msg_ID, int log)
{
    byte req[25];
    int stx_pos, ln, i;

    for (stx_pos = 0; stx_pos + 10 <= inLen; stx_pos++)
    {
        if (InBuf[stx_pos] == STX && memcmp(InBuf + stx_pos + 3, "RSP", 3) == 0)
            break;
    }
    if (stx_pos + 10 > inLen)
    {
        WriteLog_3(log, "ExtractResponse: NO RESPONSE FRAME");
        return 0;
    }
    if (!checkRange(InBuf + stx_pos + 6, 4, '0', '9'))
    {
        WriteLog_3(log, "ExtractResponse: RESPONSE LENGTH NOT 4 DIGITS");
        return 0;
    }
    ln = 0;
    for (i = 0; i < 4; i++)
    {
        ln = ln * 10 + (InBuf[stx_pos + 6 + i] - '0');
    }
    if (stx_pos + 10 + ln > inLen)
    {
        WriteLog_3(log, "ExtractResponse: RESPONSE LENGTH BEYOND DATA RECEIVED");
        return 0;
    }

    if (verifyEcrNo == 1)
    {
        if (ln < 25 || !PadLeftZeroes(req, ECR_No, 3) || !PadLeftZeroes(req + 3, ECR_Recpt_No, 10)
            || !PadLeftZeroes(req + 13, Trans_Amt, 12) || memcmp(req, InBuf + stx_pos + 10, 25) != 0)
        {
            WriteLog_3(log, "ExtractResponse: ECR NO, RECEIPT NO OR AMOUNT NOT OF THE REQUEST");
            return 0;
        }
    }

    outBfr[0] = (byte)(ln >> 8);
    outBfr[1] = (byte)ln;
    MoveIt(outBfr, InBuf, 2, stx_pos + 10, ln);
    return ln + 2;
}
