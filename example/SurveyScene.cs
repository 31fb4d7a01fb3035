// Does the Unity engine's part for the questionnaire scenes: builds a scene's objects, wires them as
// the inspector would, starts them, applies typed answers and presses the buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Stands in for the engine around one questionnaire scene: a factory method builds and wires the
/// objects, then Start, Answer and Continue are called in that order, as Main does, and the public
/// fields let the caller read the outcome.
/// </summary>
public class SurveyScene
{
    /// <summary>
    /// Unanswered counts a question as marked only when one of its texts has exactly this colour;
    /// Color compares field by field, so a near shade such as (1, 0.49, 0) does not count.
    /// </summary>
    public static readonly Color Orange = new Color(1f, 0.5f, 0f);

    public readonly string sceneName;
    public readonly List<Questions> questions = new List<Questions>();
    public RecordIDManager recordIDManager;
    public PageController pageController;
    public Submit submit;
    public Button button;
    public GameObject popupPanel;
    public TextMeshProUGUI popupText;
    public Button popupCloseButton;
    /// <summary>
    /// Every object Make creates, in creation order, which is also the order in which Start reaches
    /// them.
    /// </summary>
    private readonly List<GameObject> objects = new List<GameObject>();

    public static int Main(string[] args)
    {
        // The default points at the api/ path under RedcapServer's own default prefix.
        string apiPath = Environment.GetEnvironmentVariable("REDCAP_API_URL") ?? "http://localhost:5080/api/?";
        string command = args.Length > 0 ? args[0] : "";
        if (command == "reset")
        {
            // Runs outside any scene: no SurveyScene is built, so nothing is started.
            new GameObject("ResetButton").AddComponent<resetPP>().resetPlayerPrefs();
            Console.WriteLine("Saved record ID cleared.");
            return 0;
        }
        if (command != "pretest" && command != "posttest")
        {
            Console.WriteLine("usage: example (pretest | posttest) NAME=VALUE... | reset");
            return 2;
        }

        SurveyScene scene = command == "pretest" ? PreTest(apiPath) : PostTest(apiPath, "PostTest");
        // Start comes before any answer so that listeners a component adds in its Start receive
        // the change events the widgets raise when Answer sets them.
        scene.Start();
        foreach (string answer in args.Skip(1))
        {
            // Splitting at the first '=' only lets a value hold '=': "pretestopenended_1=a=b"
            // answers pretestopenended_1 with "a=b"; an argument with no '=' gives one part and is
            // refused.
            string[] parts = answer.Split('=', 2);
            // Names are checked here because Answer looks a question up with First, which throws
            // on an unknown name.
            if (parts.Length < 2 || !scene.questions.Any(q => q.REDCAP_VAR_NAME == parts[0]))
            {
                Console.WriteLine("No question answers " + answer + "; the questions: "
                    + string.Join(", ", scene.questions.Select(q => q.REDCAP_VAR_NAME)));
                return 2;
            }
            scene.Answer(parts[0], parts[1]);
        }
        scene.Continue();

        if (scene.popupPanel.activeSelf)
        {
            Console.WriteLine("Popup: " + scene.popupText.text);
        }
        List<string> unanswered = scene.Unanswered();
        if (unanswered.Any())
        {
            Console.WriteLine("Marked unanswered: " + string.Join(", ", unanswered));
        }
        Console.WriteLine("Button: " + scene.button.GetComponentInChildren<TextMeshProUGUI>().text
            + (scene.button.image.color == Color.gray ? " (greyed)" : ""));
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        return 0;
    }

    private SurveyScene(string sceneName)
    {
        this.sceneName = sceneName;
        // Loading first makes the active scene name equal sceneName, the test Continue uses to see
        // that the scene has changed.
        SceneManager.LoadScene(sceneName);
        // Made before any other object so that EventSystem.current, set in its Awake when it is
        // added, exists for Press.
        Make("EventSystem", null).AddComponent<EventSystem>();
        recordIDManager = Make("RecordIDManager", null).AddComponent<RecordIDManager>();
        popupPanel = Make("PopupPanel", null);
        popupText = Make("PopupText", popupPanel.transform).AddComponent<TextMeshProUGUI>();
        // The popup's text and close button are both children of the panel.
        popupCloseButton = AddButton(popupPanel.transform, "Close");
    }

