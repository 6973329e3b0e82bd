/*
 * Wraps coin-acceptor configuration as editable properties. Two enum-backed property/descriptor
 * pairs use a static selection table in the descriptor to define the accepted values, their
 * display names and their list indexes. Each property validates input through its descriptor's
 * static IsValidValue and falls back to a default value when input is rejected. CoinSetting keeps
 * the inserted credit and running total and persists them through the SetRegValue/GetRegValue
 * helpers. It drives either the TL4.dll functions or an frmMDB form, and ValidatorType changes,
 * config callbacks and the finalizer go through Disable/Enable. PropCoinSetting holds one
 * CoinSetting and shows its validator type and port.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using EPControl;

namespace EPCoinAcceptor
{
	public enum enmCoinState
	{
		Disabled,
		NoValue,
		LoValue,
		Normal
	}


	[Serializable]
	public class PropCoinStatus : clsProperty, ISerializable, ICloneable 
	{
		/// <summary>
		/// Returns the value cast to the enum only when the descriptor's table contains it; null, a
		/// value of another type, or an int outside the table all yield Disabled. A boxed int such
		/// as 2 unboxes to LoValue, which is how the deserializing constructor turns the stored int
		/// back into the enum.
		/// </summary>
		static public enmCoinState ToCoinStatus( Object p )
		{
			if ( PropCoinStatusDesc.IsValidValue( p ) ) 
			{
				return (enmCoinState) p;
			} 
			else 
			{
				return enmCoinState.Disabled;
			}
		}

		public PropCoinStatus()
			: base()
		{		
			oValue=enmCoinState.Disabled;
		}

		public PropCoinStatus( Object p )
			: base()
		{
			oValue = ToCoinStatus(p);
		}

		Object ICloneable.Clone()
		{
			return Clone2();
		}

		/// <summary>
		/// Stores the state as a plain int under "d", passing it through ToCoinStatus first, so an
		/// invalid held value is written as Disabled (0).
		/// </summary>
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			int					v=(int)ToCoinStatus(oValue);
			info.AddValue( "d", v );
		}

		protected PropCoinStatus( SerializationInfo info, StreamingContext context ) : base()
		{
			int					v=info.GetInt32("d");
			oValue = ToCoinStatus(v);
		}

		/// <summary>
		/// Invalid input leaves the current value untouched and returns false, so callers can tell
		/// rejection from success.
		/// </summary>
		public override bool setProperty(Object oVal)
		{
			if ( PropCoinStatusDesc.IsValidValue(oVal) ) 
			{
				oValue = ToCoinStatus(oVal);
				return true;
			}
			else 
			{
				return false;
			}
		}

		public override Object getCoreValue()
		{
			return oValue;
		}

		public override string ToString()
		{
			return ToDispString();
		}

		public override string ToDispString()
		{
			return PropCoinStatusDesc.ToString(oValue);
		}
	}



	public class PropCoinStatusDesc : clsPropertyDesc, ICloneable 
	{
		/// <summary>
		/// Static table shared by every descriptor; its order fixes the indexes SelectIndex
		/// returns, and GetSelectionList hands out this same array.
		/// </summary>
		static stPropertySelection[] selects;

		static PropCoinStatusDesc()
		{
			selects = new stPropertySelection[4];
			selects[0].sName = "Disabled";
			selects[0].Value = enmCoinState.Disabled;
			selects[1].sName = "NoValue";
			selects[1].Value = enmCoinState.NoValue;
			// The display names differ from the member names here: LoValue is shown as "LowValue"
			// and Normal as "HasValue".
			selects[2].sName = "LowValue";
			selects[2].Value = enmCoinState.LoValue;
			selects[3].sName = "HasValue";
			selects[3].Value = enmCoinState.Normal;
		}

		/// <summary>
		/// Linear search for the display name; a value of the right type that is missing from the
		/// table gives "", while null or another type makes the cast throw and the exception
		/// message is returned as the text.
		/// </summary>
		static public string ToString( Object v )
		{
			string					s = "";
			try
			{
				enmCoinState		val = (enmCoinState) v;
				for ( int i = 0; i < selects.Length; i++ )
				{
					if ( val == (enmCoinState)selects[i].Value)
					{
						s=selects[i].sName;
						break;
					}
				}
			}
			catch ( Exception ex )
			{
				s = ex.Message;
			}
			return s;
		}

		Object ICloneable.Clone()
		{
			return Clone2(); 
		}

		protected override void clsInit()
		{
			objProperty = new PropCoinStatus();
		}

		public PropCoinStatusDesc()
			: base()
		{	
		}

		public PropCoinStatusDesc(int idx, bool common, Object sample)
			: base(idx, common, sample)
		{
		}

		/// <summary>
		/// The cast is wrapped so that any type mismatch simply yields false; a value counts as
		/// valid only when it appears in selects, not merely because it casts.
		/// </summary>
		public static bool IsValidValue( Object x )
		{
			if ( x == null ) return false;
			bool				b = false;
			try 
			{
				enmCoinState		v = (enmCoinState) x;
				for ( int i = 0; i < selects.Length; i++ )
				{
					if ( (enmCoinState)selects[i].Value == v)
					{
						b = true;
						break;
					}
				}
			} 
			catch {}
			return b;
		}

		/// <summary>
		/// Maps the held value to its position in selects, e.g. LoValue gives 2; -1 means it was
		/// not found.
		/// </summary>
		public override int SelectIndex()
		{
			enmCoinState				p = (enmCoinState) objProperty.getValue();
			for ( int i = 0; i < selects.Length; i++ )
			{
				if ( (enmCoinState) selects[i].Value == p )
				{
					return i;
				}
			}

			return -1;
		}

		public override stPropertySelection[] GetSelectionList()
		{
			return selects;
		}

		public override bool allowInPlaceEditing()
		{
			return false;
		}

		public override string ToDispString()
		{
			return ToString(objProperty.getCoreValue());
		}
	}


	/// <summary>
	/// Members start at 1, so the default enum value 0 fails IsValidValue and is mapped to
	/// MicroCoinTL4 by ToCoinValidatorType.
	/// </summary>
	public enum enumCoinValidatorType
	{
		MicroCoinTL4		= 1,
		MDB					= 2
	}

	[Serializable]
	public class PropCoinValidatorType : clsProperty, ISerializable, ICloneable 
	{
		/// <summary>
		/// Same validation scheme as ToCoinStatus, but the fallback is MicroCoinTL4, e.g. an int 5
		/// or a null becomes MicroCoinTL4.
		/// </summary>
		static public enumCoinValidatorType ToCoinValidatorType( Object p )
		{
			if ( PropCoinValidatorTypeDesc.IsValidValue( p ) ) 
			{
				return (enumCoinValidatorType) p;
			} 
			else 
			{
				return enumCoinValidatorType.MicroCoinTL4;
			}
		}

		public PropCoinValidatorType()
			: base()
		{		
			oValue=enumCoinValidatorType.MicroCoinTL4;
		}

		public PropCoinValidatorType( Object p )
			: base()
		{
			oValue = ToCoinValidatorType(p);
		}

		Object ICloneable.Clone()
		{
			return Clone2();
		}

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			int					v=(int)ToCoinValidatorType(oValue);
			info.AddValue( "d", v );
		}

		protected PropCoinValidatorType( SerializationInfo info, StreamingContext context ) : base()
		{
			int					v=info.GetInt32("d");
			oValue = ToCoinValidatorType(v);
		}

		public override bool setProperty(Object oVal)
		{
			if ( PropCoinValidatorTypeDesc.IsValidValue(oVal) ) 
			{
				oValue = ToCoinValidatorType(oVal);
				return true;
			}
			else 
			{
				return false;
			}
		}

		public override Object getCoreValue()
		{
			return oValue;
		}

		public override string ToString()
		{
			return ToDispString();
		}

		public override string ToDispString()
		{
			return PropCoinValidatorTypeDesc.ToString(oValue);
		}
	}



	public class PropCoinValidatorTypeDesc : clsPropertyDesc, ICloneable 
	{
		static stPropertySelection[] selects;

		static PropCoinValidatorTypeDesc()
		{
			// Index 0 is MicroCoinTL4 and index 1 is MDB; SelectIndex and the displayed list
			// follow this order.
			selects = new stPropertySelection[2];
			selects[0].sName = "MicroCoin - TL4";
			selects[0].Value = enumCoinValidatorType.MicroCoinTL4;
			selects[1].sName = "Multi-Drop Bus";
			selects[1].Value = enumCoinValidatorType.MDB;
		}

		static public string ToString( Object v )
		{
			string					s = "";
			try
			{
				enumCoinValidatorType		val = (enumCoinValidatorType) v;
				for ( int i = 0; i < selects.Length; i++ )
				{
					if ( val == (enumCoinValidatorType)selects[i].Value)
					{
						s=selects[i].sName;
						break;
					}
				}
			}
			catch ( Exception ex )
			{
				s = ex.Message;
			}
			return s;
		}

		Object ICloneable.Clone()
		{
			return Clone2(); 
		}

		protected override void clsInit()
		{
			objProperty = new PropCoinValidatorType();
		}

		public PropCoinValidatorTypeDesc()
			: base()
		{	
		}

		public PropCoinValidatorTypeDesc(int idx, bool common, Object sample)
			: base(idx, common, sample)
		{
		}

		public static bool IsValidValue( Object x )
		{
			if ( x == null ) return false;
			bool				b = false;
			try 
			{
				enumCoinValidatorType		v = (enumCoinValidatorType) x;
				for ( int i = 0; i < selects.Length; i++ )
				{
					if ( (enumCoinValidatorType)selects[i].Value == v)
					{
						b = true;
						break;
					}
				}
			} 
			catch {}
			return b;
		}

		public override int SelectIndex()
		{
			enumCoinValidatorType				p = (enumCoinValidatorType) objProperty.getValue();
			for ( int i = 0; i < selects.Length; i++ )
			{
				if ( (enumCoinValidatorType) selects[i].Value == p )
				{
					return i;
				}
			}

			return -1;
		}

		public override stPropertySelection[] GetSelectionList()
		{
			return selects;
		}

		public override bool allowInPlaceEditing()
		{
			return false;
		}

		public override string ToDispString()
		{
			return ToString(objProperty.getCoreValue());
		}
	}



	[Serializable]
	public class PropCoinSettingDesc : PropClientSettingsDesc, ICloneable, ISerializable
	{
		protected override void clsInit()
		{
			objProperty = new PropCoinSetting();
		}

		public PropCoinSettingDesc()
			: base()
		{

		}

		public PropCoinSettingDesc(int idx, bool common, Object sample)
			: base(idx, common, sample)
		{
		}

		Object ICloneable.Clone()
		{
			return Clone2();
		}

		/// <summary>
		/// Delegates to the CoinSetting held by the property, which picks the dialog by its own
		/// validator type and sets retValue only when it returns true.
		/// </summary>
		public override bool showSelectionDialog(Form frmOwner, ref Object retValue)
		{	
			CoinSetting					v = (CoinSetting) objProperty.getValue();
			return v.showSelectionDialog(frmOwner, ref retValue);
		}


		public override bool allowInPlaceEditing()
		{
			return false;
		}

		public override bool useSelectionDialog()
		{
			return true;
		}

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData(info, context);
		}

		protected PropCoinSettingDesc( SerializationInfo info, StreamingContext context ) : base(info, context)
		{
		}
	}




	[Serializable]
	public class CoinSetting : EPClientSettings, ISerializable, ICloneable
	{
		const string	REG_PORT			= "Port";
		const string	REG_COIN			= "Coin";
		const string	REG_BILL			= "Bill";
		const string	REG_CURVALUE		= "CurrentValue";
		const string	REG_TOTALVALUE		= "TotalValue";
		const string	REG_PORTSETTINGS	= "PortSettings";


		/// <summary>
		/// EnableCoin receives the port plus exactly six coin values, so Enable depends on
		/// coinValues holding at least six entries, as init guarantees with coinValueCount of 6.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("TL4.dll")]
		private static extern short EnableCoin(short Port, short Coin1, short Coin2, short Coin3, short Coin4, short Coin5, short Coin6);

		[System.Runtime.InteropServices.DllImport("TL4.dll")]
		private static extern short ReadValue();

		[System.Runtime.InteropServices.DllImport("TL4.dll")]
		private static extern void DisableCoin();


		/// <summary>
		/// Raised with null event args after every positive credit added through AddCoinValue; Read
		/// adds credit without raising it.
		/// </summary>
		public event EventHandler		OnGetValue;

		protected enumCoinValidatorType	validatorType = enumCoinValidatorType.MicroCoinTL4;
		/// <summary>
		/// These counts size the arrays in init and bound the Insert checks and the Save/Load
		/// loops, so they must match the array lengths.
		/// </summary>
		public short					coinValueCount = 6;
		public short					billValueCount = 5;
		public short[]					coinValues = null;
		public short[]					billValues = null;
		public short					port = 1;
		public string					settings = "9600,n,8,1";
		protected bool					bEnabled = false;
		/// <summary>
		/// Remembers whether the device was on when configuration began, so OnAfterConfig can turn
		/// it back on.
		/// </summary>
		protected bool					bEnabledBeforeCFG = false;
		/// <summary>
		/// 0 means success; otherwise the native EnableCoin return code, or 1 when the MDB form
		/// fails to open its port. Status reports it.
		/// </summary>
		public short					nError=0;
		protected bool					bReadFail=false;
		protected double				nCurValue = 0;
		protected double				nTotalValue = 0;
		protected frmMDB				objMDB = null;


		public CoinSetting()
		{
			init();
		}

		/// <summary>
		/// Disable does nothing unless the device is enabled; when it is, collection closes the
		/// device and saves the total.
		/// </summary>
		~CoinSetting()
		{
			Disable();
		}

		/// <summary>
		/// Disable runs while the old type is still set, because Disable branches on validatorType
		/// to pick the matching close path; the device is re-enabled under the new type only if it
		/// was on before.
		/// </summary>
		public enumCoinValidatorType ValidatorType
		{
			get {return validatorType;}
			set
			{
				if ( validatorType != value )
				{
					bool			b = bEnabled;
					Disable();
					validatorType = value;
					if ( b )
					{
						Enable();
					}
				}
			}
		}

		/// <summary>
		/// If Enable fails in OnAfterConfig, the object stays disabled and nError holds the
		/// failure.
		/// </summary>
		public override void OnBeforeConfig()
		{
			bEnabledBeforeCFG = bEnabled;
			if ( bEnabledBeforeCFG )
			{
				Disable();
			}
		}

		public override void OnAfterConfig()
		{
			if ( bEnabledBeforeCFG )
			{
				Enable();
			}
		}

		/// <summary>
		/// Zero or negative amounts are ignored; otherwise both credit and total grow, e.g. credit
		/// 25 plus a 10 gives 35, listeners are notified, and the total is persisted.
		/// </summary>
		public void AddCoinValue(double v)
		{
			if (v>0)
			{
				nCurValue += v;
				nTotalValue += v;
				if ( OnGetValue != null ) OnGetValue(this, null);
				SaveTotal();
			}
		}


		/// <summary>
		/// Out-of-range indexes are ignored; index 2 with the default table credits 25.
		/// </summary>
		public void InsertCoinValue(short i)
		{
			if ( i >= 0 && i < coinValueCount )
			{
				this.AddCoinValue( coinValues[i] );
			}
		}

		public void InsertBillValue(short i)
		{
			if ( i >= 0 && i < billValueCount )
			{
				this.AddCoinValue( billValues[i] );
			}
		}

		/// <summary>
		/// Sets the credit only; the total is unchanged and nothing is persisted.
		/// </summary>
		public void SetCoinValue(double v)
		{
			nCurValue = v;
		}


		/// <summary>
		/// Default denominations. Both constructors call this before anything else, because
		/// LoadSetting writes into these arrays and needs them to exist.
		/// </summary>
		protected virtual void init()
		{
			coinValues = new short[coinValueCount];
			coinValues[0] = 5;			// 5c
			coinValues[1] = 10;			// 10c
			coinValues[2] = 25;			// 25c
			coinValues[3] = 50;			// 50c
			coinValues[4] = 100;		// $1.00
			coinValues[5] = 200;		// $2.00

			billValues = new short[billValueCount];
			billValues[0] = 100;		// $1.00
			billValues[1] = 200;		// $2.00
			billValues[2] = 500;		// $5.00
			billValues[3] = 1000;		// $10.00
			billValues[4] = 2000;		// $20.00
		}

		public override void SaveSettings()
		{
			base.SaveSettings();
			this.SaveSetting();
		}

		public override void LoadSettings()
		{
			base.LoadSettings();
			this.LoadSetting();
		}

		public override string MainRegistryKey
		{
			get
			{
				return "CoinSettings";
			}
		}


		public virtual double CurrentValue
		{
			get {return nCurValue;}
		}

		/// <summary>
		/// Reading the total also writes it to storage.
		/// </summary>
		public virtual double TotalValue
		{
			get 
			{
				SaveTotal();
				return nTotalValue;
			}
			set 
			{
				nTotalValue = value;
				SaveTotal();
			}
		}

		/// <summary>
		/// Deducts a charge, clamping at zero: a credit of 30 minus 50 becomes 0, not -20.
		/// </summary>
		public virtual void CountDown(double v)
		{
			nCurValue -= v;
			if ( nCurValue < 0 )
			{
				nCurValue = 0;
			}
		}


		/// <summary>
		/// Does nothing when already enabled and returns the resulting state. On the MDB path a
		/// disposed form is dropped and recreated, then shown, loaded with this object and hidden
		/// before its port is opened. bEnabled is set only when nError ends at 0.
		/// </summary>
		public virtual bool Enable()
		{
			if ( !bEnabled )
			{
				if ( validatorType == enumCoinValidatorType.MicroCoinTL4 )
				{
					nError = EnableCoin(port, coinValues[0], coinValues[1], coinValues[2], coinValues[3], coinValues[4], coinValues[5]);
				}
				else
				{
					if ( objMDB != null && objMDB.IsDisposed )
					{
						objMDB = null;
					}
					if ( objMDB == null )
					{
						objMDB = new frmMDB();
					}
					objMDB.Show();
					objMDB.LoadData(this);
					objMDB.Hide();
					if ( objMDB.OpenPort() )
					{
						nError = 0;
					}
					else
					{
						nError = 1;
					}
				}
				if ( nError == 0 )
				{
					bEnabled = true;
				}
			}
			return bEnabled;
		}

		/// <summary>
		/// The flag is cleared first. On the MDB path bCanClose is set before Close, and the form
		/// reference is dropped even when it was already disposed. The total is saved on every real
		/// disable.
		/// </summary>
		public virtual void Disable()
		{
			if ( bEnabled )
			{
				bEnabled = false;
				if ( validatorType == enumCoinValidatorType.MicroCoinTL4 )
				{
					DisableCoin();
				}
				else if ( validatorType == enumCoinValidatorType.MDB )
				{
					if ( objMDB != null )
					{
						if ( !objMDB.IsDisposed )
						{
							objMDB.ClosePort();
							objMDB.bCanClose = true;
							objMDB.Close();
						}
						objMDB = null;
					}
				}
				SaveTotal();
			}
		}

		/// <summary>
		/// Only the TL4 type polls the driver; for MDB this returns 0 and leaves credit alone. A
		/// negative reading marks a failed read and is returned as 0; a reading of 0 or more is
		/// added to credit and total, and the total is saved.
		/// </summary>
		public virtual short Read()
		{
			short				v=0;

			if ( validatorType == enumCoinValidatorType.MicroCoinTL4 )
			{
				v = ReadValue();

				if (v < 0)
				{
					bReadFail = true;
					v = 0;
				}
				else
				{
					bReadFail = false;
					nCurValue += v;
					nTotalValue += v;
					SaveTotal();
				}
			}
			return v;
		}



		/// <summary>
		/// An error code wins even when disabled: a failed Enable with code 3 gives "Error code:
		/// 3". Without an error, a disabled device shows "Disabled", and an enabled one reports the
		/// last read result.
		/// </summary>
		public virtual string Status()
		{
			if ( Enabled || nError != 0 )
			{
				if ( nError != 0 )
				{
					return "Error code: " + nError.ToString();
				}
				else
				{
					if ( bReadFail )
					{
						return "Coin reading failed.";
					}
					else
					{
						return "OK";
					}
				}
			}
			else
			{
				return "Disabled";
			}			
		}

		public bool Enabled
		{
			get {return bEnabled;}
		}

		public virtual void SaveTotal()
		{
			SetRegValue( REG_TOTALVALUE, nTotalValue );
		}

		/// <summary>
		/// Keys are numbered from 1 ("Coin1".."Coin6", "Bill1".."Bill5"); the validator type is not
		/// written here but travels in the serialized "t" value.
		/// </summary>
		public virtual void SaveSetting()
		{
			SetRegValue(REG_PORT, port);
			for ( short i = 0; i < this.coinValueCount; i++ )
			{
				SetRegValue(REG_COIN + (i+1).ToString(), coinValues[i]);
			}
			SetRegValue( REG_CURVALUE, nCurValue );
			SetRegValue( REG_TOTALVALUE, nTotalValue );
			SetRegValue( REG_PORTSETTINGS, settings );
			for ( short i = 0; i < this.billValueCount; i++ )
			{
				SetRegValue(REG_BILL + (i+1).ToString(), billValues[i]);
			}

		}

		/// <summary>
		/// A stored port below 1, such as a missing 0, becomes 1. Array entries and the port string
		/// are taken as stored without checks.
		/// </summary>
		public virtual void LoadSetting()
		{
			port = GetRegValueShort(REG_PORT);
			if (port < 1)
			{
				port = 1;
			}
			for ( short i = 0; i < coinValueCount; i++ )
			{
				coinValues[i] = this.GetRegValueShort(REG_COIN + (i+1).ToString());
			}
			nCurValue = GetRegValueDouble(REG_CURVALUE);
			nTotalValue = GetRegValueDouble(REG_TOTALVALUE);
			settings = GetRegValueString( REG_PORTSETTINGS );
			for ( short i = 0; i < billValueCount; i++ )
			{
				billValues[i] = this.GetRegValueShort(REG_BILL + (i+1).ToString());
			}
		}

		/// <summary>
		/// Clears only the running total; the current credit is kept.
		/// </summary>
		public virtual void ResetValue()
		{
			nTotalValue = 0;
			SetRegValue( REG_TOTALVALUE, nTotalValue );
		}


		/// <summary>
		/// The native-driver path reloads from the registry before editing, keeping the current
		/// credit, and only coin values and port are taken back. For the other type, one form is
		/// reused for both the dialog and the port. Either way it returns true only when the dialog
		/// ends with OK.
		/// </summary>
		public virtual bool showSelectionDialog(Form frmOwner, ref Object retValue)
		{
			if ( validatorType == enumCoinValidatorType.MicroCoinTL4 )
			{
				dlgPropCoinSetting				frm = new dlgPropCoinSetting();
				// LoadSetting replaces nCurValue with the stored credit, so the live credit is
				// saved here and put back after the reload.
				double							curValue = nCurValue;
				this.LoadSetting();
				nCurValue = curValue;
				frm.LoadData(this);

				if ( clsAppGlobals.ShowModule(frm, frmOwner) == DialogResult.OK )
				{
					coinValues = frm.objData.coinValues;
					port = frm.objData.port;
					SaveSetting();
					retValue = this;
					return true;
				}
			}
			else if ( validatorType == enumCoinValidatorType.MDB )
			{
				if ( objMDB == null )
				{
					objMDB = new frmMDB();
					objMDB.Show();
					objMDB.LoadData(this);
					objMDB.Hide();
				}
				if ( clsAppGlobals.ShowModule(objMDB, frmOwner) == DialogResult.OK )
				{
					SaveSetting();
					retValue = this;
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// init must run before LoadSetting so the arrays exist. Apart from base data, only the
		/// validator type comes from the stream; an invalid "t" maps to MicroCoinTL4. Port,
		/// denominations, credit and total are reloaded from storage.
		/// </summary>
		protected CoinSetting( SerializationInfo info, StreamingContext context )
		{
			init();
			base.BaseConstructor( info, context );
			validatorType = PropCoinValidatorType.ToCoinValidatorType( info.GetInt32("t") );
			this.LoadSetting();
		}

		/// <summary>
		/// Serializing also writes all settings to storage through SaveSetting, the counterpart of
		/// the reload in the deserializing constructor.
		/// </summary>
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			int						v= (int) validatorType;
			info.AddValue("t", v );
			SaveSetting();
		}


		/// <summary>
		/// The coin array is copied element by element into a new array, so editing the clone's
		/// coin values does not change this object's.
		/// </summary>
		public override Object Clone()
		{
			CoinSetting				v = (CoinSetting) base.Clone();
			v.validatorType = validatorType;
			v.coinValueCount = this.coinValueCount;
			if ( coinValueCount > 0 )
			{
				v.coinValues = new short[coinValueCount];
				for ( short i = 0; i < coinValueCount; i++ )
				{
					v.coinValues[i] = coinValues[i];
				}
			}
			v.port = port;
			v.settings = settings;
			return v;
		}
	}



	[Serializable]
	public class PropCoinSetting : PropClientSettings, ISerializable, ICloneable 
	{
		public PropCoinSetting()
			: base()
		{		
			oValue=new CoinSetting();
		}

		/// <summary>
		/// A null or a non-CoinSetting argument is replaced by a fresh default CoinSetting, so
		/// oValue always holds one after construction.
		/// </summary>
		public PropCoinSetting( Object p )
			: base()
		{
			if ( p == null )
			{
				oValue = new CoinSetting();
				return;
			}
			if ( p is CoinSetting )
			{
				oValue = p;
			}
			else
			{
				oValue = new CoinSetting();
			}
		}

		/// <summary>
		/// Stores the given CoinSetting reference itself; other types are rejected with false.
		/// </summary>
		public override bool setProperty(Object oVal)
		{
			if ( oVal is CoinSetting )
			{
				oValue = oVal;
				return true;
			}
			else 
			{
				return false;
			}
		}

		Object ICloneable.Clone()
		{
			return Clone2();
		}

		/// <summary>
		/// A missing or wrong-typed value is replaced by a default before writing. Writing the
		/// CoinSetting under "v" runs its GetObjectData, which also saves its settings.
		/// </summary>
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			CoinSetting				v = oValue as CoinSetting;
			if ( v == null )
			{
				v = new CoinSetting();
				oValue = v;
			}
			info.AddValue( "v", v, typeof(CoinSetting) );
		}

		protected PropCoinSetting( SerializationInfo info, StreamingContext context ) : base()
		{
			oValue = info.GetValue( "v", typeof(CoinSetting) );
		}

		/// <summary>
		/// Produces text such as "Multi-Drop Bus - Port 2", first replacing a missing CoinSetting
		/// with a default.
		/// </summary>
		public override string ToDispString()
		{
			CoinSetting				v = oValue as CoinSetting;
			if ( v == null )
			{
				v = new CoinSetting();
				oValue = v;
			}
			return PropCoinValidatorTypeDesc.ToString(v.ValidatorType) + " - Port " + v.port;
		}


		public override string ToString()
		{
			return ToDispString();
		}

	}


}
