/*
 * Shows one survey answer as an auto-sized check box and reports every tick or untick through the
 * base view's answer-changed notification.
 */
using System.Windows.Forms;

namespace AnswerControls
{
    internal class CheckBoxAnswerView : ControlAnswerView<CheckBox>
    {
        public CheckBoxAnswerView(Survey.Models.Answer answer)
            : base(answer)
        {
            var checkBox = new CheckBox();
            checkBox.Name = answer.Id.ToString();
            checkBox.AutoSize = true;
            checkBox.Text = answer.Text;
            checkBox.UseVisualStyleBackColor = true;
            // PreferredSize is read only after Text and AutoSize are set, so the starting size
            // fits the caption.
            checkBox.Size = checkBox.PreferredSize;
            checkBox.CheckedChanged += OnCheckedChanged;
            SpecificControl = checkBox;
        }

        /// <summary>
        /// The answer counts as given only while the box is ticked.
        /// </summary>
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