    /// <summary>
    /// The pre-test scene: a yes/no question and three open questions on one page.
    /// </summary>
    public static SurveyScene PreTest(string apiPath)
    {
        SurveyScene scene = new SurveyScene("PreTest");
        Transform form = scene.Make("Form", null).transform;
        // Two toggles, so the yes/no answer is given as 1 or 2.
        scene.AddQuestion(form, "pretestyesno", QuestionFormat.YesNoToggle, 2);
        for (int i = 1; i <= 3; i++)
        {
            scene.AddQuestion(form, "pretestopenended_" + i, QuestionFormat.OpenEndedText, 0);
        }

        PreTestSubmit preTestSubmit = scene.Make("PreTestSubmit", null).AddComponent<PreTestSubmit>();
        preTestSubmit.API_PATH = apiPath;
        // A copy taken after all four questions exist; later changes to scene.questions do not
        // reach it.
        preTestSubmit.preTestQuestions = new List<Questions>(scene.questions);

        PreTestValidator validator = scene.Make("PreTestValidator", null).AddComponent<PreTestValidator>();
        // Gathered only now, after every question is added, since each call searches the questions
        // present at that moment; the yes/no group is among the groups passed as Likert groups.
        validator.inputFields = scene.InputFields();
        validator.likertToggleGroups = scene.ToggleGroups();
        // The chained assignment gives validator and scene the same button, the one Continue
        // presses.
        validator.continueButton = scene.button = scene.AddButton(form, "Continue");
        validator.popupPanel = scene.popupPanel;
        validator.popupText = scene.popupText;
        validator.popupCloseButton = scene.popupCloseButton;
        validator.preTestSubmit = preTestSubmit;
        return scene;
    }

    /// <summary>
    /// The post-test scene: three Likert questions on the first page, two demographic questions on
    /// the second.
    /// </summary>
    public static SurveyScene PostTest(string apiPath, string sceneName)
    {
        // The scene name comes from the caller, so the same layout can be loaded under another
        // name; Main passes "PostTest".
        SurveyScene scene = new SurveyScene(sceneName);
        GameObject[] pages = { scene.Make("Page1", null), scene.Make("Page2", null) };
        for (int i = 1; i <= 3; i++)
        {
            // Five toggles each, answered 1 to 5.
            scene.AddQuestion(pages[0].transform, "likert" + i, QuestionFormat.LikertToggle, 5);
        }
        scene.AddQuestion(pages[1].transform, "posttestdemographic1", QuestionFormat.OpenEndedText, 0);
        // No options are built for the dropdown, so its answer is just the integer set on its
        // value.
        scene.AddQuestion(pages[1].transform, "posttestdemographic2", QuestionFormat.Dropdown, 0);

        scene.pageController = scene.Make("PageController", null).AddComponent<PageController>();
        scene.pageController.pages = pages;

        scene.submit = scene.Make("Submit", null).AddComponent<Submit>();
        scene.submit.API_PATH = apiPath;
        scene.submit.questions = new List<Questions>(scene.questions);

        PostTestValidator validator = scene.Make("PostTestValidator", null).AddComponent<PostTestValidator>();
        validator.inputFields = scene.InputFields();
        validator.likertToggleGroups = scene.ToggleGroups();
        // A null parent keeps Next outside both pages, so switching pages never hides it.
        validator.nextButton = scene.button = scene.AddButton(null, "Next");
        validator.pageController = scene.pageController;
        validator.submit = scene.submit;
        validator.popupPanel = scene.popupPanel;
        validator.popupText = scene.popupText;
        validator.popupCloseButton = scene.popupCloseButton;
        return scene;
    }

    /// <summary>
    /// Runs Start on every object of the scene, as the engine does once the scene is loaded.
    /// </summary>
    public void Start()
    {
        foreach (GameObject gameObject in objects)
        {
            // Start is called only on components that declare it; child objects are reached too,
            // since Make gave each its own entry in objects.
            gameObject.SendMessage("Start");
        }
    }

