/*
 * Checks the conversions and guards that the jobs rely on: rejecting status values that are null
 * or not listed, mapping validator choices, the port fallback when loading settings, and Enable
 * and Disable on a CoinSetting taking effect only once.
 */
using System.IO;
using Xunit;

namespace EPCoinAcceptor.Tests
{
	/// <summary>The rules of EPPropCoinAcceptor.cs that the jobs rest on.</summary>
	public class RulesTests
	{
		[Fact]
		public void StatusAndValidatorTakeOnlyListedValues()
		{
			Assert.False(PropCoinStatusDesc.IsValidValue(null));
			Assert.False(PropCoinStatusDesc.IsValidValue((enmCoinState)7));
			// Converting an unknown number gives Disabled.
			Assert.Equal(enmCoinState.Disabled, PropCoinStatus.ToCoinStatus(7));
			Assert.Equal("LowValue", PropCoinStatusDesc.ToString(enmCoinState.LoValue));
			Assert.Equal(enumCoinValidatorType.MicroCoinTL4, PropCoinValidatorType.ToCoinValidatorType("MDB"));
			using (Host host = new Host())
			{
				host.Set(Host.Validator, 2);
				Assert.Equal(enumCoinValidatorType.MDB, host.Coin.ValidatorType);
				// Setting 2 selects MDB. After setting 0 the property still reads MDB, which sits
				// at list index 1.
				host.Set(Host.Validator, 0);
				Assert.Equal(enumCoinValidatorType.MDB, host.Get(Host.Validator));
				Assert.Equal(1, host.Props[Host.Validator].SelectIndex());
			}
		}

		[Fact]
		public void LoadSettingFallsBackToPort1()
		{
			CoinSetting coin = new CoinSetting();
			coin.port = 0;
			coin.SaveSetting();
			coin.port = 5;
			// A stored port 0 loads as 1, which overwrites the 5 set in memory.
			coin.LoadSetting();
			Assert.Equal(1, coin.port);
		}

		[Fact]
		public void EnableAndDisableAreDoneOnce()
		{
			CoinSetting coin = new CoinSetting();
			coin.port = 2;
			File.Delete("COM2");
			// With no COM2 file the open fails and leaves a nonzero nError, which Status reports.
			Assert.False(coin.Enable());
			Assert.NotEqual(0, coin.nError);
			Assert.Equal("Error code: " + coin.nError, coin.Status());

			File.WriteAllText("COM2", "");
			Assert.True(coin.Enable());
			File.Delete("COM2");
			// Enable on a port that is already open returns true without opening it again, so the
			// deleted file goes unnoticed.
			Assert.True(coin.Enable());		// not opened again
			coin.Disable();
			coin.Disable();
			Assert.False(coin.Enabled);
			Assert.Equal("Disabled", coin.Status());
		}
	}
}
