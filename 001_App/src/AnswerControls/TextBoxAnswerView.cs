/*
 * Shows a free-text answer as a multiline text box that stretches sideways with its container, and
 * copies the typed text back into the answer each time Answer is read.
 */
using System.Windows.Forms;

using Survey.Models;

namespace AnswerControls
{
    internal class TextBoxAnswerView : ControlAnswerView<TextBox>
    {
        public TextBoxAnswerView(Survey.Models.Answer answer)
            : base(answer)
        {
            var textBox = new TextBox();
            textBox.Multiline = true;
            textBox.AcceptsReturn = true;
            textBox.Height = 100;
            textBox.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBox.Name = answer.Id.ToString();
            // Any text the answer already holds fills the box at the start.
            textBox.Text = answer.Text;
            SpecificControl = textBox;
        }

        public override Answer Answer
        {
            get
            {
                // Reading Answer changes the answer object, so callers get the current text
                // without any separate save step.
                answer.Text = Control.Text;
                return answer;
            }
        }

        public override bool IsAnswered()
        {
            // An empty box still counts as answered.
            return true;
        }
    }
}
