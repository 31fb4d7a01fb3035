/*
 * Gates a multi-page survey: every input or toggle change re-checks only the current page's own
 * input fields and toggle groups, stores that page's result, and grays the next button while
 * anything is empty. The button stays clickable, so a click on an incomplete page turns on
 * highlighting, paints unanswered placeholders and question labels orange, and opens a popup. A
 * complete page advances through the page controller and drops highlighting, or on the last page
 * sends responses and loads MainMenu. Unhighlighting restores the colors captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class PostTestValidator : MonoBehaviour
{
    public TMP_InputField[] inputFields;
    public ToggleGroup[] likertToggleGroups;
    public Button nextButton;
    public Button previousButton;
    public PageController pageController;
    public Submit submit;
    public GameObject popupPanel;
    public TextMeshProUGUI popupText;
    public Button popupCloseButton;

    private Color originalButtonColor;
    private Color grayedOutButtonColor = Color.gray;
    /// <summary>
    /// One flag per page, indexed like pageController.pages; only ValidatePage writes it, and only
    /// for the page that is current at that moment.
    /// </summary>
    private bool[] pageCompletionStatus;

    /// <summary>
    /// Original label colors, keyed by the question text found beside each group in
    /// likertToggleGroups; unhighlighting a label that was never captured here only logs a warning.
    /// </summary>
    private Dictionary<TextMeshProUGUI, Color> toggleGroupTextOriginalColors = new Dictionary<TextMeshProUGUI, Color>();
    /// <summary>
    /// Original placeholder colors, filled only for fields listed in inputFields, not for every
    /// field a page contains.
    /// </summary>
    private Dictionary<Graphic, Color> inputFieldTextOriginalColors = new Dictionary<Graphic, Color>();
    private Color highlightTextColor = new Color(1f, 0.5f, 0f);
    /// <summary>
    /// Off until a click on an incomplete page; while it is off, ValidatePage still restores
    /// answered items but never paints missing ones.
    /// </summary>
    private bool shouldHighlightFields = false;

    void Start()
    {
        // Sized from the page list here, so pageController must be assigned and its pages set
        // before Start runs.
        pageCompletionStatus = new bool[pageController.pages.Length];

        if (previousButton != null)
        {
            previousButton.gameObject.SetActive(false);
        }

        nextButton.onClick.AddListener(OnNextButtonClicked);
        // The button is never disabled; its color only signals completeness, and
        // OnNextButtonClicked makes the real decision.
        nextButton.interactable = true;
        originalButtonColor = nextButton.image.color;

        foreach (var field in inputFields)
        {
            Graphic placeholder = field.placeholder;
            if (placeholder != null)
            {
                inputFieldTextOriginalColors[placeholder] = placeholder.color;
            }
            else
            {
                Debug.LogWarning("No placeholder graphic found for input field: " + field.name);
            }
            // The string value is ignored because ValidatePage rereads every field of the current
            // page.
            field.onValueChanged.AddListener((value) => ValidatePage());
        }

        foreach (var toggleGroup in likertToggleGroups)
        {
            TextMeshProUGUI questionText = GetQuestionTextFromToggleGroup(toggleGroup);
            if (questionText != null)
            {
                toggleGroupTextOriginalColors[questionText] = questionText.color;
            }
            else
            {
                Debug.LogWarning("No question text found for ToggleGroup: " + toggleGroup.name);
            }

            foreach (var toggle in toggleGroup.GetComponentsInChildren<Toggle>())
            {
                toggle.onValueChanged.AddListener((value) => ValidatePage());
            }
        }

        if (popupCloseButton != null)
        {
            popupCloseButton.onClick.AddListener(ClosePopup);
        }

        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }

        ValidatePage();
    }

    void ValidatePage()
    {
        // Fields are found under the current page object itself, not taken from the inspector
        // arrays, so each page is judged only by its own children.
        int currentPageIndex = pageController.GetCurrentPageIndex();
        GameObject currentPage = pageController.pages[currentPageIndex];

        bool pageComplete = true;

        var inputFields = currentPage.GetComponentsInChildren<TMP_InputField>();
        foreach (var field in inputFields)
        {
            // Any empty text counts as unanswered, while whitespace counts as an answer.
            if (string.IsNullOrEmpty(field.text))
            {
                pageComplete = false;
                if (shouldHighlightFields)
                {
                    HighlightInputField(field);
                }
            }
            else
            {
                UnhighlightInputField(field);
            }
        }

        var toggleGroups = currentPage.GetComponentsInChildren<ToggleGroup>();
        foreach (var toggleGroup in toggleGroups)
        {
            if (!toggleGroup.AnyTogglesOn())
            {
                pageComplete = false;
                if (shouldHighlightFields)
                {
                    HighlightToggleGroup(toggleGroup);
                }
            }
            else
            {
                UnhighlightToggleGroup(toggleGroup);
            }
        }

        pageCompletionStatus[currentPageIndex] = pageComplete;
        UpdateButtonAppearance(pageComplete);

        // With three pages the label reads Submit only at index 2 and is set back to Next at every
        // other index.
        if (currentPageIndex == pageController.pages.Length - 1)
        {
            ChangeNextButtonToSubmit();
        }
        else
        {
            ResetNextButtonText();
        }
    }

    void OnNextButtonClicked()
    {
        // The index is read before validating, and the first ValidatePage refreshes this page's
        // flag, so the decision uses its current answers rather than a flag left from the last
        // listener call.
        int currentPageIndex = pageController.GetCurrentPageIndex();

        ValidatePage();

        if (!pageCompletionStatus[currentPageIndex])
        {
            // Highlighting is switched on and the page is checked again, so the second pass paints
            // the unanswered items orange.
            shouldHighlightFields = true;
            ValidatePage();
            ShowPopup("Please answer all questions before continuing. One or more questions are unanswered.");
            return;
        }

        if (currentPageIndex == pageController.pages.Length - 1)
        {
            SubmitSurvey();
        }
        else
        {
            pageController.NextPage();
            // Cleared after moving, so the new page starts unmarked; this ValidatePage then checks
            // the new current page and sets its button state.
            shouldHighlightFields = false;
            ValidatePage();
        }
    }

    void SubmitSurvey()
    {
        if (submit != null)
        {
            // Responses are sent only when a Submit component is assigned, but the scene change
            // below happens either way.
            submit.sendResponses();
            Debug.Log("Survey Submitted!");
        }

        SceneManager.LoadScene("MainMenu");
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

    void UpdateButtonAppearance(bool pageComplete)
    {
        if (pageComplete)
        {
            nextButton.image.color = originalButtonColor;
            TextMeshProUGUI buttonText = nextButton.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.color = Color.white;
            }
        }
        else
        {
            nextButton.image.color = grayedOutButtonColor;
            TextMeshProUGUI buttonText = nextButton.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.color = Color.gray;
            }
        }
    }

    /// <summary>
    /// Recolors only the placeholder graphic, which TextMeshPro shows while the field is empty, so
    /// typed text itself is never tinted.
    /// </summary>
    void HighlightInputField(TMP_InputField inputField)
    {
        Graphic placeholder = inputField.placeholder;
        if (placeholder != null)
        {
            placeholder.color = highlightTextColor;
        }
    }

    void UnhighlightInputField(TMP_InputField inputField)
    {
        Graphic placeholder = inputField.placeholder;
        if (placeholder != null)
        {
            // Fields not listed in inputFields were never captured in Start, so they keep their
            // current color and a warning is logged.
            if (inputFieldTextOriginalColors.ContainsKey(placeholder))
            {
                placeholder.color = inputFieldTextOriginalColors[placeholder];
            }
            else
            {
                Debug.LogWarning("Original color not found for input field placeholder graphic: " + placeholder.name);
            }
        }
    }

    void HighlightToggleGroup(ToggleGroup toggleGroup)
    {
        TextMeshProUGUI questionText = GetQuestionTextFromToggleGroup(toggleGroup);
        if (questionText != null)
        {
            questionText.color = highlightTextColor;
        }
        else
        {
            Debug.LogWarning("No question text found for ToggleGroup highlighting.");
        }
    }

    void UnhighlightToggleGroup(ToggleGroup toggleGroup)
    {
        TextMeshProUGUI questionText = GetQuestionTextFromToggleGroup(toggleGroup);
        if (questionText != null)
        {
            if (toggleGroupTextOriginalColors.ContainsKey(questionText))
            {
                questionText.color = toggleGroupTextOriginalColors[questionText];
            }
            else
            {
                Debug.LogWarning("Original color not found for toggle group text: " + questionText.name);
            }
        }
    }

    /// <summary>
    /// Returns the first sibling, in hierarchy order under the same parent, that carries a
    /// TextMeshProUGUI; a parent with children Label (text) and Group gives Label, and a group with
    /// no parent or no text sibling yields null.
    /// </summary>
    TextMeshProUGUI GetQuestionTextFromToggleGroup(ToggleGroup toggleGroup)
    {
        Transform toggleGroupTransform = toggleGroup.transform;
        Transform parentTransform = toggleGroupTransform.parent;

        if (parentTransform != null)
        {
            foreach (Transform sibling in parentTransform)
            {
                if (sibling != toggleGroupTransform)
                {
                    TextMeshProUGUI questionText = sibling.GetComponent<TextMeshProUGUI>();
                    if (questionText != null)
                    {
                        return questionText;
                    }
                }
            }
        }

        return null;
    }

    void ChangeNextButtonToSubmit()
    {
        TextMeshProUGUI buttonText = nextButton.GetComponentInChildren<TextMeshProUGUI>();
        if (buttonText != null)
        {
            buttonText.text = "Submit";
        }
    }

    void ResetNextButtonText()
    {
        TextMeshProUGUI buttonText = nextButton.GetComponentInChildren<TextMeshProUGUI>();
        if (buttonText != null)
        {
            buttonText.text = "Next";
        }
    }
}
