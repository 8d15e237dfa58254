/*
 * Shows one survey answer as an auto-sized radio button and reports each change of its checked
 * state through the base view's answer-changed notification.
 */
using System.Windows.Forms;

namespace AnswerControls
{
    internal class RadioButtonAnswerView : ControlAnswerView<RadioButton>
    {
        public RadioButtonAnswerView(Survey.Models.Answer answer)
            : base(answer)
        {
            var radioButton = new RadioButton();
            radioButton.AutoSize = true;
            radioButton.Name = answer.Id.ToString();
            radioButton.Text = answer.Text;
            radioButton.UseVisualStyleBackColor = true;
            radioButton.Size = radioButton.PreferredSize;
            // CheckedChanged fires both when this button is selected and when choosing a sibling
            // in the same container clears it, so both changes raise a notification.
            radioButton.CheckedChanged += OnCheckedChanged;
            SpecificControl = radioButton;
        }

        public override bool IsAnswered()
        {
            return SpecificControl.Checked;
        }

        private void OnCheckedChanged(object sender, System.EventArgs e)
        {
            RaiseAnswerChanged();
        }
    }
}
