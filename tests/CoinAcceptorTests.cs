/*
 * Tests of the coin acceptor performer, each driven through Host, which builds a performer, gives
 * every event a task that records its name, and calls methods and properties by ID. Coins reach
 * the TL4 validator as characters appended to a file named COM1. Results are checked through
 * property reads and through the ordered list of event names that the tasks recorded. Charging
 * tests call _onCheckCoin directly instead of waiting for the timer, so each call counts as one
 * tick.
 */
using System.Drawing;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EPControl;
using Xunit;

namespace EPCoinAcceptor.Tests
{
	/// <summary>The jobs, on the TL4 stand-in, driven as the host drives the performer.</summary>
	public class CoinAcceptorTests
	{
		[Fact]
		public void DescribesItself()
		{
			using (Host host = new Host())
			{
				Iepid id = host.Performer;
				Assert.Equal("CoinAcceptor", id.StaticTypeName);
				Assert.Equal("Devices", id.StaticCategory);
				Assert.NotEmpty(id.StaticDescription);
				Assert.Equal(new Size(16, 16), id.ImageIcon.Size);
				// These counts and names tie the IDs declared in Host to the performer's own
				// tables, and every other test relies on them.
				Assert.Equal(14, host.Props.Count);
				Assert.Equal("ChkPeriod", host.Props.GetPropertyName(Host.ChkPeriod));
				Assert.Equal("Monitor", host.Props.GetPropertyName(Host.Monitor));
				Assert.NotEmpty(host.Props.GetPropertyDesc(Host.Monitor));
				Assert.Equal(11, host.Perf.getMethodCount());
				Assert.Equal("Count1", host.Perf.getMethod(Host.Count1).Name);
				Assert.Equal("SetTotal", host.Perf.getMethod(Host.SetTotal).Name);
				Assert.NotEmpty(host.Perf.getMethod(Host.SetTotal).Description);
				Assert.Equal(4, host.Perf.getEventCount());
				Assert.Equal("ValueOut", host.Perf.getEventNameByID(203));
				Assert.NotEmpty(host.Perf.getEventDescByID(203));
				// Event IDs start at 200, so with four events 204 is past the end and gives an
				// empty name.
				Assert.Equal("", host.Perf.getEventNameByID(204));
				Assert.Equal(7, host.Performer.GetUITexts().Length);
				Assert.Contains("TL4.dll", host.Performer.DistributionFiles());
			}
		}

		[Fact]
		public void StartReadsCoinsOnTimerTicks()
		{
			using (Host host = new Host())
			{
				host.Set(Host.MinValue, 20);
				host.Set(Host.LowValue, 10);
				host.StartTL4();
				Assert.True((bool)host.Get(Host.CoinEnable));
				Assert.False((bool)host.Get(Host.Paused));

				File.AppendAllText("COM1", "1");		// below MinValue: the status stays NoValue
				// Pump lets the timer tick until the first event is recorded, or until five
				// seconds pass.
				Host.Pump(() => host.Events.Count >= 1);
				Assert.Equal(enmCoinState.NoValue, host.Get(Host.Status));
				File.AppendAllText("COM1", "3");
				Host.Pump(() => host.Events.Count >= 3);
				Assert.Equal(new[] { "InsertCoin", "InsertCoin", "GotMinValue" }, host.Events);
				// The value 30 equals the first and third coin values set by StartTL4, 5 and 25.
				// Only the second coin lifts the credit past MinValue 20, so GotMinValue follows
				// the second InsertCoin.
				Assert.Equal(30.0, host.Get(Host.CurValue));
				Assert.Equal(30.0, host.Get(Host.TotalValue));
				Assert.Equal(enmCoinState.Normal, host.Get(Host.Status));

				host.Do(Host.Stop);
				Assert.False((bool)host.Get(Host.CoinEnable));
				Assert.True((bool)host.Get(Host.Paused));
				Assert.Equal(enmCoinState.Disabled, host.Get(Host.Status));
			}
		}

