/*
 * Checks how Questions.getResponse turns each widget format into REDCap's coded string. Each case
 * builds a bare GameObject with the child toggles, slider, dropdown, input field or buttons it
 * needs, then reads the response directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The engine's state is static (PlayerPrefs, the active scene, EventSystem.current, RecordID).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class QuestionsTests
{
    [Fact]
    public void GetResponseReadsEachFormatInREDCapCoding()
    {
        // Toggle answers are 1-based positions, so with three toggles and index 1 on the result is
        // "2"; Likert counts down instead, so index 0 of five gives "5".
        Assert.Equal("2", Chosen(QuestionFormat.Toggle, 3, 1));
        Assert.Equal("5", Chosen(QuestionFormat.LikertToggle, 5, 0));
        Assert.Equal("1", Chosen(QuestionFormat.YesNoToggle, 2, 0));
        Assert.Equal("0", Chosen(QuestionFormat.YesNoToggle, 2, 1));
        // Multiple choice gives one 0 or 1 per toggle, joined by commas; no toggle on, or the
        // SelectQuestionType format, gives an empty string.
        Assert.Equal("0,1,0", Chosen(QuestionFormat.MultipleToggle, 3, 1));
        Assert.Equal("", Chosen(QuestionFormat.Toggle, 3, -1));
        Assert.Equal("", Chosen(QuestionFormat.SelectQuestionType, 3, 1));

        Questions slider = Question(QuestionFormat.SliderInteger);
        Slider widget = slider.gameObject.AddComponent<Slider>();
        widget.minValue = 2f;
        widget.maxValue = 6f;
        widget.value = 3f;
        Assert.Equal("3", slider.getResponse());
        // The integer slider reports its raw value, 3, while the float slider reports its place in
        // the range as a percent: (3 - 2) / (6 - 2) = 0.25, so "25".
        slider.format = QuestionFormat.SliderFloat;
        Assert.Equal("25", slider.getResponse());

        Questions dropdown = Question(QuestionFormat.Dropdown);
        dropdown.gameObject.AddComponent<TMP_Dropdown>().value = 2;
        Assert.Equal("2", dropdown.getResponse());

        Questions text = Question(QuestionFormat.OpenEndedText);
        text.gameObject.AddComponent<TMP_InputField>().text = "forty";
        Assert.Equal("forty", text.getResponse());

        Questions buttons = Question(QuestionFormat.Button);
        Button[] pressed = new Button[3];
        for (int i = 0; i < pressed.Length; i++)
        {
            pressed[i] = Child(buttons, "Button").AddComponent<Button>();
            pressed[i].onClick.AddListener(buttons.saveButtonResponse);
        }
        // Each button's click runs saveButtonResponse; the response is empty before any press, and
        // pressing the second button gives "2".
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Assert.Equal("", buttons.getResponse());
        SurveyScene.Press(pressed[1]);
        Assert.Equal("2", buttons.getResponse());
    }

    /// <summary>
    /// Adds the given number of child toggles with only index chosen turned on, so -1 leaves them
    /// all off.
    /// </summary>
    private static string Chosen(QuestionFormat format, int toggles, int chosen)
    {
        Questions question = Question(format);
        for (int i = 0; i < toggles; i++)
        {
            Child(question, "Toggle").AddComponent<Toggle>().isOn = i == chosen;
        }
        return question.getResponse();
    }

    private static Questions Question(QuestionFormat format)
    {
        Questions question = new GameObject("Question").AddComponent<Questions>();
        question.format = format;
        return question;
    }

    private static GameObject Child(Component parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
