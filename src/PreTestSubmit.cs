using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Collections;

using System;
using System.Web;
using System.Collections.Specialized;
using System.Reflection;

using System.Collections.Generic;
/// <summary>
/// Sends the pre-test answers to REDCap and stores the record ID the server returns in PlayerPrefs
/// under GLOBAL_RECORD_ID.
/// </summary>
public class PreTestSubmit : MonoBehaviour
{
    /// <summary>
    /// Accumulated by AddParameter and never cleared, so a second send in the same instance
    /// rebuilds the query over the earlier values.
    /// </summary>
    private string parameters = string.Empty;
    public bool UseGlobalRecordID = true; // Toggle to use the global record ID
    private int recordCount = 3;  // Start counting records from 3 for this survey

    // Constants
    public string API_PATH = "https://redcap.research.example/api/?";
    private const string API_TOKEN = "YOUR_PRETEST_API_TOKEN";

    public List<Questions> preTestQuestions;


    private bool forceAutoNumber = false;

    void Start()
    {
    }


    public IEnumerator sendResponsesCoroutine()
    {
        PreTestSurvey responseObject = new PreTestSurvey();

        // With forceAutoNumber true the server assigns the record number, so the "1" below only
        // acts as a placeholder in the payload.
        forceAutoNumber = true;

        responseObject.record_id = "1";

        FieldInfo[] fields = typeof(PreTestSurvey).GetFields();

        foreach (Questions q in preTestQuestions)
        {
            if (q.format == QuestionFormat.MultipleToggle)
            {
                //foreach var in fields
                foreach (FieldInfo var in fields)
                {
                    // Multi-toggle answers map to fields whose names end in four characters after
                    // the variable name, the last being a single digit used as the 1-based answer
                    // position.
                    string tempString = var.Name;
                    //if name has appropriate amount of characters
                    if (tempString.Length >= 4)
                    {
                        //create substring of name
                        string subName = tempString.Substring(0, tempString.Length - 4);
                        //if substring equals the variable then set it and increment numbers
                        if (q.REDCAP_VAR_NAME.Equals(subName))
                        {
                            // Subtracting 48 turns an ASCII digit into its value, e.g. '3' gives
                            // 3, selecting response[2] from "0,1,0"; only digits 1 to 9 work.
                            int numCounter = tempString[tempString.Length - 1] - 48;
                            string[] response = q.getResponse().Split(new char[] { ',' });
                            var.SetValue(responseObject, response[numCounter - 1]);
                        }
                    }
                }

            }
            else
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
        }

        // Waiting here lets the caller load the next scene only after the request has completed.
        yield return StartCoroutine(HandleSendPreTest(responseObject));
    }

    private IEnumerator HandleSendPreTest(PreTestSurvey surveyData)
    {
        using UnityWebRequest request = new UnityWebRequest(API_PATH, UnityWebRequest.kHttpVerbPOST);

        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");




        //json from object
        string preTestJson = JsonUtility.ToJson(surveyData, true); // Use 'true' for formatted JSON
        // Unused; the data parameter below is built from the unformatted JSON.
        string pretestListJson = "[" + preTestJson + "]";
        AddParameter("token", API_TOKEN);
        AddParameter("content", "record");
        AddParameter("format", "json");                         // Use JSON format
        AddParameter("forceAutoNumber", forceAutoNumber.ToString().ToLower()); // Send as string, True if needed //Converting False to false
        // REDCap's record import takes an array, so the single record is wrapped in brackets.
        AddParameter("data", "[" + JsonUtility.ToJson(surveyData) + "]"); // Convert surveyData to JSON and wrap in brackets
        AddParameter("returnContent", "ids");                   // Return the record ID

        // Create and send the UnityWebRequest
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(parameters));
        request.downloadHandler = new DownloadHandlerBuffer();
        Debug.Log("Request Parameters: " + parameters.Replace(API_TOKEN, "***"));

        yield return request.SendWebRequest();

        if (request.error != null)
        {
            Debug.Log("Error in PreTest submission: " + request.error);
            Debug.Log("Response from REDCap: " + request.downloadHandler.text); // Log the response from REDCap
        }
        else
        {
            string responseContent = request.downloadHandler.text;

            // Extract the record ID using regex
            string recordID = System.Text.RegularExpressions.Regex.Match(responseContent, @"\d+").Value;

            // Store the record ID in PlayerPrefs
            PlayerPrefs.SetString("GLOBAL_RECORD_ID", recordID);
            PlayerPrefs.Save();

            Debug.Log("PreTest submission successful. Record ID: " + recordID);
            Debug.Log("Player pref successful: " + PlayerPrefs.GetString("GLOBAL_RECORD_ID", string.Empty));
        }
    }

    /// <summary>
    /// Rebuilds the encoded query each call via ParseQueryString, so setting an existing name
    /// replaces its value rather than duplicating it.
    /// </summary>
    private void AddParameter(string paramName, string paramValue)
    {
        // Ensure the query is properly formatted
        var httpValueCollection = HttpUtility.ParseQueryString(new UriBuilder(API_PATH + parameters).Query);
        httpValueCollection[paramName] = paramValue;

        // Convert the NameValueCollection back to a string
        parameters = httpValueCollection.ToString();
    }
}

/// <summary>
/// Public field names must match the REDCap variable names, since answers are copied in by
/// reflection on those names.
/// </summary>
[Serializable]
public class PreTestSurvey
{
    public string record_id;

    // Add fields matching your REDCap PreTest survey variables
    public string pretestyesno;
    public string pretestopenended_1;
    public string pretestopenended_2;
    public string pretestopenended_3;



    // Method to set the record ID
    public void SetRecordID(string id)
    {
        this.record_id = id;
    }
}
