/*
 * Main window where the user picks one of two games with radio buttons and then installs a mod
 * package, installs a mod folder (expert mode only) or resets the game. When the form is shown it
 * looks for each game's executable: games that are missing get their radio button disabled, found
 * games go through Archive.Update, and the application exits if neither is found. Each click
 * handler turns the radio selection into a GameId, using SaintsRow3 whenever the other button is
 * not checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telsavio.ModInstaller
{
	public class MainForm : Form
	{
		private System.ComponentModel.IContainer components;
		private GroupBox groupBox1;
		private RadioButton SaintsRowTheThirdRadioButton;
		private RadioButton SaintsRowTheThirdInitiationStationRadioButton;
		private Button InstallModFolder;
		private Button InstallModPackage;
		private FolderBrowserDialog ModFolderBrowser;
		private OpenFileDialog ModFileDialog;
		private Button ResetSaintsRow3;

		public MainForm(bool expertMode)
		{
			InitializeComponent();

			if (expertMode == true)
			{
				// Grows the window so the folder button, placed at y 144 and hidden by the
				// designer, fits below the others.
				this.Size = new Size(272, 205);
				this.InstallModFolder.Visible = true;
			}
		}

		private void InstallModFolder_Click(object sender, EventArgs e)
		{
			var result = ModFolderBrowser.ShowDialog();
			if (result != DialogResult.OK)
			{
				return;
			}

			// Any state other than the InitiationStation button being checked, including neither
			// button checked, maps to GameId.SaintsRow3.
			var game = this.SaintsRowTheThirdInitiationStationRadioButton.Checked == true
				           ? GameId.SaintsRow3InitiationStation
				           : GameId.SaintsRow3;
			Installer.InstallFromFolder(this.ModFolderBrowser.SelectedPath, game);
			// Shown once InstallFromFolder has returned.
			MessageBox.Show(string.Format("Finished installing mod from folder:\r\n{0}", this.ModFolderBrowser.SelectedPath),
				"Mod Installer for Saints Row: The Third");
		}

		private void InstallModPackage_Click(object sender, EventArgs e)
		{
			var result = ModFileDialog.ShowDialog();
			if (result != DialogResult.OK)
			{
				return;
			}

			var game = this.SaintsRowTheThirdInitiationStationRadioButton.Checked == true
				           ? GameId.SaintsRow3InitiationStation
				           : GameId.SaintsRow3;
			Installer.InstallFromFile(this.ModFileDialog.FileName, game);
			MessageBox.Show(string.Format("Finished installing mod from mod package:\r\n{0}", this.ModFileDialog.FileName),
				"Mod Installer for Saints Row: The Third");
		}

		private void MainForm_Shown(object sender, EventArgs e)
		{
			// Both checks go through Utility.FindFile, which looks in the game root first and then
			// in packfiles\pc\cache.
			var path = Utility.FindFile(GameId.SaintsRow3InitiationStation, "InitiationStation.exe");
			if (path == null)
			{
				this.SaintsRowTheThirdInitiationStationRadioButton.Enabled = false;
				Program.logWriter.WriteLine("Couldn't find Saints Row: The Third - Initiation Station executable.");
			}
			else
			{
				Program.logWriter.WriteLine("Found Saints Row: The Third - Initiation Station executable, checking archive contents...");
				Archive.Update(GameId.SaintsRow3InitiationStation);
			}

			path = Utility.FindFile(GameId.SaintsRow3, "saintsrowthethird.exe");
			if (path == null)
			{
				this.SaintsRowTheThirdRadioButton.Enabled = false;
				Program.logWriter.WriteLine("Couldn't find Saints Row: The Third executable.");
			}
			else
			{
				Program.logWriter.WriteLine("Found Saints Row: The Third executable, checking archive contents...");
				Archive.Update(GameId.SaintsRow3);
				// Checking this button makes SaintsRow3 the default whenever its executable is
				// found.
				this.SaintsRowTheThirdRadioButton.Checked = true;
			}

			// Both buttons are disabled only when neither executable was found.
			if (this.SaintsRowTheThirdInitiationStationRadioButton.Enabled == false &&
			    this.SaintsRowTheThirdRadioButton.Enabled == false)
			{
				MessageBox.Show( "Could not find any supported game install.\r\nPress OK to quit.");
				Application.Exit();
			}
		}

		private void ResetSaintsRow3_Click(object sender, EventArgs e)
		{
			var game = this.SaintsRowTheThirdInitiationStationRadioButton.Checked == true
				           ? GameId.SaintsRow3InitiationStation
				           : GameId.SaintsRow3;
			Installer.ResetGame(game);
			MessageBox.Show("Finished resetting game to vanilla files.",
				"Mod Installer for Saints Row: The Third");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-built layout; InstallModFolder starts hidden and the constructor shows it in
		/// expert mode.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.SaintsRowTheThirdRadioButton = new System.Windows.Forms.RadioButton();
			this.SaintsRowTheThirdInitiationStationRadioButton = new System.Windows.Forms.RadioButton();
			this.InstallModFolder = new System.Windows.Forms.Button();
			this.InstallModPackage = new System.Windows.Forms.Button();
			this.ModFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.ModFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.ResetSaintsRow3 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.SaintsRowTheThirdRadioButton);
			this.groupBox1.Controls.Add(this.SaintsRowTheThirdInitiationStationRadioButton);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(242, 68);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Game";
			// 
			// SaintsRowTheThirdRadioButton
			// 
			this.SaintsRowTheThirdRadioButton.AutoSize = true;
			this.SaintsRowTheThirdRadioButton.Location = new System.Drawing.Point(6, 42);
			this.SaintsRowTheThirdRadioButton.Name = "SaintsRowTheThirdRadioButton";
			this.SaintsRowTheThirdRadioButton.Size = new System.Drawing.Size(131, 17);
			this.SaintsRowTheThirdRadioButton.TabIndex = 1;
			this.SaintsRowTheThirdRadioButton.TabStop = true;
			this.SaintsRowTheThirdRadioButton.Text = "Saints Row: The Third";
			this.SaintsRowTheThirdRadioButton.UseVisualStyleBackColor = true;
			// 
			// SaintsRowTheThirdInitiationStationRadioButton
			// 
			this.SaintsRowTheThirdInitiationStationRadioButton.AutoSize = true;
			this.SaintsRowTheThirdInitiationStationRadioButton.Location = new System.Drawing.Point(6, 19);
			this.SaintsRowTheThirdInitiationStationRadioButton.Name = "SaintsRowTheThirdInitiationStationRadioButton";
			this.SaintsRowTheThirdInitiationStationRadioButton.Size = new System.Drawing.Size(215, 17);
			this.SaintsRowTheThirdInitiationStationRadioButton.TabIndex = 0;
			this.SaintsRowTheThirdInitiationStationRadioButton.TabStop = true;
			this.SaintsRowTheThirdInitiationStationRadioButton.Text = "Saints Row: The Third - Initiation Station";
			this.SaintsRowTheThirdInitiationStationRadioButton.UseVisualStyleBackColor = true;
			// 
			// InstallModFolder
			// 
			this.InstallModFolder.Location = new System.Drawing.Point(12, 144);
			this.InstallModFolder.Name = "InstallModFolder";
			this.InstallModFolder.Size = new System.Drawing.Size(242, 23);
			this.InstallModFolder.TabIndex = 2;
			this.InstallModFolder.Text = "Install Mod from Folder";
			this.InstallModFolder.UseVisualStyleBackColor = true;
			this.InstallModFolder.Visible = false;
			this.InstallModFolder.Click += new System.EventHandler(this.InstallModFolder_Click);
			// 
			// InstallModPackage
			// 
			this.InstallModPackage.Location = new System.Drawing.Point(12, 115);
			this.InstallModPackage.Name = "InstallModPackage";
			this.InstallModPackage.Size = new System.Drawing.Size(242, 23);
			this.InstallModPackage.TabIndex = 1;
			this.InstallModPackage.Text = "Install Mod from ModPackage";
			this.InstallModPackage.UseVisualStyleBackColor = true;
			this.InstallModPackage.Click += new System.EventHandler(this.InstallModPackage_Click);
			// 
			// ModFolderBrowser
			// 
			this.ModFolderBrowser.Description = "Choose a folder to install a mod from...";
			this.ModFolderBrowser.ShowNewFolderButton = false;
			// 
			// ModFileDialog
			// 
			this.ModFileDialog.DefaultExt = "sr3mod";
			this.ModFileDialog.FileName = "*.sr3mod";
			this.ModFileDialog.Filter = "Saints Row: The Third mod files|*.sr3mod|All files|*.*";
			this.ModFileDialog.RestoreDirectory = true;
			// 
			// ResetSaintsRow3
			// 
			this.ResetSaintsRow3.Location = new System.Drawing.Point(12, 86);
			this.ResetSaintsRow3.Name = "ResetSaintsRow3";
			this.ResetSaintsRow3.Size = new System.Drawing.Size(242, 23);
			this.ResetSaintsRow3.TabIndex = 3;
			this.ResetSaintsRow3.Text = "Reset game to original content";
			this.ResetSaintsRow3.UseVisualStyleBackColor = true;
			this.ResetSaintsRow3.Click += new System.EventHandler(this.ResetSaintsRow3_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(266, 145);
			this.Controls.Add(this.ResetSaintsRow3);
			this.Controls.Add(this.InstallModPackage);
			this.Controls.Add(this.InstallModFolder);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "Mod Installer";
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