		[Fact]
		public void ChargesByTimeAndByUse()
		{
			using (Host host = new Host())
			{
				host.StartTL4();
				host.Set(Host.MinValue, 1);
				host.Set(Host.LowValue, 20);
				host.Set(Host.UsePrice, 10);
				host.Set(Host.ChkPeriod, 2);
				host.Set(Host.TimePrice, 2.5);		// 5 a tick of 2 seconds
				// AddValue counts as an inserted coin, and 40 passes MinValue 1 at once, so both
				// events fire.
				host.Do(Host.AddValue, 40);
				Assert.Equal(new[] { "InsertCoin", "GotMinValue" }, host.Events);

				// Count1 takes UsePrice once, so 40 - 10 = 30.
				host.Do(Host.Count1);
				host.Performer._onCheckCoin();		// no time charged before Resume
				Assert.Equal(30.0, host.Get(Host.CurValue));
				host.Do(Host.Resume);
				// After Resume, two ticks charge 5 each and take the credit from 30 to 20.
				// Reaching LowValue 20 raises ValueLow once and sets the status to LoValue.
				host.Performer._onCheckCoin();
				host.Performer._onCheckCoin();
				Assert.Equal(20.0, host.Get(Host.CurValue));
				Assert.Equal("ValueLow", host.Events[2]);
				Assert.Equal(enmCoinState.LoValue, host.Get(Host.Status));

				host.Do(Host.Pause);
				host.Set(Host.ChkPeriod, 4);		// 10 a tick of 4 seconds
				host.Performer._onCheckCoin();
				Assert.Equal(20.0, host.Get(Host.CurValue));
				host.Do(Host.Resume);
				// One tick now takes 2.5 × 4 = 10, from 20 to 10, and ValueLow is not raised
				// again.
				host.Performer._onCheckCoin();
				Assert.Equal(10.0, host.Get(Host.CurValue));
				// The first of these ticks reaches 0 and raises ValueOut. The second would go to
				// -10, but the credit holds at 0.
				for (int i = 0; i < 2; i++)
					host.Performer._onCheckCoin();
				Assert.Equal(0.0, host.Get(Host.CurValue));		// CountDown stops at 0, the total stays
				Assert.Equal(new[] { "InsertCoin", "GotMinValue", "ValueLow", "ValueOut" }, host.Events);
				Assert.Equal(enmCoinState.NoValue, host.Get(Host.Status));
				// Charges lower only the current credit, so the total still holds the 40 that was
				// added.
				Assert.Equal(40.0, host.Get(Host.TotalValue));
			}
		}

		[Fact]
		public void SetsAddsAndResetsCredit()
		{
			using (Host host = new Host())
			{
				host.Do(Host.SetValue, 50);
				Assert.Equal(50.0, host.Get(Host.CurValue));
				Assert.Equal(0.0, host.Get(Host.TotalValue));
				// AddValue raises both values: 50 + 25 = 75 current and 0 + 25 = 25 total.
				host.Do(Host.AddValue, 25);
				Assert.Equal(75.0, host.Get(Host.CurValue));
				Assert.Equal(25.0, host.Get(Host.TotalValue));
				// SetTotal and Reset change only the total, so the current credit stays at 75
				// through both.
				host.Do(Host.SetTotal, 100);
				Assert.Equal(100.0, host.Get(Host.TotalValue));
				Assert.Equal(75.0, host.Get(Host.CurValue));
				host.Do(Host.Reset);
				Assert.Equal(0.0, host.Get(Host.TotalValue));
				Assert.Equal(75.0, host.Get(Host.CurValue));
			}
		}

