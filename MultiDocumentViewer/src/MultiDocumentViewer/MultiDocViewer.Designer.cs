namespace MultiDocumentViewer
{
    partial class MultiDocViewer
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiDocViewer));
            this.pdfViewer1 = new DevExpress.XtraPdfViewer.PdfViewer();
            this.richEditControl1 = new DevExpress.XtraRichEdit.RichEditControl();
            this.imageListBoxControl1 = new DevExpress.XtraEditors.ImageListBoxControl();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pictureEdit1 = new Velravex.Presentation.Controls.PictureEditor();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.UnknownFileIcon = new System.Windows.Forms.PictureBox();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.spreadsheetControl1 = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            this.spreadSheetPanel = new System.Windows.Forms.Panel();
            this.richEditPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.imageListBoxControl1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UnknownFileIcon)).BeginInit();
            this.spreadSheetPanel.SuspendLayout();
            this.richEditPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pdfViewer1
            // 
            this.pdfViewer1.Location = new System.Drawing.Point(203, 19);
            this.pdfViewer1.Name = "pdfViewer1";
            this.pdfViewer1.NavigationPaneInitialVisibility = DevExpress.XtraPdfViewer.PdfNavigationPaneVisibility.Hidden;
            this.pdfViewer1.NavigationPanePageVisibility = DevExpress.XtraPdfViewer.PdfNavigationPanePageVisibility.None;
            this.pdfViewer1.ReadOnly = true;
            this.pdfViewer1.Size = new System.Drawing.Size(121, 80);
            this.pdfViewer1.TabIndex = 0;
            this.pdfViewer1.ZoomMode = DevExpress.XtraPdfViewer.PdfZoomMode.FitToWidth;
            this.pdfViewer1.DocumentChanged += new DevExpress.XtraPdfViewer.PdfDocumentChangedEventHandler(this.pdfViewer1_DocumentChanged);
            this.pdfViewer1.PopupMenuShowing += new DevExpress.XtraPdfViewer.PdfPopupMenuShowingEventHandler(this.pdfViewer1_PopupMenuShowing);
            this.pdfViewer1.ScrollPositionChanged += new DevExpress.XtraPdfViewer.PdfScrollPositionChangedEventHandler(this.pdfViewer1_ScrollPositionChanged);
            this.pdfViewer1.VisibleChanged += new System.EventHandler(this.pdfViewer1_VisibleChanged);
            this.pdfViewer1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pdfViewer1_MouseDown);
            // 
            // richEditControl1
            // 
            this.richEditControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richEditControl1.Location = new System.Drawing.Point(0, 0);
            this.richEditControl1.Name = "richEditControl1";
            this.richEditControl1.Options.HorizontalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;
            this.richEditControl1.Options.VerticalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;
            this.richEditControl1.ReadOnly = true;
            this.richEditControl1.Size = new System.Drawing.Size(147, 102);
            this.richEditControl1.TabIndex = 1;
            this.richEditControl1.Visible = true;
            this.richEditControl1.PopupMenuShowing += new DevExpress.XtraRichEdit.PopupMenuShowingEventHandler(this.richEditControl1_PopupMenuShowing);
            // 
            // imageListBoxControl1
            // 
            this.imageListBoxControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.imageListBoxControl1.Appearance.Font = new System.Drawing.Font("Ubuntu", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imageListBoxControl1.Appearance.Options.UseBackColor = true;
            this.imageListBoxControl1.Appearance.Options.UseFont = true;
            this.imageListBoxControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.imageListBoxControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageListBoxControl1.ImageList = this.imageList1;
            this.imageListBoxControl1.Location = new System.Drawing.Point(0, 0);
            this.imageListBoxControl1.Name = "imageListBoxControl1";
            this.imageListBoxControl1.ShowFocusRect = false;
            this.imageListBoxControl1.Size = new System.Drawing.Size(168, 417);
            this.imageListBoxControl1.TabIndex = 2;
            this.imageListBoxControl1.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this.imageListBoxControl1_DrawItem);
            this.imageListBoxControl1.SelectedIndexChanged += new System.EventHandler(this.imageListBoxControl1_SelectedIndexChanged);
            this.imageListBoxControl1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ImageListBoxControl1_MouseClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "w0.gif");
            this.imageList1.Images.SetKeyName(1, "w1.gif");
            this.imageList1.Images.SetKeyName(2, "w2.gif");
            this.imageList1.Images.SetKeyName(3, "w3.gif");
            this.imageList1.Images.SetKeyName(4, "w4.gif");
            this.imageList1.Images.SetKeyName(5, "w6.gif");
            this.imageList1.Images.SetKeyName(6, "w10.gif");
            this.imageList1.Images.SetKeyName(7, "w11.gif");
            this.imageList1.Images.SetKeyName(8, "w12.gif");
            this.imageList1.Images.SetKeyName(9, "w13.gif");
            this.imageList1.Images.SetKeyName(10, "w14.gif");
            this.imageList1.Images.SetKeyName(11, "w20.gif");
            this.imageList1.Images.SetKeyName(12, "w21.gif");
            this.imageList1.Images.SetKeyName(13, "w22.gif");
            this.imageList1.Images.SetKeyName(14, "w23.gif");
            this.imageList1.Images.SetKeyName(15, "w24.gif");
            this.imageList1.Images.SetKeyName(16, "w30.gif");
            this.imageList1.Images.SetKeyName(17, "w31.gif");
            this.imageList1.Images.SetKeyName(18, "w32.gif");
            this.imageList1.Images.SetKeyName(19, "w33.gif");
            this.imageList1.Images.SetKeyName(20, "w34.gif");
            this.imageList1.Images.SetKeyName(21, "w37.gif");
            this.imageList1.Images.SetKeyName(22, "w40.gif");
            this.imageList1.Images.SetKeyName(23, "w41.gif");
            this.imageList1.Images.SetKeyName(24, "w42.gif");
            this.imageList1.Images.SetKeyName(25, "w43.gif");
            this.imageList1.Images.SetKeyName(26, "w44.gif");
            this.imageList1.Images.SetKeyName(27, "w47.gif");
            this.imageList1.Images.SetKeyName(28, "w50.gif");
            this.imageList1.Images.SetKeyName(29, "w51.gif");
            this.imageList1.Images.SetKeyName(30, "w52.gif");
            this.imageList1.Images.SetKeyName(31, "w53.gif");
            this.imageList1.Images.SetKeyName(32, "w54.gif");
            this.imageList1.Images.SetKeyName(33, "w60.gif");
            this.imageList1.Images.SetKeyName(34, "w61.gif");
            this.imageList1.Images.SetKeyName(35, "w62.gif");
            this.imageList1.Images.SetKeyName(36, "w63.gif");
            this.imageList1.Images.SetKeyName(37, "w64.gif");
            this.imageList1.Images.SetKeyName(38, "w70.gif");
            this.imageList1.Images.SetKeyName(39, "w71.gif");
            this.imageList1.Images.SetKeyName(40, "w72.gif");
            this.imageList1.Images.SetKeyName(41, "w73.gif");
            this.imageList1.Images.SetKeyName(42, "w74.gif");
            this.imageList1.Images.SetKeyName(43, "w-1.gif");
            this.imageList1.Images.SetKeyName(44, "w-2.gif");
            this.imageList1.Images.SetKeyName(45, "w-3.gif");
            this.imageList1.Images.SetKeyName(46, "w-4.gif");
            // 
            // pictureEdit1
            // 
            this.pictureEdit1.Location = new System.Drawing.Point(203, 180);
            this.pictureEdit1.Name = "pictureEdit1";
            this.pictureEdit1.Size = new System.Drawing.Size(50, 57);
            this.pictureEdit1.TabIndex = 3;
            this.pictureEdit1.Visible = false;
            this.ReadOnly = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.imageListBoxControl1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.UnknownFileIcon);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(168, 445);
            this.panel1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Font = new System.Drawing.Font("Ubuntu", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(0, 417);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 28);
            this.label1.TabIndex = 0;
            this.label1.Text = "Pagina {0} van {1}";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // UnknownFileIcon
            // 
            this.UnknownFileIcon.Image = ((System.Drawing.Image)(resources.GetObject("UnknownFileIcon.Image")));
            this.UnknownFileIcon.Location = new System.Drawing.Point(97, 500);
            this.UnknownFileIcon.Name = "UnknownFileIcon";
            this.UnknownFileIcon.Size = new System.Drawing.Size(33, 38);
            this.UnknownFileIcon.TabIndex = 5;
            this.UnknownFileIcon.TabStop = false;
            this.UnknownFileIcon.Visible = false;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(203, 273);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(96, 85);
            this.webBrowser1.TabIndex = 6;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            this.webBrowser1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser1_Navigating);
            // 
            // spreadsheetControl1
            // 
            this.spreadsheetControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spreadsheetControl1.Location = new System.Drawing.Point(0, 0);
            this.spreadsheetControl1.Name = "spreadsheetControl1";
            this.spreadsheetControl1.Size = new System.Drawing.Size(128, 103);
            this.spreadsheetControl1.TabIndex = 7;
            this.spreadsheetControl1.Text = "spreadsheetControl1";
            // 
            // spreadSheetPanel
            // 
            this.spreadSheetPanel.Controls.Add(this.spreadsheetControl1);
            this.spreadSheetPanel.Location = new System.Drawing.Point(358, 55);
            this.spreadSheetPanel.Name = "spreadSheetPanel";
            this.spreadSheetPanel.Size = new System.Drawing.Size(128, 103);
            this.spreadSheetPanel.TabIndex = 8;
            this.spreadSheetPanel.Enabled = true;
            // 
            // richEditPanel
            // 
            this.richEditPanel.Controls.Add(this.richEditControl1);
            this.richEditPanel.Location = new System.Drawing.Point(315, 171);
            this.richEditPanel.Name = "richEditPanel";
            this.richEditPanel.Size = new System.Drawing.Size(147, 102);
            this.richEditPanel.Enabled = true;
            this.richEditPanel.TabIndex = 9;
            // 
            // MultiDocViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.richEditPanel);
            this.Controls.Add(this.spreadSheetPanel);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.pictureEdit1);
            this.Controls.Add(this.pdfViewer1);
            this.Controls.Add(this.panel1);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "MultiDocViewer";
            this.Size = new System.Drawing.Size(500, 445);
            ((System.ComponentModel.ISupportInitialize)(this.imageListBoxControl1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.UnknownFileIcon)).EndInit();
            this.spreadSheetPanel.ResumeLayout(false);
            this.richEditPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraPdfViewer.PdfViewer pdfViewer1;
        private DevExpress.XtraRichEdit.RichEditControl richEditControl1;
        private DevExpress.XtraEditors.ImageListBoxControl imageListBoxControl1;
        private System.Windows.Forms.ImageList imageList1;
        private Velravex.Presentation.Controls.PictureEditor pictureEdit1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox UnknownFileIcon;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private DevExpress.XtraSpreadsheet.SpreadsheetControl spreadsheetControl1;
        private System.Windows.Forms.Panel spreadSheetPanel;
        private System.Windows.Forms.Panel richEditPanel;
    }
}
