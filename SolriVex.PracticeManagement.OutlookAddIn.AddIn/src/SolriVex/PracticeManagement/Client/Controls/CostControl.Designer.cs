namespace SolriVex.PracticeManagement.Client.Controls
{
    partial class CostControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbTimeDetails = new System.Windows.Forms.GroupBox();
            this.buttonCode = new System.Windows.Forms.Button();
            this.tbNarrative = new System.Windows.Forms.TextBox();
            this.tbAmount = new System.Windows.Forms.TextBox();
            this.tbScale = new System.Windows.Forms.TextBox();
            this.tbUnits = new System.Windows.Forms.TextBox();
            this.tbCode = new System.Windows.Forms.TextBox();
            this.labelScale = new System.Windows.Forms.Label();
            this.labelCode = new System.Windows.Forms.Label();
            this.labelUnits = new System.Windows.Forms.Label();
            this.labelAmount = new System.Windows.Forms.Label();
            this.labelActivity = new System.Windows.Forms.Label();
            this.gbTimeDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbTimeDetails
            // 
            this.gbTimeDetails.Controls.Add(this.buttonCode);
            this.gbTimeDetails.Controls.Add(this.tbNarrative);
            this.gbTimeDetails.Controls.Add(this.tbAmount);
            this.gbTimeDetails.Controls.Add(this.tbScale);
            this.gbTimeDetails.Controls.Add(this.tbUnits);
            this.gbTimeDetails.Controls.Add(this.tbCode);
            this.gbTimeDetails.Controls.Add(this.labelScale);
            this.gbTimeDetails.Controls.Add(this.labelCode);
            this.gbTimeDetails.Controls.Add(this.labelUnits);
            this.gbTimeDetails.Controls.Add(this.labelAmount);
            this.gbTimeDetails.Controls.Add(this.labelActivity);
            this.gbTimeDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbTimeDetails.Location = new System.Drawing.Point(0, 0);
            this.gbTimeDetails.Name = "gbTimeDetails";
            this.gbTimeDetails.Size = new System.Drawing.Size(450, 72);
            this.gbTimeDetails.TabIndex = 0;
            this.gbTimeDetails.TabStop = false;
            this.gbTimeDetails.Text = "Time Details";
            // 
            // buttonCode
            // 
            this.buttonCode.Location = new System.Drawing.Point(110, 19);
            this.buttonCode.Name = "buttonCode";
            this.buttonCode.Size = new System.Drawing.Size(25, 20);
            this.buttonCode.TabIndex = 3;
            this.buttonCode.Text = "...";
            this.buttonCode.UseVisualStyleBackColor = true;
            this.buttonCode.Click += new System.EventHandler(this.buttonCode_Click);
            // 
            // tbNarrative
            // 
            this.tbNarrative.Location = new System.Drawing.Point(60, 46);
            this.tbNarrative.Name = "tbNarrative";
            this.tbNarrative.Size = new System.Drawing.Size(370, 20);
            this.tbNarrative.TabIndex = 11;
            // 
            // tbAmount
            // 
            this.tbAmount.Location = new System.Drawing.Point(380, 19);
            this.tbAmount.Name = "tbAmount";
            this.tbAmount.Size = new System.Drawing.Size(50, 20);
            this.tbAmount.TabIndex = 9;
            this.tbAmount.Text = "0.00";
            this.tbAmount.Validated += new System.EventHandler(this.tbAmount_Validated);
            // 
            // tbScale
            // 
            this.tbScale.Location = new System.Drawing.Point(270, 19);
            this.tbScale.Name = "tbScale";
            this.tbScale.Size = new System.Drawing.Size(40, 20);
            this.tbScale.TabIndex = 7;
            this.tbScale.Text = "0";
            this.tbScale.Leave += new System.EventHandler(this.tbScale_Leave);
            this.tbScale.Validated += new System.EventHandler(this.tbScale_Validated);
            // 
            // tbUnits
            // 
            this.tbUnits.Location = new System.Drawing.Point(180, 19);
            this.tbUnits.Name = "tbUnits";
            this.tbUnits.Size = new System.Drawing.Size(40, 20);
            this.tbUnits.TabIndex = 5;
            this.tbUnits.Text = "0";
            this.tbUnits.Leave += new System.EventHandler(this.tbUnits_Leave);
            this.tbUnits.Validated += new System.EventHandler(this.tbUnits_Validated);
            // 
            // tbCode
            // 
            this.tbCode.Location = new System.Drawing.Point(60, 19);
            this.tbCode.Name = "tbCode";
            this.tbCode.Size = new System.Drawing.Size(50, 20);
            this.tbCode.TabIndex = 2;
            this.tbCode.Leave += new System.EventHandler(this.tbCode_Leave);
            this.tbCode.Validated += new System.EventHandler(this.tbCode_Validated);
            // 
            // labelScale
            // 
            this.labelScale.Location = new System.Drawing.Point(220, 19);
            this.labelScale.Name = "labelScale";
            this.labelScale.Size = new System.Drawing.Size(50, 20);
            this.labelScale.TabIndex = 6;
            this.labelScale.Text = "Scale:";
            this.labelScale.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelCode
            // 
            this.labelCode.Location = new System.Drawing.Point(10, 20);
            this.labelCode.Name = "labelCode";
            this.labelCode.Size = new System.Drawing.Size(50, 20);
            this.labelCode.TabIndex = 1;
            this.labelCode.Text = "Code:";
            this.labelCode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelUnits
            // 
            this.labelUnits.Location = new System.Drawing.Point(130, 19);
            this.labelUnits.Name = "labelUnits";
            this.labelUnits.Size = new System.Drawing.Size(50, 20);
            this.labelUnits.TabIndex = 4;
            this.labelUnits.Text = "Units:";
            this.labelUnits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelAmount
            // 
            this.labelAmount.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.labelAmount.Location = new System.Drawing.Point(316, 19);
            this.labelAmount.Name = "labelAmount";
            this.labelAmount.Size = new System.Drawing.Size(65, 20);
            this.labelAmount.TabIndex = 8;
            this.labelAmount.Text = "Amount: $";
            this.labelAmount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelActivity
            // 
            this.labelActivity.Location = new System.Drawing.Point(4, 46);
            this.labelActivity.Name = "labelActivity";
            this.labelActivity.Size = new System.Drawing.Size(56, 21);
            this.labelActivity.TabIndex = 10;
            this.labelActivity.Text = "Narrative:";
            this.labelActivity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CostControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbTimeDetails);
            this.Name = "CostControl";
            this.Size = new System.Drawing.Size(450, 72);
            this.gbTimeDetails.ResumeLayout(false);
            this.gbTimeDetails.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbTimeDetails;
        private System.Windows.Forms.Label labelCode;
        private System.Windows.Forms.Label labelUnits;
        private System.Windows.Forms.Label labelAmount;
        private System.Windows.Forms.Label labelActivity;
        private System.Windows.Forms.Label labelScale;
        private System.Windows.Forms.TextBox tbNarrative;
        private System.Windows.Forms.TextBox tbAmount;
        private System.Windows.Forms.TextBox tbScale;
        private System.Windows.Forms.TextBox tbUnits;
        private System.Windows.Forms.TextBox tbCode;
        private System.Windows.Forms.Button buttonCode;

    }
}
