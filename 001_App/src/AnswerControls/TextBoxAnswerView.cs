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
            textBox.Text = answer.Text;
            SpecificControl = textBox;
        }

        public override Answer Answer
        {
            get
            {
                answer_0.Text = Control.Text;
                return answer_0;
            }
        }

        public override bool IsAnswered()
        {
            return true;
        }
    }
}
