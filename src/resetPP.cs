using UnityEngine;

/// <summary>
/// Clearing everything also drops the stored record ID, so the next session fetches or receives a
/// new participant number.
/// </summary>
public class resetPP : MonoBehaviour
{
    // This function will reset all PlayerPrefs and ensure it saves properly
    public void resetPlayerPrefs()
    {
        // Delete all PlayerPrefs (including GLOBAL_RECORD_ID)
        PlayerPrefs.DeleteAll();
        // The session's copy of the record ID goes too, so it is not sent before a new one is set.
        RecordID.ResetGlobalRecordID();

        // Save to ensure the changes are persisted
        PlayerPrefs.Save();
    }
}
