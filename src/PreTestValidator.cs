using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Single-page pre-test form; the button stays clickable and only its colour signals completeness.
/// </summary>
public class PreTestValidator : MonoBehaviour
{
    public TMP_InputField[] inputFields; // Array of text input fields
    public Button continueButton;        // Single continue button
    public ToggleGroup[] likertToggleGroups; // Array of ToggleGroups for Likert scale questions
    public PreTestSubmit preTestSubmit;  // Reference to the PreTestSubmit script
    public GameObject popupPanel;  // Reference to the Popup Panel
    public TextMeshProUGUI popupText;  // Reference to the Popup Text
    public Button popupCloseButton;  // Reference to the Close Button on the popup

    private Color originalButtonColor;
    private Color grayedOutButtonColor = Color.gray; // Grayed-out color remains gray
    private bool isSubmitting = false; // Set when the upload starts, so further clicks send nothing

    void Start()
    {
        // Store the initial color of the button
        originalButtonColor = continueButton.image.color;
        continueButton.onClick.AddListener(OnContinueButtonClicked);

        continueButton.interactable = true;  // Button is always clickable


        // Attach listeners to the input fields to monitor when answers are typed
        foreach (var inputField in inputFields)
        {
            inputField.onValueChanged.AddListener((string value) => ValidateForm());
        }

        // Attach listeners to the toggles in each ToggleGroup to monitor when an option is selected
        foreach (var toggleGroup in likertToggleGroups)
        {
            // Get the Toggles within the ToggleGroup and attach listeners
            foreach (var toggle in toggleGroup.GetComponentsInChildren<Toggle>())
            {
                toggle.onValueChanged.AddListener((bool isOn) => ValidateForm());
            }
        }

        
        // Set listener for popup close button
        if (popupCloseButton != null)
            popupCloseButton.onClick.AddListener(ClosePopup);

        // Ensure the popup is initially inactive
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }

        ValidateForm(); // Initial form validation to check if all fields are filled
    }


    // Method to validate if all input fields and ToggleGroups are filled
    void ValidateForm()
    {
        // Stops at the first blank answer; toggle groups are checked only if every text field is
        // filled.
        bool allFieldsFilled = true;

        // Check if all input fields are filled
        foreach (var inputField in inputFields)
        {
            if (string.IsNullOrEmpty(inputField.text))
            {
                allFieldsFilled = false;
                break;
            }
        }

        // Check if all ToggleGroups have an option selected
        if (allFieldsFilled)
        {
            foreach (var toggleGroup in likertToggleGroups)
            {
                if (!toggleGroup.AnyTogglesOn())  // If no toggles are selected in the group
                {
                    allFieldsFilled = false;
                    break;
                }
            }
        }

        UpdateButtonAppearance(allFieldsFilled); // Update button appearance
    }



    // Method to update the appearance of the continue button based on form completeness
    void UpdateButtonAppearance(bool formComplete)
    {
        if (formComplete)
        {
            // Set the button to its original color and text color
            continueButton.image.color = originalButtonColor;
            TextMeshProUGUI buttonText = continueButton.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.color = Color.white; // Original color for the text
            }
        }
        else
        {
            // Gray out the button and its text
            continueButton.image.color = grayedOutButtonColor;
            TextMeshProUGUI buttonText = continueButton.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.color = Color.gray; // Grayed-out color for the text
            }
        }
    }

   
    /// <summary>
    /// Repeats the checks locally because ValidateForm only updates the button and returns nothing.
    /// </summary>
    void OnContinueButtonClicked()
{
    ValidateForm();

    // Validate input fields and ToggleGroups when the continue button is clicked
    bool formComplete = true;

    foreach (var inputField in inputFields)
    {
        if (string.IsNullOrEmpty(inputField.text))
        {
            formComplete = false;
            break;
        }
    }

    if (formComplete)
    {
        foreach (var toggleGroup in likertToggleGroups)
        {
            if (!toggleGroup.AnyTogglesOn())
            {
                formComplete = false;
                break;
            }
        }
    }

    if (!formComplete)
    {
        ShowPopup("Please answer all questions before continuing. One or more questions are unanswered.");
        return;
    }

    ProceedToNextStep();
}

/// <summary>
/// Without a PreTestSubmit the scene still advances, skipping the upload.
/// </summary>
void ProceedToNextStep()
{
    if (preTestSubmit != null)
    {
        if (isSubmitting)
        {
            return;
        }
        isSubmitting = true;
        StartCoroutine(SubmitAndProceed());
    }
    else
    {
        SceneManager.LoadScene("HouseScene");
    }
}

/// <summary>
/// The scene is loaded only after the upload coroutine finishes, so the record ID is saved before
/// leaving.
/// </summary>
System.Collections.IEnumerator SubmitAndProceed()
{
    yield return StartCoroutine(preTestSubmit.sendResponsesCoroutine());
    SceneManager.LoadScene("HouseScene");
}

void ShowPopup(string message)
{
    if (popupPanel != null && popupText != null)
    {
        popupText.text = message;
        popupPanel.SetActive(true);
    }
    else
    {
        Debug.LogError("Popup panel or text is not assigned.");
    }
}

void ClosePopup()
{
    if (popupPanel != null)
    {
        popupPanel.SetActive(false);
    }
}
}
