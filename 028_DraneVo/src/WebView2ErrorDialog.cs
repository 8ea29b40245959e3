/*
 * A modal-style WinForms dialog that reports a WebView2 failure and offers Restart and Cancel. The
 * constructor builds the designer layout and sets the static running flag; localized texts and
 * accessibility names are applied on Load. Load then scales every child font by the Windows text
 * scale factor, widens the form by the screen scale ratio, and recomputes the height from the
 * measured message so the text fits without exceeding the screen. The two buttons carry
 * DialogResult.Retry and DialogResult.Cancel, so clicking either closes a ShowDialog call with
 * that result.
 */
using DraneVo.Utilities;
using DraneVo.Resources;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Windows.UI.ViewManagement;

namespace DraneVo
{
    public class WebView2ErrorDialog : Form
    {
        /// <summary>
        /// Static, so it reflects whether any instance has been constructed. The constructor sets
        /// it, and IsRunning reads it.
        /// </summary>
        private static bool _isRunning = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblErrorMessage;
        private HighContrastButton btnRestart;
        private HighContrastButton btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.FlowLayoutPanel flowLayout;

        public WebView2ErrorDialog()
        {
            InitializeComponent();
            // The flag is set before Load runs, as soon as the dialog object exists.
            _isRunning = true;
            this.AccessibleRole = AccessibleRole.Dialog;
            // Texts and sizes are applied on Load rather than in the constructor, so the layout
            // measurements use the final fonts and the form's size at show time.
            this.Load += new System.EventHandler(this.RetryDialog_Load);
        }

        public static bool IsRunning()
        {
            return _isRunning;
        }

        /// <summary>
        /// Uses the same resource strings for visible text and accessible names, so screen readers
        /// announce exactly what is shown.
        /// </summary>
        private void InitializeDialog()
        {
            this.Text = Resources.Resources.WebView2ExceptionDialog_Title;
            this.lblErrorMessage.Text = Resources.Resources.WebView2ExceptionDialog_CommonContent;
            this.btnRestart.Text = Resources.Resources.WebView2ExceptionDialog_RestartWidgetBtnTxt;
            this.btnCancel.Text = Resources.Resources.WebView2ExceptionDialog_CancelWidgetBtnTxt;

            this.lblErrorMessage.AccessibleRole = AccessibleRole.StaticText;
            this.lblErrorMessage.AccessibleName = Resources.Resources.WebView2ExceptionDialog_CommonContent;
            this.btnRestart.AccessibleName = Resources.Resources.WebView2ExceptionDialog_RestartWidgetBtnTxt;
            this.btnCancel.AccessibleName = Resources.Resources.WebView2ExceptionDialog_CancelWidgetBtnTxt;
        }

        /// <summary>
        /// Order matters: the text is set before fonts are scaled, and fonts are scaled before the
        /// height is measured, because AdjustWindowHeight measures the final text in the final
        /// font.
        /// </summary>
        private void RetryDialog_Load(object sender, EventArgs e)
        {
            this.InitializeDialog();
            // Example: a 9 pt font with a TextScaleFactor of 1.5 gives 13.5 pt for every child
            // control.
            this.AdjustFontSize(this, (float)(this.Font.Size * new UISettings().TextScaleFactor));
            // Example: the designer width of 474 times a screen scale ratio of 1.25 becomes 592.
            this.Width = (int)(this.Width * WindowHelper.GetScreenScaleRatio());
            this.AdjustWindowHeight();
        }

        /// <summary>
        /// Walks the control tree depth-first and gives every descendant the same size, keeping
        /// each control's family and style. The form's own Font is not changed.
        /// </summary>
        private void AdjustFontSize(Control parentControl, float fontSize)
        {
            // iterate through controls and adjust font size
            foreach (Control control in parentControl.Controls)
            {
                control.Font = new Font(control.Font.FontFamily, fontSize, control.Font.Style);

                // Recursively adjust font size for child controls
                if (control.HasChildren)
                {
                    AdjustFontSize(control, fontSize);
                }
            }
        }

        private void AdjustWindowHeight()
        {
            // Calculate the required height for the message
            lblErrorMessage.AutoSize = true;
            // A height of 0 in MaximumSize means no height limit, so only the width (client width
            // minus 20) constrains wrapping.
            lblErrorMessage.MaximumSize = new Size(ClientSize.Width - 20, 0);
            SuspendLayout();
            lblErrorMessage.PerformLayout();
            ResumeLayout(false);
            // Measures with WordBreak at the label's current width and an unbounded height, giving
            // the height the wrapped message needs.
            var size = TextRenderer.MeasureText(lblErrorMessage.Text, lblErrorMessage.Font, new Size(lblErrorMessage.Width, int.MaxValue), TextFormatFlags.WordBreak);

            // Fixed room for the label and layout margins around the text, added on top of the
            // measured text and button heights.
            int extendedHeight = 50;

            //calculate the suitable window height
            int suitableHeight = size.Height + extendedHeight + btnRestart.Height;

            int currentScreenHeight = WindowHelper.GetCurrentScreenHeight();

            // Example: 120 px of text plus 50 plus a 30 px button gives 200, which is capped at
            // the current screen height. The width is left unchanged.
            this.ClientSize = new Size(ClientSize.Width, Math.Min(suitableHeight, currentScreenHeight));
        }

        /// <summary>
        /// Disposes the designer container when disposing explicitly; the child controls are
        /// disposed by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a one-column table 474 px wide, with the message label in row 0 taking
        /// all spare height and the button row below it. The buttons flow right to left, so Cancel,
        /// added first, sits rightmost with Restart to its left.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.btnRestart = new HighContrastButton();
            this.btnCancel = new HighContrastButton();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayout.SuspendLayout();
            this.flowLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblErrorMessage.Location = new System.Drawing.Point(10, 10);
            this.lblErrorMessage.Margin = new System.Windows.Forms.Padding(10, 10, 10, 10);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(454, 160);
            this.lblErrorMessage.TabIndex = 0;
            // 
            // btnRestart
            // 
            this.btnRestart.AutoSize = true;
            this.btnRestart.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.btnRestart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRestart.Location = new System.Drawing.Point(3, 3);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(75, 23);
            this.btnRestart.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(84, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            // 
            // tableLayout
            // 
            this.tableLayout.ColumnCount = 1;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 474F));
            this.tableLayout.Controls.Add(this.lblErrorMessage, 0, 0);
            this.tableLayout.Controls.Add(this.flowLayout, 0, 1);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Margin = new System.Windows.Forms.Padding(10, 10, 10, 10);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 2;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayout.Size = new System.Drawing.Size(474, 229);
            this.tableLayout.TabIndex = 0;
            // 
            // flowLayout
            // 
            this.flowLayout.AutoSize = true;
            this.flowLayout.Controls.Add(this.btnCancel);
            this.flowLayout.Controls.Add(this.btnRestart);
            this.flowLayout.Dock = System.Windows.Forms.DockStyle.Right;
            this.flowLayout.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayout.Location = new System.Drawing.Point(302, 190);
            this.flowLayout.Margin = new System.Windows.Forms.Padding(10, 10, 10, 10);
            this.flowLayout.Name = "flowLayout";
            this.flowLayout.Size = new System.Drawing.Size(162, 29);
            this.flowLayout.TabIndex = 1;
            // 
            // WebView2ErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(474, 229);
            this.Controls.Add(this.tableLayout);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebView2ErrorDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.tableLayout.ResumeLayout(false);
            this.tableLayout.PerformLayout();
            this.flowLayout.ResumeLayout(false);
            this.flowLayout.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
