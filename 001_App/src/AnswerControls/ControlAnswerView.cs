/*
 * Generic base for answer views that each own a single Windows Forms control of type T. A subclass
 * constructor builds the control and stores it through SpecificControl, and the base then exposes
 * it as a plain Control.
 */
using System.Windows.Forms;

using Survey.Models;

using Survey.Views.WinForms.Answers;

namespace AnswerControls
{
    internal abstract class ControlAnswerView<T> : AnswerView where T : Control
    {
        private T specificControl;

        protected ControlAnswerView(Answer answer)
            : base(answer)
        {
        }

        public override Answer Answer
        {
            get
            {
                // The stored answer is returned unchanged; a subclass can override this to copy
                // the control's state into it first.
                return answer;
            }
        }

        public override Control Control
        {
            get
            {
                // Stays null until a subclass constructor assigns SpecificControl.
                return SpecificControl;
            }
        }

        protected T SpecificControl
        {
            get
            {
                return specificControl;
            }
            set
            {
                specificControl = value;
            }
        }
    }
}
