using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// One question on screen; REDCAP_VAR_NAME must equal a field name on the survey class for its
/// answer to be sent.
/// </summary>
public class Questions : MonoBehaviour
{
    public string REDCAP_VAR_NAME;
    public QuestionFormat format;

    // Used to store which button press was recent
    private GameObject mostRecentlyPressedButton;

    public string getResponse()
    {
        // Every format returns a string; an unhandled value falls through to "default".
        switch (format)
        {
            case QuestionFormat.SelectQuestionType:
                Debug.Log("You have forgotten to sellect the question format for " + REDCAP_VAR_NAME);
                return "";

            //single toggle press (Yes/No)
            case QuestionFormat.Toggle:
                return getToggleResponse();

            case QuestionFormat.LikertToggle:
                return getLikertToggleResponse();

            case QuestionFormat.SliderInteger:
                return getSliderIntegerResponse();
            //Slider - specturm of possbile responses
            case QuestionFormat.SliderFloat:
                return getSliderFloatResponse();

            //Drop down selection
            case QuestionFormat.Dropdown:
                return getDropdownResponse();

            //text input
            case QuestionFormat.OpenEndedText:
                return getTextResponse();
            //multi-selection possible (i.e. 1-4 on a scale that the player can inc/dec for each depending on specific situation)     
            case QuestionFormat.MultipleToggle:
                return getMultiToggleResponse();
            //can only select one
            case QuestionFormat.Button:
                return getButtonResponse();

            case QuestionFormat.YesNoToggle:
                return getYesNoToggleResponse();
        }
        return "default";

    }

    private string getToggleResponse()
    {
        Toggle[] toggles = this.GetComponentsInChildren<Toggle>();
        // Answers are 1-based in child order; nothing selected returns an empty string.
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].isOn)
            {
                return (i + 1).ToString();
            }
        }
        return "";
    }

    private string getLikertToggleResponse()
    {
        Toggle[] toggles = this.GetComponentsInChildren<Toggle>();
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].isOn)
            {
                // Reversed scale: with 5 toggles the first child gives "5" and the last gives "1".
                return (toggles.Length - i).ToString();
            }
        }
        return "";
    }

    private string getYesNoToggleResponse()
    {
        Toggle[] toggles = this.GetComponentsInChildren<Toggle>();


        // The first child is Yes ("1"), any other selected child is No ("0").
        for (int i = 0; i < toggles.Length; i++)
        {
            //find the one that is active
            if (toggles[i].isOn)
            {
                //return 1 if yes
                if (i == 0)
                    return "1";
                else
                    //return 0 if no 
                    return "0";
            }

        }
        return "";
    }

    private string getSliderIntegerResponse()
    {
        // this returns the value through int representation (i.e. 0 1 2 3 4)
        return this.GetComponentInChildren<Slider>().value.ToString();
    }

    private string getSliderFloatResponse()
    {
        // this returns a percentage, 0 - 100 inc
        return ((int)(this.GetComponentInChildren<Slider>().normalizedValue * 100)).ToString();
    }

    private string getDropdownResponse()
    {
        // Dropdown index is 0-based, unlike the toggle and button answers.
        return this.GetComponentInChildren<TMP_Dropdown>().value.ToString();
    }

    private string getTextResponse()
    {
        return this.GetComponentInChildren<TMP_InputField>().text;
    }

    private string getMultiToggleResponse()
    {
        Toggle[] toggles = this.GetComponentsInChildren<Toggle>();
        //create a string that has all toggle values for backend
        string toReturn = string.Empty;
        //increment through toggles add append 1 or 0 to toReturn 
        //we need this in the form of "0,0,0,0,1" where each representation is a seperate question
        for (int i = 0; i < toggles.Length; i++)
        {
            // One entry per toggle in child order, e.g. three toggles with only the second on
            // gives "0,1,0".
            if (toggles[i].isOn)
            {
                toReturn += "1,";
            }
            else
            {
                toReturn += "0,";
            }
        }
        //ignore the very last element since we dont need that comma after
        return toReturn.TrimEnd(',');
    }

    private string getButtonResponse()
    {
        Button[] buttons = this.GetComponentsInChildren<Button>();
        //return the int value of the most recently pressed button
        for (int i = 0; i < buttons.Length; i++)
        {
            // Matches the object saved by saveButtonResponse; if no button was pressed, returns an
            // empty string.
            if (buttons[i].gameObject == this.mostRecentlyPressedButton)
            {
                return (i + 1).ToString();
            }
        }
        return "";
    }


    /// <summary>
    /// Must be wired to each button's click so the selected object is captured at the moment of the
    /// press.
    /// </summary>
    public void saveButtonResponse()
    {
        //store the gameobject for the button to the variable
        mostRecentlyPressedButton = EventSystem.current.currentSelectedGameObject;
    }
}
