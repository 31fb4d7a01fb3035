using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Collections;

using System;
using System.Web;
using System.Collections.Specialized;
using System.Reflection;

using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

/// <summary>
/// Sends the post-test answers to REDCap under the participant record ID loaded from or saved to
/// PlayerPrefs.
/// </summary>
public class Submit : MonoBehaviour
{
    private string parameters = string.Empty;
    public bool UseGlobalRecordID = true;  // Toggle to use the global record ID
    public bool useOfflineMode = false;

    // Constants
    public string API_PATH = "https://redcap.research.example/api/?";
    private const string API_TOKEN = "YOUR_SURVEY_API_TOKEN";     // A Hard-coded token for writing (POST) to our REDCap backend
    public List<Questions> questions;

    private const string RECORD_ID_KEY = "GLOBAL_RECORD_ID"; // PlayerPrefs key

    void Start()
    {
        // The intro scene is skipped, so no record ID lookup happens there.
        if (SceneManager.GetActiveScene().name != "IntroCutscene")
        {
            TryInitializeRecordID();
        }
    }


    public void sendResponses()
    {
        RedcapSurvey responseObject = new RedcapSurvey();

        // Check if we should use the global record ID or not
        if (UseGlobalRecordID && !string.IsNullOrEmpty(RecordID.GLOBAL_RECORD_ID))
        {
            responseObject.record_id = RecordID.GLOBAL_RECORD_ID;
            Debug.Log("Using Record ID: " + RecordID.GLOBAL_RECORD_ID);
        }

        FieldInfo[] fields = typeof(RedcapSurvey).GetFields();

        //get the responses from questions and place them into responseObject

        foreach (Questions q in questions)
        {
            foreach (FieldInfo var in fields)
            {
                if (q.REDCAP_VAR_NAME.Equals(var.Name))
                {
                    //set the field infos
                    var.SetValue(responseObject, q.getResponse());
                }
            }
        }


        // Call coroutine to handle the post
        StartCoroutine(HandleSend(responseObject));
    }

    private void TryInitializeRecordID()
    {
        if (UseGlobalRecordID)
        {
            RecordID.GLOBAL_RECORD_ID = PlayerPrefs.GetString(RECORD_ID_KEY, "");

            if (string.IsNullOrEmpty(RecordID.GLOBAL_RECORD_ID))
            {
                // The lookup is asynchronous, so a send made before the callback runs still goes
                // out without the global ID.
                StartCoroutine(GetNextAvailableRecordID(nextId =>
                {
                    RecordID.GLOBAL_RECORD_ID = nextId.ToString();
                    PlayerPrefs.SetString(RECORD_ID_KEY, RecordID.GLOBAL_RECORD_ID);
                    PlayerPrefs.Save();
                    Debug.Log("Assigned New Record ID: " + RecordID.GLOBAL_RECORD_ID);
                }));
            }
            else
            {
                Debug.Log("Loaded Record ID: " + RecordID.GLOBAL_RECORD_ID);
            }
        }
    }

    // Coroutine to find the next available record ID
    private IEnumerator GetNextAvailableRecordID(System.Action<int> callback)
    {
        using UnityWebRequest request = new UnityWebRequest(API_PATH, UnityWebRequest.kHttpVerbPOST);
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

        // Fetch all record IDs from REDCap
        string query = "token=" + API_TOKEN + "&content=record&format=json&type=flat&fields=record_id";
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(query));
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            List<int> existingIDs = ExtractRecordIDs(responseText);

            // Find the smallest missing record_id
            int newRecordID = 1;
            while (existingIDs.Contains(newRecordID))
            {
                newRecordID++;
            }

            callback(newRecordID);
        }
        else
        {
            Debug.LogError("Failed to fetch record IDs: " + request.error);
            // On failure falls back to 1, which may coincide with an existing record.
            callback(1);  // Fallback
        }
    }

    private List<int> ExtractRecordIDs(string json)
    {
        List<int> recordIDs = new List<int>();

        try
        {
            // Regex to match "record_id": "number" or "record_id":number
            string pattern = @"""record_id""\s*:\s*""?(\d+)""?";
            var matches = Regex.Matches(json, pattern);

            foreach (Match match in matches)
            {
                if (int.TryParse(match.Groups[1].Value, out int id))
                {
                    recordIDs.Add(id);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error parsing record IDs: " + e.Message);
        }

        return recordIDs;
    }


    // This corouine is used to perfrom the web-request to perform the POST
    public IEnumerator HandleSend(RedcapSurvey responseObject)
    {
        using UnityWebRequest request = new UnityWebRequest(API_PATH, UnityWebRequest.kHttpVerbPOST);

        //content type must always be application/x-www-form-urlencoded - REDCap requirement
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        AddParameter("token", API_TOKEN);
        AddParameter("content", "record");
        AddParameter("format", "json");                         // Use JSON format
        // forceAutoNumber false makes the server use the record_id sent, adding to that record.
        AddParameter("forceAutoNumber", "false");               // Send as string
        AddParameter("data", "[" + JsonUtility.ToJson(responseObject) + "]"); // Convert responseObject to JSON and wrap in brackets
        AddParameter("returnContent", "ids");                   // Return the record ID

        //create and send the unityWebRequest
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(parameters));
        request.downloadHandler = new DownloadHandlerBuffer();

        yield return request.SendWebRequest();

        //handle the web request
        if (request.result != UnityWebRequest.Result.Success || useOfflineMode)
        {
            Debug.LogError("Error sending data: " + request.error);
        }
        else
        {
            Debug.Log("Response from REDCap: " + request.downloadHandler.text);
        }
    }

    // Function to create and add parameters to the query string, ensures proper edits of things like & and ? which can rely on there proper placement in URL
    public void AddParameter(string paramName, string paramValue)
    {

        // Ensure the query is properly formatted

        var httpValueCollection = HttpUtility.ParseQueryString(new UriBuilder(API_PATH + parameters).Query);

        httpValueCollection[paramName] = paramValue;


        // Convert the NameValueCollection back to a string
        parameters = httpValueCollection.ToString();
    }

}
