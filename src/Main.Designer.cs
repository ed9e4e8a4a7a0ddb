namespace Speedball2
{
    partial class Main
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this._doubleBufferedPanelUI = new DoubleBufferedPanel();
            this.SuspendLayout();
            // 
            // _doubleBufferedPanelUI
            // 
            this._doubleBufferedPanelUI.Dock = System.Windows.Forms.DockStyle.Fill;
            this._doubleBufferedPanelUI.Location = new System.Drawing.Point(0, 0);
            this._doubleBufferedPanelUI.Margin = new System.Windows.Forms.Padding(0);
            this._doubleBufferedPanelUI.Name = "_doubleBufferedPanelUI";
            this._doubleBufferedPanelUI.Size = new System.Drawing.Size(320, 200);
            this._doubleBufferedPanelUI.TabIndex = 0;
            this._doubleBufferedPanelUI.Paint += new System.Windows.Forms.PaintEventHandler(this._doubleBufferedPanelUI_Paint);
            this._doubleBufferedPanelUI.MouseDown += new System.Windows.Forms.MouseEventHandler(this._doubleBufferedPanelUI_MouseDown);
            this._doubleBufferedPanelUI.MouseUp += new System.Windows.Forms.MouseEventHandler(this._doubleBufferedPanelUI_MouseUp);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 200);
            this.Controls.Add(this._doubleBufferedPanelUI);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(328, 227);
            this.MinimumSize = new System.Drawing.Size(328, 227);
            this.Name = "Main";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Speedball 2";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Main_KeyUp);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.Main_PreviewKeyDown);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