    /// <summary>
    /// The toggle at a 1-based position, the text, or the dropdown index, by the question's format.
    /// </summary>
    public void Answer(string name, string value)
    {
        // Throws if no question has this name.
        Questions question = questions.First(q => q.REDCAP_VAR_NAME == name);
        if (question.format == QuestionFormat.OpenEndedText)
        {
            // Setting text or isOn raises the widget's onValueChanged with the new value; setting
            // the value it already holds raises nothing.
            question.GetComponentInChildren<TMP_InputField>().text = value;
        }
        else if (question.format == QuestionFormat.Dropdown)
        {
            // The number is used as given: "0" selects the first entry.
            question.GetComponentInChildren<TMP_Dropdown>().value = int.Parse(value);
        }
        else
        {
            // Toggles are found depth-first in creation order, so "3" turns on Toggle3; "0" or a
            // position past the last throws, and a non-number makes int.Parse throw.
            question.GetComponentsInChildren<Toggle>()[int.Parse(value) - 1].isOn = true;
        }
    }

    public static void Press(Button pressed)
    {
        // Set before the click so that handlers asking which object is selected see this button.
        EventSystem.current.currentSelectedGameObject = pressed.gameObject;
        pressed.onClick.Invoke();
    }

    /// <summary>
    /// Presses Continue or Next until the scene changes or the popup shows.
    /// </summary>
    public void Continue()
    {
        // Pressed at least once; a press that neither loads another scene nor shows the popup,
        // such as one that only turns a page, leads to another press.
        do
        {
            Press(button);
        }
        while (SceneManager.GetActiveScene().name == sceneName && !popupPanel.activeSelf);
    }

    /// <summary>
    /// The questions whose label or placeholder is coloured as unanswered.
    /// </summary>
    public List<string> Unanswered()
    {
        // Searches every text under the question, the label and an input field's placeholder
        // alike, and lists names in question order.
        return questions
            .Where(q => q.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.color == Orange))
            .Select(q => q.REDCAP_VAR_NAME)
            .ToList();
    }

    private GameObject Make(string name, Transform parent)
    {
        GameObject gameObject = new GameObject(name);
        // Registering the object in objects is what lets Start reach it; an object built without
        // Make, like the reset object in Main, is never started.
        gameObject.transform.SetParent(parent);
        objects.Add(gameObject);
        return gameObject;
    }

    /// <summary>
    /// A question's object with its label beside its toggle group, input field or dropdown.
    /// </summary>
    private void AddQuestion(Transform parent, string name, QuestionFormat format, int toggles)
    {
        GameObject questionObject = Make(name, parent);
        Questions question = questionObject.AddComponent<Questions>();
        question.REDCAP_VAR_NAME = name;
        question.format = format;
        // The label shows the variable name, so a marked label can be traced to its question.
        Make("Label", questionObject.transform).AddComponent<TextMeshProUGUI>().text = name;

        if (format == QuestionFormat.OpenEndedText)
        {
            GameObject field = Make("InputField", questionObject.transform);
            // The placeholder is a text under the question, so Unanswered finds it when it is
            // coloured.
            field.AddComponent<TMP_InputField>().placeholder = Make("Placeholder", field.transform).AddComponent<TextMeshProUGUI>();
        }
        else if (format == QuestionFormat.Dropdown)
        {
            Make("Dropdown", questionObject.transform).AddComponent<TMP_Dropdown>();
        }
        else
        {
            GameObject group = Make("ToggleGroup", questionObject.transform);
            group.AddComponent<ToggleGroup>();
            // toggles is read only here; text and dropdown questions ignore it.
            for (int i = 1; i <= toggles; i++)
            {
                Make("Toggle" + i, group.transform).AddComponent<Toggle>();
            }
        }
        // Added last, after its widgets exist, so InputFields and ToggleGroups find them under the
        // question.
        questions.Add(question);
    }

    private Button AddButton(Transform parent, string label)
    {
        GameObject buttonObject = Make(label + "Button", parent);
        // The Image goes on before the Button so button.image, which looks on the same object,
        // finds it; Main reads its colour.
        buttonObject.AddComponent<Image>();
        // Main prints this label as the button's text.
        Make("Label", buttonObject.transform).AddComponent<TextMeshProUGUI>().text = label;
        return buttonObject.AddComponent<Button>();
    }

    private TMP_InputField[] InputFields()
    {
        // Searches each question in list order, so fields come in the order their questions were
        // added.
        return questions.SelectMany(q => q.GetComponentsInChildren<TMP_InputField>()).ToArray();
    }

    private ToggleGroup[] ToggleGroups()
    {
        return questions.SelectMany(q => q.GetComponentsInChildren<ToggleGroup>()).ToArray();
    }
}
