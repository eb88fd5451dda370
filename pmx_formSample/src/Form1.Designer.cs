namespace pmx_formSample
{
    partial class Form1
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
            freeButton = new Button();
            torqueOnButton = new Button();
            setPosButton = new Button();
            getPosButton = new Button();
            baudrateComboBox = new ComboBox();
            idLabel = new Label();
            baudrateLabel = new Label();
            positionLabel = new Label();
            idNumericUpDown = new NumericUpDown();
            positionNumericUpDown = new NumericUpDown();
            textLabel = new Label();
            comLabel = new Label();
            openButton = new Button();
            closeButton = new Button();
            ((System.ComponentModel.ISupportInitialize)idNumericUpDown).BeginInit();
            ((System.ComponentModel.ISupportInitialize)positionNumericUpDown).BeginInit();
            SuspendLayout();
            // 
            // freeButton
            // 
            freeButton.Location = new Point(30, 110);
            freeButton.Name = "freeButton";
            freeButton.Size = new Size(100, 55);
            freeButton.TabIndex = 3;
            freeButton.Text = "Free";
            freeButton.UseVisualStyleBackColor = true;
            freeButton.Click += freeButton_Click;
            // 
            // torqueOnButton
            // 
            torqueOnButton.Location = new Point(163, 110);
            torqueOnButton.Name = "torqueOnButton";
            torqueOnButton.Size = new Size(100, 55);
            torqueOnButton.TabIndex = 4;
            torqueOnButton.Text = "TorqueOn";
            torqueOnButton.UseVisualStyleBackColor = true;
            torqueOnButton.Click += torqueOnButton_Click;
            // 
            // setPosButton
            // 
            setPosButton.Location = new Point(296, 110);
            setPosButton.Name = "setPosButton";
            setPosButton.Size = new Size(100, 55);
            setPosButton.TabIndex = 5;
            setPosButton.Text = "SetPos";
            setPosButton.UseVisualStyleBackColor = true;
            setPosButton.Click += setPosButton_Click;
            // 
            // getPosButton
            // 
            getPosButton.Location = new Point(430, 110);
            getPosButton.Name = "getPosButton";
            getPosButton.Size = new Size(100, 55);
            getPosButton.TabIndex = 6;
            getPosButton.Text = "GetPos";
            getPosButton.UseVisualStyleBackColor = true;
            getPosButton.Click += getPosButton_Click;
            // 
            // baudrateComboBox
            // 
            baudrateComboBox.FormattingEnabled = true;
            baudrateComboBox.Location = new Point(220, 60);
            baudrateComboBox.Name = "baudrateComboBox";
            baudrateComboBox.Size = new Size(120, 23);
            baudrateComboBox.TabIndex = 1;
            // 
            // idLabel
            // 
            idLabel.AutoSize = true;
            idLabel.Location = new Point(30, 40);
            idLabel.Name = "idLabel";
            idLabel.Size = new Size(18, 15);
            idLabel.TabIndex = 7;
            idLabel.Text = "ID";
            // 
            // baudrateLabel
            // 
            baudrateLabel.AutoSize = true;
            baudrateLabel.Location = new Point(220, 40);
            baudrateLabel.Name = "baudrateLabel";
            baudrateLabel.Size = new Size(55, 15);
            baudrateLabel.TabIndex = 8;
            baudrateLabel.Text = "通信速度";
            // 
            // positionLabel
            // 
            positionLabel.AutoSize = true;
            positionLabel.Location = new Point(410, 40);
            positionLabel.Name = "positionLabel";
            positionLabel.Size = new Size(50, 15);
            positionLabel.TabIndex = 9;
            positionLabel.Text = "Position";
            // 
            // idNumericUpDown
            // 
            idNumericUpDown.Location = new Point(30, 60);
            idNumericUpDown.Name = "idNumericUpDown";
            idNumericUpDown.Size = new Size(120, 23);
            idNumericUpDown.TabIndex = 0;
            // 
            // positionNumericUpDown
            // 
            positionNumericUpDown.Location = new Point(410, 60);
            positionNumericUpDown.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            positionNumericUpDown.Minimum = new decimal(new int[] { 32767, 0, 0, int.MinValue });
            positionNumericUpDown.Name = "positionNumericUpDown";
            positionNumericUpDown.Size = new Size(120, 23);
            positionNumericUpDown.TabIndex = 2;
            // 
            // textLabel
            // 
            textLabel.AutoSize = true;
            textLabel.Location = new Point(12, 186);
            textLabel.Name = "textLabel";
            textLabel.Size = new Size(0, 15);
            textLabel.TabIndex = 10;
            // 
            // comLabel
            // 
            comLabel.AutoSize = true;
            comLabel.Location = new Point(21, 12);
            comLabel.Name = "comLabel";
            comLabel.Size = new Size(38, 15);
            comLabel.TabIndex = 11;
            comLabel.Text = "label1";
            // 
            // openButton
            // 
            openButton.Location = new Point(75, 8);
            openButton.Name = "openButton";
            openButton.Size = new Size(75, 23);
            openButton.TabIndex = 12;
            openButton.Text = "接続";
            openButton.UseVisualStyleBackColor = true;
            openButton.Click += openButton_Click;
            // 
            // closeButton
            // 
            closeButton.Location = new Point(163, 8);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 13;
            closeButton.Text = "切断";
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += closeButton_Click;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(576, 217);
            Controls.Add(closeButton);
            Controls.Add(openButton);
            Controls.Add(comLabel);
            Controls.Add(textLabel);
            Controls.Add(positionNumericUpDown);
            Controls.Add(idNumericUpDown);
            Controls.Add(positionLabel);
            Controls.Add(baudrateLabel);
            Controls.Add(idLabel);
            Controls.Add(baudrateComboBox);
            Controls.Add(getPosButton);
            Controls.Add(setPosButton);
            Controls.Add(torqueOnButton);
            Controls.Add(freeButton);
            Name = "Form1";
            Text = "Form1";
            FormClosing += Form1_FormClosing;
            ((System.ComponentModel.ISupportInitialize)idNumericUpDown).EndInit();
            ((System.ComponentModel.ISupportInitialize)positionNumericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button freeButton;
        private Button torqueOnButton;
        private Button setPosButton;
        private Button getPosButton;
        private ComboBox baudrateComboBox;
        private Label idLabel;
        private Label baudrateLabel;
        private Label positionLabel;
        private NumericUpDown idNumericUpDown;
        private NumericUpDown positionNumericUpDown;
        private Label textLabel;
        private Label comLabel;
        private Button openButton;
        private Button closeButton;
    }
}
