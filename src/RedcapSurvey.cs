using UnityEngine;
using UnityEngine.Networking;

using System;
using System.Web;
using System.Collections.Specialized; // For handling query strings


//object to encapsulate the survey
[Serializable]
public class RedcapSurvey
{
    /*
    * Anything with a 'public' scope is what is needed for backend storage. !DO NOT DELETE! This is what drives the 
    * user responses to be put on the Redcap server.
    */

    //Furhat
    public string likert1, likert2, likert3, likert4, likert5, likert6, likert7, likert8, likert9, likert10, likert11, likert12, likert13, likert14, likert15, likert16, likert17, likert18, likert19, likert20;

    //Neuronaut
    public string likert21, likert22, likert23, likert24, likert25, likert26, likert27, likert28, likert29, likert30, likert31, likert32, likert33, likert34, likert35, likert36, likert37, likert38, likert39;

    //Demogrpahic Survey
    public string posttestdemographic1, posttestdemographic2, posttestdemographic3, posttestdemographic4;

    // Variables for actions survey
    public string action_id, action_type, timestamp;

    //SEPERATE survey not to be included when exporting.. you must export seperatly
    /*
    * Default record ID... Labeled as '3' because we have two previous record sets (Furhat and Neuronaut)
    * ! If this were to change it would MERGE records with the same record ID -- be careful. !
    */
    public string record_id = "3";


}
