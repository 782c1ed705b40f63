/*
 * The form takes a database path and a starting class, opens a connection to that file and hands
 * it to a builder object that runs the search. The form never waits on the builder. Instead, a 250
 * ms timer drains the builder's message queue into the status box and reads its counters and
 * completion flag. Start and Abort are enabled opposite each other, and they swap back only when a
 * tick sees the run complete.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace PELVAZA_Classifier_Class_Library_NS
{
	/// <summary>
	/// Hosts PELVAZA_Classifier_Builder_Class: starts and aborts its search, and polls it on a timer
	/// for status text and progress.
	/// </summary>
	public class PELVAZA_Classifier_Builder_Service_Configurator_Dialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtDatabase;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtBeginningClass;
		private System.Windows.Forms.CheckBox checkOverrideFreshness;
		private System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// One builder lives as long as the form, so every Start reuses the same object and its
		/// queue.
		/// </summary>
		private PELVAZA_Classifier_Builder_Class builder = new PELVAZA_Classifier_Builder_Class();

		public PELVAZA_Classifier_Builder_Service_Configurator_Dialog(string strDirectory)
		{
			InitializeComponent();
			// This is only a default, formed from the given directory and a fixed file name; the
			// user may edit it before Start.
			txtDatabase.Text = strDirectory + "\\Patent Classification Database.mdb";
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.txtDatabase = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtBeginningClass = new System.Windows.Forms.TextBox();
			this.checkOverrideFreshness = new System.Windows.Forms.CheckBox();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnAbort = new System.Windows.Forms.Button();
			this.lblProgress = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Database";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDatabase
			// 
			this.txtDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDatabase.Location = new System.Drawing.Point(72, 8);
			this.txtDatabase.Name = "txtDatabase";
			this.txtDatabase.Size = new System.Drawing.Size(496, 20);
			this.txtDatabase.TabIndex = 1;
			this.txtDatabase.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Beginning Class";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtBeginningClass
			// 
			this.txtBeginningClass.Location = new System.Drawing.Point(104, 40);
			this.txtBeginningClass.Name = "txtBeginningClass";
			this.txtBeginningClass.Size = new System.Drawing.Size(88, 20);
			this.txtBeginningClass.TabIndex = 3;
			this.txtBeginningClass.Text = "";
			// 
			// checkOverrideFreshness
			// 
			this.checkOverrideFreshness.Location = new System.Drawing.Point(200, 40);
			this.checkOverrideFreshness.Name = "checkOverrideFreshness";
			this.checkOverrideFreshness.Size = new System.Drawing.Size(128, 24);
			this.checkOverrideFreshness.TabIndex = 4;
			this.checkOverrideFreshness.Text = "Override Freshness";
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(384, 40);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(88, 23);
			this.btnStart.TabIndex = 5;
			this.btnStart.Text = "Start";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnAbort
			// 
			this.btnAbort.Enabled = false;
			this.btnAbort.Location = new System.Drawing.Point(480, 40);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(88, 23);
			this.btnAbort.TabIndex = 6;
			this.btnAbort.Text = "Abort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// lblProgress
			// 
			this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblProgress.Location = new System.Drawing.Point(8, 72);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(560, 23);
			this.lblProgress.TabIndex = 7;
			this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.txtStatus);
			this.groupBox1.Location = new System.Drawing.Point(8, 104);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(564, 192);
			this.groupBox1.TabIndex = 8;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// txtStatus
			// 
			this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtStatus.Location = new System.Drawing.Point(8, 16);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtStatus.Size = new System.Drawing.Size(548, 168);
			this.txtStatus.TabIndex = 0;
			this.txtStatus.Text = "";
			this.txtStatus.WordWrap = false;
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 250;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// PELVAZA_Classifier_Builder_Service_Configurator_Dialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(576, 299);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.checkOverrideFreshness);
			this.Controls.Add(this.txtBeginningClass);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDatabase);
			this.Controls.Add(this.label1);
			this.Name = "PELVAZA_Classifier_Builder_Service_Configurator_Dialog";
			this.Text = "PELVAZA Classifier Builder Service Configurator";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void AddStatusLine(string strStatus)
		{
			// Newest line goes first; past 3000 characters the older text is cut to its first 3000.
			if (txtStatus.Text.Length > 3000)
			{
				// For example, with 3500 characters shown, the new line is put before the first
				// 3000, and the oldest 500 at the end are dropped.
				txtStatus.Text = strStatus + "\r\n" + txtStatus.Text.Substring(0, 3000);
			}
			else
			{
				txtStatus.Text = strStatus + "\r\n" + txtStatus.Text;
			}
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			// Checking first turns a mistyped path into a status line rather than an exception
			// from Open.
			if (! File.Exists(txtDatabase.Text))
			{
				AddStatusLine("Database " + txtDatabase.Text + " not found.");
				return;
			}
			// The builder closes the connection when its search ends or is aborted.
			OleDbConnection connection = new OleDbConnection("Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Registry Path=;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Database Password=;Data Source=" + txtDatabase.Text + ";Password=;Jet OLEDB:Engine Type=5;Jet OLEDB:Global Bulk Transactions=1;Provider=\"Microsoft.Jet.OLEDB.4.0\";Jet OLEDB:System database=;Jet OLEDB:SFP=False;Extended Properties=;Mode=Share Deny None;Jet OLEDB:New Database Password=;Jet OLEDB:Create System Database=False;Jet OLEDB:Don\'t Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;User ID=Admin;Jet OLEDB:Encrypt Database=False");
			// A file that exists but cannot be opened throws here, out of the handler, with Start
			// still enabled.
			connection.Open();
			builder.BeginSearch(txtBeginningClass.Text, checkOverrideFreshness.Checked, connection);
			btnStart.Enabled = false;
			btnAbort.Enabled = true;
		}

		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			// This only asks the builder to stop; the buttons are reset later by the timer.
			builder.AbortSearch();
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// The builder's thread only queues its messages; they are shown here, on the form's thread.
			while (builder.queueOutputMessages.Count > 0)
			{
				AddStatusLine((string)builder.queueOutputMessages.Dequeue());
			}

			if (! builder.bComplete)
			{
				// For example, the label reads "Class 3 of 40: " followed by the current class
				// text.
				lblProgress.Text = "Class " + builder.iCurrentClass + " of " + builder.iTotalClasses + ": " + builder.strCurrentClass;
			}
			else if (btnAbort.Enabled)
			{
				// The run has ended, completed or aborted.
				lblProgress.Text = "";
				// The btnAbort.Enabled test makes this reset run once per run, not on every later
				// tick.
				btnStart.Enabled = true;
				btnAbort.Enabled = false;
			}
		}
	}
}
