/*
 * Shows a fixed-size modal dialog with a text label and a progress bar while a caller's task runs
 * on a background thread. The task is handed the dialog and drives it through SetText,
 * SetProgressBarSettings, Step and CloseDialog, each of which moves its change onto the UI thread
 * with Invoke and waits for it there; RunTask returns only when the dialog has closed.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Telsavio.ModInstaller
{
	public class ProgressDialog : Form
	{
		private Label TextLabel;
		private ProgressBar ProgressBar;

		public ProgressDialog()
		{
			InitializeComponent();
		}

		public void RunTask(Action<ProgressDialog, object> task, object o)
		{
			RunTask((dialog, a, b) => task(dialog, a), o, null);
		}

		/// <summary>
		/// Shows the dialog modally and runs the task on a background thread once it is shown;
		/// returns when the dialog is closed, by the task's CloseDialog or by the user.
		/// </summary>
		public void RunTask(Action<ProgressDialog, object, object> task, object o, object p)
		{
			// Starting the thread from Shown, not before ShowDialog, means the window handle
			// exists before the task's first Invoke.
			this.Shown += (sender, e) => new Thread(() => task(this, o, p)) { IsBackground = true }.Start();
			this.ShowDialog();
		}

		public void SetProgressBarSettings(int minimum, int maximum, int step, ProgressBarStyle style)
		{
			this.Invoke((MethodInvoker)delegate
			{
				this.ProgressBar.Style = style;
				this.ProgressBar.Minimum = minimum;
				this.ProgressBar.Maximum = maximum;
				this.ProgressBar.Step = step;
				this.ProgressBar.Value = minimum;
			});
		}

		public void SetText(string format, params object[] args)
		{
			this.Invoke((MethodInvoker)delegate
			{
				this.TextLabel.Text = string.Format(format, args);
			});
		}

		public void Step()
		{
			this.Invoke((MethodInvoker)this.ProgressBar.PerformStep);
		}

		public void CloseDialog()
		{
			this.Invoke((MethodInvoker)this.Close);
		}

		private void InitializeComponent()
		{
			this.TextLabel = new System.Windows.Forms.Label();
			this.ProgressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// TextLabel
			// 
			this.TextLabel.AutoEllipsis = true;
			this.TextLabel.Location = new System.Drawing.Point(12, 9);
			this.TextLabel.Name = "TextLabel";
			this.TextLabel.Size = new System.Drawing.Size(310, 23);
			this.TextLabel.TabIndex = 0;
			// 
			// ProgressBar
			// 
			this.ProgressBar.Location = new System.Drawing.Point(12, 35);
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(310, 23);
			this.ProgressBar.TabIndex = 1;
			// 
			// ProgressDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(334, 70);
			this.Controls.Add(this.ProgressBar);
			this.Controls.Add(this.TextLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Mod Installer";
			this.ResumeLayout(false);
		}
	}
}
