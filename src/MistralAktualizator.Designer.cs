namespace MistralAktualizator
{
    partial class MistralAktualizator
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MistralAktualizator));
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.lVersion = new System.Windows.Forms.Label();
			this.lNazwaLicencji = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.bPowtorz = new System.Windows.Forms.Button();
			this.bAnuluj = new System.Windows.Forms.Button();
			this.pbPostepOperacji = new System.Windows.Forms.ProgressBar();
			this.lOpisOperacji = new System.Windows.Forms.Label();
			this.lRozmiarOperacji = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbInstancja = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// linkLabel2
			// 
			this.linkLabel2.AutoSize = true;
			this.linkLabel2.Location = new System.Drawing.Point(311, 126);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(118, 13);
			this.linkLabel2.TabIndex = 22;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "wsparcie@vendor.example";
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(311, 109);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(128, 13);
			this.linkLabel1.TabIndex = 21;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "http://www.vendor.example/";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(228, 126);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(55, 13);
			this.label4.TabIndex = 20;
			this.label4.Text = "Wsparcie:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(228, 109);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(77, 13);
			this.label3.TabIndex = 19;
			this.label3.Text = "Strona WWW:";
			// 
			// lVersion
			// 
			this.lVersion.AutoSize = true;
			this.lVersion.Location = new System.Drawing.Point(228, 69);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(58, 13);
			this.lVersion.TabIndex = 18;
			this.lVersion.Text = "Wersja 1.0";
			// 
			// lNazwaLicencji
			// 
			this.lNazwaLicencji.AutoSize = true;
			this.lNazwaLicencji.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lNazwaLicencji.Location = new System.Drawing.Point(228, 48);
			this.lNazwaLicencji.Name = "lNazwaLicencji";
			this.lNazwaLicencji.Size = new System.Drawing.Size(59, 18);
			this.lNazwaLicencji.TabIndex = 17;
			this.lNazwaLicencji.Text = "Mistral";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(12, 51);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(210, 88);
			this.pictureBox1.TabIndex = 16;
			this.pictureBox1.TabStop = false;
			// 
			// bPowtorz
			// 
			this.bPowtorz.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bPowtorz.Location = new System.Drawing.Point(283, 201);
			this.bPowtorz.Name = "bPowtorz";
			this.bPowtorz.Size = new System.Drawing.Size(75, 23);
			this.bPowtorz.TabIndex = 15;
			this.bPowtorz.Text = "Aktualizuj";
			this.bPowtorz.UseVisualStyleBackColor = true;
			this.bPowtorz.Click += new System.EventHandler(this.bPowtorz_Click);
			// 
			// bAnuluj
			// 
			this.bAnuluj.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bAnuluj.Location = new System.Drawing.Point(364, 201);
			this.bAnuluj.Name = "bAnuluj";
			this.bAnuluj.Size = new System.Drawing.Size(75, 23);
			this.bAnuluj.TabIndex = 14;
			this.bAnuluj.Text = "Anuluj";
			this.bAnuluj.UseVisualStyleBackColor = true;
			this.bAnuluj.Click += new System.EventHandler(this.bAnuluj_Click);
			// 
			// pbPostepOperacji
			// 
			this.pbPostepOperacji.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pbPostepOperacji.Location = new System.Drawing.Point(12, 172);
			this.pbPostepOperacji.Name = "pbPostepOperacji";
			this.pbPostepOperacji.Size = new System.Drawing.Size(427, 23);
			this.pbPostepOperacji.TabIndex = 13;
			// 
			// lOpisOperacji
			// 
			this.lOpisOperacji.BackColor = System.Drawing.Color.Transparent;
			this.lOpisOperacji.Location = new System.Drawing.Point(12, 156);
			this.lOpisOperacji.Name = "lOpisOperacji";
			this.lOpisOperacji.Size = new System.Drawing.Size(293, 13);
			this.lOpisOperacji.TabIndex = 12;
			this.lOpisOperacji.Text = " Opis";
			// 
			// lRozmiarOperacji
			// 
			this.lRozmiarOperacji.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lRozmiarOperacji.BackColor = System.Drawing.Color.Transparent;
			this.lRozmiarOperacji.Location = new System.Drawing.Point(311, 156);
			this.lRozmiarOperacji.Name = "lRozmiarOperacji";
			this.lRozmiarOperacji.Size = new System.Drawing.Size(128, 13);
			this.lRozmiarOperacji.TabIndex = 23;
			this.lRozmiarOperacji.Text = "KB / KB";
			this.lRozmiarOperacji.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(124, 13);
			this.label1.TabIndex = 24;
			this.label1.Text = "Aktualizowana instancja:";
			// 
			// cbInstancja
			// 
			this.cbInstancja.DisplayMember = "Nazwa";
			this.cbInstancja.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbInstancja.FormattingEnabled = true;
			this.cbInstancja.Location = new System.Drawing.Point(142, 12);
			this.cbInstancja.Name = "cbInstancja";
			this.cbInstancja.Size = new System.Drawing.Size(297, 21);
			this.cbInstancja.TabIndex = 25;
			this.cbInstancja.ValueMember = "Hash";
			this.cbInstancja.SelectedIndexChanged += new System.EventHandler(this.cbInstancja_SelectedIndexChanged);
			// 
			// MistralAktualizator
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(451, 236);
			this.Controls.Add(this.cbInstancja);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lOpisOperacji);
			this.Controls.Add(this.lRozmiarOperacji);
			this.Controls.Add(this.linkLabel2);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.lNazwaLicencji);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.bPowtorz);
			this.Controls.Add(this.bAnuluj);
			this.Controls.Add(this.pbPostepOperacji);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MistralAktualizator";
			this.Text = "Mistral - aktualizator";
			this.Shown += new System.EventHandler(this.MistralAktualizator_Shown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion


    }
}
