namespace MistralAktualizator
{
    partial class Error
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Error));
            this.lTrescBledu = new System.Windows.Forms.Label();
            this.tbTrescBledu = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bZamknij = new System.Windows.Forms.Button();
            this.lPokazUkryj = new System.Windows.Forms.LinkLabel();
            this.bKopiuj = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lTrescBledu
            // 
            this.lTrescBledu.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lTrescBledu.Location = new System.Drawing.Point(84, 12);
            this.lTrescBledu.Name = "lTrescBledu";
            this.lTrescBledu.Size = new System.Drawing.Size(432, 66);
            this.lTrescBledu.TabIndex = 0;
            this.lTrescBledu.Text = "trescBledu";
            // 
            // tbTrescBledu
            // 
            this.tbTrescBledu.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbTrescBledu.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbTrescBledu.Location = new System.Drawing.Point(12, 110);
            this.tbTrescBledu.Multiline = true;
            this.tbTrescBledu.Name = "tbTrescBledu";
            this.tbTrescBledu.ReadOnly = true;
            this.tbTrescBledu.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbTrescBledu.Size = new System.Drawing.Size(504, 0);
            this.tbTrescBledu.TabIndex = 2;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(66, 66);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // bZamknij
            // 
            this.bZamknij.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bZamknij.Location = new System.Drawing.Point(441, 81);
            this.bZamknij.Name = "bZamknij";
            this.bZamknij.Size = new System.Drawing.Size(75, 23);
            this.bZamknij.TabIndex = 4;
            this.bZamknij.Text = "Zamknij";
            this.bZamknij.UseVisualStyleBackColor = true;
            this.bZamknij.Click += new System.EventHandler(this.bZamknij_Click);
            // 
            // lPokazUkryj
            // 
            this.lPokazUkryj.AutoSize = true;
            this.lPokazUkryj.Location = new System.Drawing.Point(9, 86);
            this.lPokazUkryj.Name = "lPokazUkryj";
            this.lPokazUkryj.Size = new System.Drawing.Size(119, 13);
            this.lPokazUkryj.TabIndex = 5;
            this.lPokazUkryj.TabStop = true;
            this.lPokazUkryj.Text = "Pokaż szczegóły błędu";
            this.lPokazUkryj.Click += new System.EventHandler(this.lPokazUkryj_Click);
            // 
            // bKopiuj
            // 
            this.bKopiuj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bKopiuj.Location = new System.Drawing.Point(329, 81);
            this.bKopiuj.Name = "bKopiuj";
            this.bKopiuj.Size = new System.Drawing.Size(187, 23);
            this.bKopiuj.TabIndex = 6;
            this.bKopiuj.Text = "Kopiuj szczegóły błędu do schowka";
            this.bKopiuj.UseVisualStyleBackColor = true;
            this.bKopiuj.Visible = false;
            this.bKopiuj.Click += new System.EventHandler(this.bKopiuj_Click);
            // 
            // Error
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(528, 116);
            this.Controls.Add(this.lPokazUkryj);
            this.Controls.Add(this.bZamknij);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tbTrescBledu);
            this.Controls.Add(this.lTrescBledu);
            this.Controls.Add(this.bKopiuj);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Error";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Błąd";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lTrescBledu;
        private System.Windows.Forms.TextBox tbTrescBledu;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bZamknij;
        private System.Windows.Forms.LinkLabel lPokazUkryj;
        private System.Windows.Forms.Button bKopiuj;
    }
}