		[Fact]
		public void SaveAndLoadRestoreThePropertiesAndTheSettings()
		{
			MemoryStream stream = new MemoryStream();
			using (Host host = new Host())
			{
				host.Set(Host.ChkPeriod, 2);
				host.Set(Host.TimePrice, 1.5);
				host.Set(Host.Validator, enumCoinValidatorType.MDB);
				host.Coin.port = 4;
				host.Coin.coinValues[5] = 200;
				host.Do(Host.AddValue, 10);
				new BinaryFormatter().Serialize(stream, host.Performer);
			}
			stream.Position = 0;
			// The copy goes through Host's loaded path, which calls OnDeserialize and assigns new
			// recording tasks.
			using (Host host = new Host((CoinAcceptor)new BinaryFormatter().Deserialize(stream)))
			{
				Assert.Equal(2, host.Get(Host.ChkPeriod));
				Assert.Equal(enumCoinValidatorType.MDB, host.Get(Host.Validator));
				Assert.Equal(enumCoinValidatorType.MDB, host.Coin.ValidatorType);
				Assert.Equal(4, host.Coin.port);
				Assert.Equal(200, host.Coin.coinValues[5]);
				Assert.Equal(10.0, host.Get(Host.CurValue));
				host.Do(Host.Resume);
				host.Performer._onCheckCoin();		// 1.5 a second, 2 seconds a tick
				// 1.5 a second over a 2-second tick is 3, so 10 falls to 7. This shows TimePrice
				// survived as well as ChkPeriod.
				Assert.Equal(7.0, host.Get(Host.CurValue));
				host.Do(Host.AddValue, 5);
				Assert.Equal("InsertCoin", host.Events[0]);
			}
		}

		[Fact]
		public void Tl4DialogKeepsItsFieldsOnOkOnly()
		{
			using (Host host = new Host())
			{
				// showSelectionDialog blocks until the dialog closes, so WhenShown must be queued
				// before it is called.
				clsPropertyDesc settings = host.Props[Host.Settings];
				host.Do(Host.AddValue, 30);
				object value = null;
				Host.WhenShown(delegate(System.Windows.Forms.Form dlg)
				{
					Host.SetField(dlg, "numPort", 3);
					Host.SetField(dlg, "numCoin2", 20);
					Host.Click(dlg, "btnOK");
				});
				// OK returns true and puts the edited settings in value, which setProperty then
				// stores.
				Assert.True(settings.showSelectionDialog(null, ref value));
				host.Props.setProperty(Host.Settings, null, value);
				Assert.Equal(20, host.Coin.coinValues[1]);
				Assert.Equal(30.0, host.Get(Host.CurValue));		// the credit is kept

				Host.WhenShown(delegate(System.Windows.Forms.Form dlg)
				{
					Host.SetField(dlg, "numPort", 5);
					Host.Click(dlg, "btnCancel");
				});
				Assert.False(settings.showSelectionDialog(null, ref value));
				// Cancel returns false. A new CoinSetting loaded from the registry still shows
				// port 3 from the OK run, not the 5 typed before Cancel.
				CoinSetting stored = new CoinSetting();
				stored.LoadSetting();
				Assert.Equal(3, stored.port);
				Assert.Equal(20, stored.coinValues[1]);
				Assert.Equal("MicroCoin - TL4 - Port 3", settings.ToDispString());
			}
		}

		[Fact]
		public void MonitorListsTheDeviceWithItsHealth()
		{
			using (Host host = new Host())
			{
				host.Set(Host.Monitor, true);
				// Setting Monitor to true adds exactly one monitor to the shared list, and setting
				// it to false removes it.
				IHealthMonitor monitor = Assert.Single(clsAppGlobals.DeviceMonitors);
				Assert.Equal("Coin1", monitor.DeviceID());
				Assert.Equal("Disabled", monitor.HealthInfo());
				host.StartTL4();
				Assert.Equal("OK", monitor.HealthInfo());
				// "7" is past the six coin values, so the tick fails to read it.
				File.AppendAllText("COM1", "7");
				host.Performer._onCheckCoin();
				Assert.Equal("Coin reading failed.", monitor.HealthInfo());
				host.Set(Host.Monitor, false);
				Assert.Empty(clsAppGlobals.DeviceMonitors);
			}
		}

		[Fact]
		public void ClosingStopsTheValidatorAndRemovesTheTimerForm()
		{
			// There is no using block here: the test calls OnClosing itself and then checks the
			// state it leaves.
			Host host = new Host();
			host.StartTL4();
			host.Perf.OnClosing();
			Assert.False((bool)host.Get(Host.CoinEnable));
			Assert.True((bool)host.Get(Host.Paused));
			Assert.Equal(enmCoinState.Disabled, host.Get(Host.Status));
			Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>(), f => f is FRMRes);
		}
	}
}
