/*
 * A fixed dialog that starts its text box at the given address; OK or Cancel closes it with that
 * result, and NewURL reads the box.
 */
using System.Windows.Forms;

namespace MGES2
{
    /// <summary>
    /// Asks for the search engine address; the query is appended to it, so it ends where the
    /// query belongs.
    /// </summary>
    internal class SearchEngineForm : System.Windows.Forms.Form
    {
        private TextBox textBox1;
        private Button okButton;
        private Button cancelButton;

        public SearchEngineForm(string url)
        {
            this.InitializeComponent();
            this.textBox1.Text = url;
        }

        public string NewURL
        {
            // Returns the box text after Cancel too.
            get { return this.textBox1.Text; }
        }

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(376, 20);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(232, 42);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(313, 42);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // SearchEngineForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(400, 77);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Set search engine";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
