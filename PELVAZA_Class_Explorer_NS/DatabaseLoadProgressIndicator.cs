/*
 * Shows a small fixed dialog while the loader's Load runs on a background thread, polling the
 * loader's row counters every 100 ms to move the progress bar. The load starts when the form
 * loads, and the first tick after the thread has ended stops the timer and closes the dialog.
 */
namespace PELVAZA_Class_Explorer_NS
{
	using System;
	using System.Threading;
	using System.Windows.Forms;
	using PELVAZA_Classifier_Class_Library_NS;

	/// <summary>
	/// Modal dialog that runs the loader on its own thread, shows how many rows are read, and closes
	/// itself when the load ends.
	/// </summary>
	public class DatabaseLoadProgressIndicator : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;

		private PELVAZA_Classifier_Loader_Class loader;
		private Thread thread;

		public DatabaseLoadProgressIndicator(PELVAZA_Classifier_Loader_Class loader)
		{
			InitializeComponent();
			this.loader = loader;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Loading database...";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 40);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(272, 23);
			this.progressBar.TabIndex = 1;
			// 
			// timer
			// 
			this.timer.Interval = 100;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// DatabaseLoadProgressIndicator
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 71);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DatabaseLoadProgressIndicator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PELVAZA Classifier Explorer";
			this.Load += new System.EventHandler(this.DatabaseLoadProgressIndicator_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void DatabaseLoadProgressIndicator_Load(object sender, System.EventArgs e)
		{
			// A background thread does not keep the process alive if the program exits before the
			// load ends.
			thread = new Thread(new ThreadStart(loader.Load));
			thread.IsBackground = true;
			thread.Start();
			timer.Start();
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			progressBar.Maximum = loader.iTotalRows;
			// Clamped to Maximum, since a Value above it would throw.
			progressBar.Value = Math.Min(loader.iRowsRead, progressBar.Maximum);

			if (! thread.IsAlive)
			{
				timer.Stop();
				Close();
			}
		}
	}
}
