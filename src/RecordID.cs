/*
 * Holds one shared record ID string; the reset sets it back to empty.
 */
using UnityEngine;

public static class RecordID
{
    public static string GLOBAL_RECORD_ID = string.Empty;

    public static void ResetGlobalRecordID()
    {
        GLOBAL_RECORD_ID = string.Empty;
    }
}
