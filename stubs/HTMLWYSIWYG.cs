// Plain stand-in for the HTML editor control, which can't be had: a multi-line text box that holds
// the HTML. The Show... toolbar settings are kept but there is no toolbar.
using System;
using System.Windows.Forms;

namespace HTMLWYSIWYG
{
    public class htmlwysiwyg : UserControl
    {
        private readonly TextBox textBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
        private bool settingHTML;

        public htmlwysiwyg()
        {
            Controls.Add(textBox);
            textBox.TextChanged += (sender, e) => { if (!settingHTML && BodyChanged != null) BodyChanged(this, EventArgs.Empty); };
        }

        /// <summary>
        /// Raised when the user edits the text.
        /// </summary>
        public event EventHandler BodyChanged;

        public bool ShowFontSizeButton { get; set; }
        public bool ShowIndentButton { get; set; }
        public bool ShowOutdentButton { get; set; }
        public bool ShowNewButton { get; set; }
        public bool ShowPrintButton { get; set; }
        public bool ShowJustifyButton { get; set; }
        public bool ShowSeparators { get; set; }

        public string getHTML()
        {
            return textBox.Text;
        }

        public void setHTML(string html)
        {
            settingHTML = true;
            textBox.Text = html;
            settingHTML = false;
        }
    }
}
