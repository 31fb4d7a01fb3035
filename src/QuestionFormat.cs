/// <summary>
/// How a question's answer is read from its widgets; SelectQuestionType marks a question whose
/// format was never chosen.
/// </summary>
public enum QuestionFormat
{
    SelectQuestionType,
    Toggle,
    LikertToggle,
    SliderInteger,
    SliderFloat,
    Dropdown,
    OpenEndedText,
    MultipleToggle,
    Button,
    YesNoToggle
}
