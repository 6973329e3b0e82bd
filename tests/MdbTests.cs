/*
 * Tests the MDB validator against a separate process, ./mdbdevice, which takes commands such as
 * "coin 2" or "bill 2 returned" on its standard input. xUnit creates the class once per test, so
 * each test starts its own device and ends it in Dispose. StartMdb sets up the performer on port
 * 7, which matches the device's argument, with six coin values and five bill values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace EPCoinAcceptor.Tests
{
	/// <summary>The MDB validator on the stand-in in stubs/MDB, with libmdbline.so preloaded.</summary>
	public class MdbTests : IDisposable
	{
		private Process device;

		public MdbTests()
		{
			device = Process.Start(new ProcessStartInfo("./mdbdevice", "7")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			});
			// Blocks until the device prints its first line, so no test talks to the device before
			// it is ready.
			device.StandardOutput.ReadLine();	// the line is linked
		}

		public void Dispose()
		{
			// Closing standard input ends the command stream. WaitForExit keeps the next test from
			// starting a device while this one still runs.
			device.StandardInput.Close();
			device.WaitForExit();
		}

		private static Host StartMdb(string settings)
		{
			Host host = new Host();
			host.Set(Host.Validator, enumCoinValidatorType.MDB);
			host.Coin.port = 7;
			host.Coin.settings = settings;
			host.Coin.coinValues = new short[] { 5, 10, 25, 50, 100, 200 };
			host.Coin.billValues = new short[] { 100, 200, 500, 1000, 2000 };
			host.Do(Host.Start);
			return host;
		}

		[Fact]
		public void CoinsAndBillsAtTheDeviceBecomeCredit()
		{
			using (Host host = StartMdb("9600,n,8,1"))
			{
				Assert.True((bool)host.Get(Host.CoinEnable));
				// Indexes count from zero here, so coin 2 is 25 and bill 1 is 200, giving 225. The
				// returned coin and bill add nothing, and neither does coin 9, which is past the
				// six values.
				device.StandardInput.WriteLine("coin 2");
				device.StandardInput.WriteLine("coin 3 returned");
				device.StandardInput.WriteLine("coin 9");
				device.StandardInput.WriteLine("bill 2 returned");
				device.StandardInput.WriteLine("bill 1");
				device.StandardInput.Flush();
				Host.Pump(() => host.Events.Count >= 3);
				Assert.Equal(new[] { "InsertCoin", "GotMinValue", "InsertCoin" }, host.Events);
				Assert.Equal(225.0, host.Get(Host.CurValue));

				host.Do(Host.Stop);		// the devices are disabled: a coin waits at the device
				device.StandardInput.WriteLine("coin 0");
				device.StandardInput.Flush();
				// The coin waits while the device is stopped. After Start the credit reads 5,
				// which means the restart begins from zero and then takes coin 0.
				host.Do(Host.Start);
				Host.Pump(() => host.Events.Count >= 4);
				Assert.Equal(5.0, host.Get(Host.CurValue));
			}
		}

		[Fact]
		public void PortSettingsAreReadOrTheStartFails()
		{
			// Each string breaks one part of the settings: parity x, a missing field, stop bits 3,
			// a baud rate that is not a number, or an empty string. Each must leave the validator
			// disabled.
			foreach (string bad in new[] { "9600,x,8,1", "9600,n,8", "9600,n,8,3", "fast,n,8,1", "" })
			{
				using (Host host = StartMdb(bad))
					Assert.False((bool)host.Get(Host.CoinEnable), bad);
			}
			using (Host host = StartMdb("19200,E,7,2"))
				Assert.True((bool)host.Get(Host.CoinEnable));
		}

		[Fact]
		public void SettingsDialogKeepsItsFields()
		{
			using (Host host = new Host())
			{
				host.Set(Host.Validator, enumCoinValidatorType.MDB);
				object value = null;
				Host.WhenShown(delegate(Form dlg)
				{
					Host.SetField(dlg, "numPort", 7);
					Host.SetField(dlg, "txtSettings", "9600,n,8,1");
					// numCoin3 and numBill2 are the third coin and the second bill, which the
					// device indexes as coin 2 and bill 1.
					Host.SetField(dlg, "numCoin3", 25);
					Host.SetField(dlg, "numBill2", 200);
					Host.Click(dlg, "btnOK");
				});
				Assert.True(host.Props[Host.Settings].showSelectionDialog(null, ref value));
				host.Props.setProperty(Host.Settings, null, value);
				Assert.Equal(7, host.Coin.port);

				host.Do(Host.Start);
				device.StandardInput.WriteLine("bill 1");
				device.StandardInput.WriteLine("coin 2");
				device.StandardInput.Flush();
				Host.Pump(() => host.Events.Count >= 3);
				Assert.Equal(225.0, host.Get(Host.CurValue));
			}
		}
	}
}
