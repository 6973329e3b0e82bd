/*
 * A borderless form with no taskbar entry that owns a Windows Forms timer. Once EnableTimer starts
 * it, each tick (every 1000 ms unless SetTimer changes it) calls the owner's _onCheckCoin on the
 * form's message loop thread, until DisableTimer. Ticks before SetCoinOwner do nothing.
 */
using System;
using System.Windows.Forms;

namespace EPCoinAcceptor
{
	/// <summary>
	/// The small hidden form that holds the coin check timer; each tick asks the owner to check
	/// the coins.
	/// </summary>
	public class FRMRes : Form
	{
		private System.ComponentModel.IContainer components = null;
		private Timer timerCoin;
		private CoinAcceptor objOwner = null;

		public FRMRes()
		{
			InitializeComponent();
		}

		public void SetCoinOwner(CoinAcceptor owner)
		{
			objOwner = owner;
		}

		public void SetTimer(int ms)
		{
			// Milliseconds; Timer throws for values below 1.
			timerCoin.Interval = ms;
		}

		public void EnableTimer()
		{
			timerCoin.Enabled = true;
		}

		public void DisableTimer()
		{
			timerCoin.Enabled = false;
		}

		public bool TimerEnabled
		{
			get { return timerCoin.Enabled; }
		}

		private void timerCoin_Tick(object sender, EventArgs e)
		{
			if (objOwner != null)
				objOwner._onCheckCoin();
		}

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timerCoin = new Timer(this.components);
			this.SuspendLayout();
			// 
			// timerCoin
			// 
			this.timerCoin.Interval = 1000;
			this.timerCoin.Tick += new EventHandler(this.timerCoin_Tick);
			// 
			// FRMRes
			// 
			this.ClientSize = new System.Drawing.Size(16, 16);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "FRMRes";
			this.ShowInTaskbar = false;
			this.Text = "FRMRes";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
