/*
 * Shows an error message with an icon and a link that expands the window to reveal a read-only box
 * of full details and a copy-to-clipboard button. The constructor puts the short message in the
 * label, and the message followed by the whole exception chain in the text box. The link handler
 * switches between the collapsed and expanded layouts, tracked by the minimized flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MistralAktualizator
{
    public partial class Error : Form
    {

        /// <summary>
        /// Stays true while the details box is collapsed; it starts true to match the small initial
        /// client size.
        /// </summary>
        private bool minimized = true;

        public Error(string trescBledu, Exception ex)
        {
            InitializeComponent();

            this.lTrescBledu.Text = trescBledu;
            this.tbTrescBledu.Text = trescBledu + GetException(ex);
        }

        /// <summary>
        /// Formats the message, source and stack trace, then recurses on InnerException so each
        /// nested exception is appended in order. A null exception ends the chain with an empty
        /// string.
        /// </summary>
        private string GetException(Exception ex)
        {
            if (ex == null)
                return "";
            else
                return "\r\n\r\n"
                    + "--- Exception:\r\n\r\n" + ex.Message + "\r\n\r\n"
                    + "--- Source:\r\n\r\n" + ex.Source + "\r\n\r\n"
                    + "--- Stack trace:\r\n\r\n" + ex.StackTrace
                    + GetException(ex.InnerException);
        }


        private void lPokazUkryj_Click(object sender, EventArgs e)
        {
            if (minimized == true)
            {
                // Collapsed height is 154 and expanded height is 500, a gain of 346, so moving Top
                // up by half of that (173) keeps the window centred where it was.
                this.Top = this.Top - 173;
                this.Height = 500;
                this.tbTrescBledu.Visible = true;
                // Fills the height below the box's top edge, leaving 38 pixels at the bottom for
                // the copy button row.
                this.tbTrescBledu.Height = this.ClientSize.Height - this.tbTrescBledu.Top - 38;
                this.bKopiuj.Visible = true;
                this.lPokazUkryj.Text = "Ukryj szczegóły błędu";

            }
            else
            {
                this.Top = this.Top + 173;
                this.Height = 154;
                this.tbTrescBledu.Visible = false;
                this.bKopiuj.Visible = false;
                this.lPokazUkryj.Text = "Pokaż szczegóły błędu";
            }
            minimized = !minimized;
        }

        private void bKopiuj_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.tbTrescBledu.Text);
        }

        private void bZamknij_Click(object sender, EventArgs e)
        {
            Close();
        }



    }
}
