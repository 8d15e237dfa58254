/*
 * Shows a chosen encoding or decoding of the input box's text in the read-only output box,
 * recomputed on every edit and every change of transform. The constructor builds the controls and
 * wires both events to DoTransform. DoTransform passes the combo box's text and the input to
 * Transform, then shows either the result or the exception's message. Transform picks the
 * conversion by the item's exact text, and byte conversions go through UTF-8.
 */
using System;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    /// <summary>
    /// Tools > Text Wizard: shows the text typed (or passed in) transformed by the chosen encoding or decoding (UTF-8).
    /// </summary>
    public class frmTextWizard : Form
    {
        internal TextBox txtInput, txtOutput;
        internal ComboBox cbxTransform;

        public frmTextWizard(string sDefaultInput)
        {
            Text = "Text Wizard";
            Size = new Size(600, 460);
            // With Manual, the form opens at its Location rather than at a place the system
            // chooses.
            StartPosition = FormStartPosition.Manual;
            Font fntMono = new Font(FontFamily.GenericMonospace, 9f);
            txtInput = new TextBox { Dock = DockStyle.Top, Height = 170, Multiline = true, ScrollBars = ScrollBars.Vertical, Font = fntMono, Text = sDefaultInput ?? string.Empty };
            cbxTransform = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
            cbxTransform.Items.AddRange(new object[] { "URLEncode", "URLDecode", "To Base64", "From Base64", "To Hex", "From Hex", "HTML Encode", "HTML Decode" });
            txtOutput = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = fntMono };
            // Docked controls are laid out from the last one added, so adding the Fill box first
            // and the input last puts the input on top, the combo box under it, and the output in
            // the rest.
            Controls.Add(txtOutput);
            Controls.Add(cbxTransform);
            Controls.Add(txtInput);
            txtInput.TextChanged += delegate { DoTransform(); };
            cbxTransform.SelectedIndexChanged += delegate { DoTransform(); };
            // Both handlers are already wired, so setting the index raises SelectedIndexChanged
            // and the default input is transformed before the form is shown.
            cbxTransform.SelectedIndex = 0;
            ActiveControl = txtInput;
        }

        private void DoTransform()
        {
            try
            {
                txtOutput.Text = Transform(cbxTransform.Text, txtInput.Text);
            }
            catch (Exception eX)
            {
                // Bad input, such as invalid Base64 or a non-hex digit, ends here as a message in
                // the output box.
                txtOutput.Text = "Cannot transform: " + eX.Message;
            }
        }

        private static string Transform(string sTransform, string sInput)
        {
            switch (sTransform)
            {
                case "URLEncode":
                    return WebUtility.UrlEncode(sInput);
                case "URLDecode":
                    return WebUtility.UrlDecode(sInput);
                case "To Base64":
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(sInput));
                case "From Base64":
                    // Trim drops surrounding spaces and line breaks, which
                    // Convert.FromBase64String would not accept at the ends.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(sInput.Trim()));
                case "To Hex":
                    // BitConverter writes "48-69" for "Hi"; replacing the dashes gives "48 69".
                    return BitConverter.ToString(Encoding.UTF8.GetBytes(sInput)).Replace('-', ' ');
                case "From Hex":
                    // Spaces, dashes and line breaks are stripped, so "48 69", "48-69" and wrapped
                    // lines all read alike.
                    string sHex = sInput.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                    // Length / 2 rounds down, so with an odd count the last digit is left out:
                    // "4869A" gives two bytes.
                    byte[] arrBytes = new byte[sHex.Length / 2];
                    for (int i = 0; i < arrBytes.Length; i++)
                    {
                        arrBytes[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
                    }
                    return Encoding.UTF8.GetString(arrBytes);
                case "HTML Encode":
                    return WebUtility.HtmlEncode(sInput);
                // Every item without its own case, which here is only "HTML Decode", falls to the
                // default.
                default:
                    return WebUtility.HtmlDecode(sInput);
            }
        }
    }
}
