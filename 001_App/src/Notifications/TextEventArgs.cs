using System;

namespace Notifications
{
    /// <summary>
    /// Text event args.
    /// </summary>
    internal class TextEventArgs : EventArgs
    {
        /// <summary>
        /// Private field. The text.
        /// </summary>
        private readonly string text;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="text">The text.</param>
        public TextEventArgs(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }
        }
    }
}
