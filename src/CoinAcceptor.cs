/*
 * Implements a coin-acceptor performer: it wraps a CoinSetting validator object, tracks credit and
 * a status, and exposes properties, methods and events to the EPControl host through index tables.
 * The static constructor builds the name, description and method tables once, and every instance
 * shares them. Each instance owns its own property descriptors and four event objects. At run time
 * a hidden FRMRes form holds the check timer. Each call to _onCheckCoin reads the validator,
 * raises InsertCoin, can deduct a time price, and runs setState, which raises GotMinValue,
 * ValueLow and ValueOut. Host actions arrive through DO, and property edits go through setProperty
 * and OnPropertyChange, which recompute the cached pricing fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

using EPControl;


namespace EPCoinAcceptor
{
	[Serializable]
	public class CoinAcceptor:IPerformer,Iepid,IProperties,ISerializable,IUIResource,IHealthMonitor
	{
		/// <summary>
		/// Returned by IPerformer.Version.
		/// </summary>
		private const short VERSION = 1;
		private const ushort CatID = 27;
		
		// Properties
		private const int ID_Name = 0;
		/// <summary>
		/// Property IDs double as indexes into propDescs, PROPNames and PROPDescs, so all three
		/// must keep the same order.
		/// </summary>
		private const int ID_Validator = 1;
		private const int ID_Settings = 2;
        private const int ID_ChkPeriod = 3;
        private const int ID_TimePrice = 4;
        private const int ID_UsePrice = 5;
        private const int ID_MinValue = 6;
        private const int ID_LowValue = 7;
        private const int ID_CurValue = 8;
        private const int ID_TotalValue = 9;
        private const int ID_Status = 10;
        private const int ID_Paused = 11;
        private const int ID_CoinEnable = 12;
        private const int ID_Monitor = 13;

        /// <summary>
        /// Equals the number of property IDs, 0 through 13, and sizes propDescs.
        /// </summary>
        private const int PropertyCount = 14;

		// Methods
		private const int IDM_SetProp = 0;
		/// <summary>
		/// Method IDs are matched against objAction.nMethodID in DO and also index objMethods and
		/// the methodNames and methodDescs arrays built in the static constructor.
		/// </summary>
		private const int IDM_Start = 1;
		private const int IDM_Pause = 2;
		private const int IDM_Resume = 3;
		private const int IDM_Stop = 4;
        private const int IDM_Count1 = 5;
        private const int IDM_Reset = 6;

        private const int IDM_AssignActs = 7;
        private const int IDM_SetValue = 8;
        private const int IDM_AddValue = 9;
        private const int IDM_SetTotal = 10;

		/// <summary>
		/// Equals the number of method IDs, 0 through 10, and bounds getMethod.
		/// </summary>
		private const int MethodCount = 11;

        // Events
        private const int IDE_InsertCoin = 200;
        /// <summary>
        /// Event IDs are consecutive from IDE_InsertCoin. EventIDtoIndex subtracts 200, so 202 maps
        /// to index 2, which is eValueLow in EPevents.
        /// </summary>
        private const int IDE_GotMinValue = 201;
        private const int IDE_ValueLow = 202;
        private const int IDE_ValueOut = 203;

		// static member
		private static Image DefImg;
		private static string TYPENAME;
		private static string	sDesc = null;
		/// <summary>
		/// These message sets hold the default English names and descriptions. Text is read back
		/// from them by index through clsAppGlobals.objUIText.GetText.
		/// </summary>
		private static clsUIMessages objUIType;
		private static clsUIMessages objUIProperty;
		private static clsUIMessages objUIPropertyDesc;
		private static clsUIMessages objUIEvent;
		private static clsUIMessages objUIEventDesc;
		private static clsUIMessages objUIMethod;
		private static clsUIMessages objUIMethodDesc;
		
		private static string[] PROPNames;				// Properties' name
		private static string[] PROPDescs;				// Properties' description
		/// <summary>
		/// Shared by all instances. getMethod re-points each entry's owner at the instance that
		/// asks for it.
		/// </summary>
		private static clsMethod[] objMethods;	        // Methods
        private static short eventCount;                // eventCount
        private static string[] EventNames;             // Event Name
        private static string[] EventDescs;             // Event Description

		// instance member
		private int nParentID = 0;
		/// <summary>
		/// Only the Changed setter writes this, and only outside run mode.
		/// </summary>
		private bool bChanged = false;
		private Image instImg = null;


		/// <summary>
		/// Holds the value of Iepid.ID.
		/// </summary>
		private int nID = 0;    // not used, used by NodeManager

		//-----------------------------------------------------------------------------
		// properties descriptor
		//-----------------------------------------------------------------------------
		private clsPropertyDesc[]	propDescs = new clsPropertyDesc[PropertyCount];

        // event object
        private IEvent[] EPevents = new IEvent[eventCount];
        /// <summary>
        /// These four objects fill EPevents in Init, in the same order as the IDE_ constants.
        /// </summary>
        private clsEPEvent eInsertCoin = new clsEPEvent(IDE_InsertCoin);
        private clsEPEvent eGotMinValue = new clsEPEvent(IDE_GotMinValue);
        private clsEPEvent eValueLow = new clsEPEvent(IDE_ValueLow);
        private clsEPEvent eValueOut = new clsEPEvent(IDE_ValueOut);
        
        /// <summary>
        /// True when the validator reports itself enabled. Reading it needs coin to be set.
        /// </summary>
        private bool CoinEnabled
        {
            get { return coin.Enabled; }
        }
        /// <summary>
        /// Reflects the timer form, not the Pause and Resume methods. It is true when there is no
        /// form, the form is disposed, or its timer is off.
        /// </summary>
        private bool Paused
        {
            get { return (frmOwner == null || frmOwner.IsDisposed == true || frmOwner.TimerEnabled == false); }
        }
        // other variable
        private enmCoinState Status = enmCoinState.Disabled;
        /// <summary>
        /// Seconds per check, kept between 1 and 6 by OnPropertyChange.
        /// </summary>
        private int chkPeriod = 1;
        /// <summary>
        /// Timer interval in milliseconds, always chkPeriod * 1000.
        /// </summary>
        private int period = 1000;
        private long lo = 0; // = minValue/2
        /// <summary>
        /// Stays 0 until the MinValue property is applied, after which it is at least 1.
        /// </summary>
        private long minValue = 0;
        /// <summary>
        /// Pause clears this and Resume sets it. It starts false, so time charging only begins
        /// after Resume.
        /// </summary>
        private bool bUseTimePrice = false;
        /// <summary>
        /// Credit deducted on each check while time pricing is on: TimePrice times chkPeriod.
        /// </summary>
        private double timeAmount = 0;
        /// <summary>
        /// Credit deducted by each Count1, taken from UsePrice.
        /// </summary>
        private long useAmount = 0;
        /// <summary>
        /// Validator object taken from the Settings property descriptor in setDefault,
        /// OnDeserialize or a Settings change. Most members use it without a null check.
        /// </summary>
        private CoinSetting coin = null;
        protected FRMRes frmOwner = null;
        private IEPUIDesigner grpOwner = null;

        /// <summary>
        /// A static constructor runs before any instance field initializer. That is why eventCount
        /// is already 4 when EPevents is sized.
        /// </summary>
        static CoinAcceptor()
        {
            eventCount = 4;
            TYPENAME = "CoinAcceptor";
            sDesc = "Drives a coin validator (TL4 or MDB), keeps credit and a total, and charges by time and by use";
            // Blank 16x16 icon, used by ImageIcon when no instance image is set.
            DefImg = new Bitmap(16, 16);

            PROPNames = new string[] { "Name", "Validator", "Settings", "ChkPeriod", "TimePrice", "UsePrice", "MinValue",
                "LowValue", "CurValue", "TotalValue", "Status", "Paused", "CoinEnable", "Monitor" };
            PROPDescs = new string[] {
                "Name of the component",
                "Coin validator type: MicroCoin TL4 or Multi-Drop Bus (MDB)",
                "Validator settings: port, coin values and bill values, kept in the registry",
                "Seconds between coin checks, 1 to 6",
                "Price per second, charged on each check after Resume",
                "Price charged by each Count1",
                "Credit that raises GotMinValue",
                "Low-credit threshold: at or below it the status is LowValue and ValueLow is raised",
                "Current credit",
                "Running total of all credit taken",
                "Credit status: Disabled, NoValue, LowValue or HasValue",
                "True when the coin check timer is not running",
                "True when the validator is enabled",
                "Lists the validator in the device monitor" };

            // SetProp: a property and a value; AssignActs: an event and actions; SetValue, AddValue
            // and SetTotal: a value.
            clsPropertyDesc propParam = new clsPropertyDesc();
            propParam.objProperty = new clsPropPerformerProp();
            objMethods = new clsMethod[MethodCount];
            // SetProp takes two parameters: a performer-property choice and an untyped value. DO
            // reads them as methodParams[0] and [1].
            objMethods[IDM_SetProp] = new clsMethod(propParam, new clsPropertyDesc());
            objMethods[IDM_Start] = new clsMethod();
            objMethods[IDM_Pause] = new clsMethod();
            objMethods[IDM_Resume] = new clsMethod();
            objMethods[IDM_Stop] = new clsMethod();
            objMethods[IDM_Count1] = new clsMethod();
            objMethods[IDM_Reset] = new clsMethod();
            objMethods[IDM_AssignActs] = new clsMethod(new clsPropertyDesc(), new clsPropertyDesc());
            objMethods[IDM_SetValue] = new clsMethod(new clsPropertyDesc());
            objMethods[IDM_AddValue] = new clsMethod(new clsPropertyDesc());
            objMethods[IDM_SetTotal] = new clsMethod(new clsPropertyDesc());
            // Order must match the IDM_ constants, because getMethod looks up text by method
            // index.
            string[] methodNames = { "SetProp", "Start", "Pause", "Resume", "Stop", "Count1", "Reset",
                "AssignActs", "SetValue", "AddValue", "SetTotal" };
            string[] methodDescs = {
                "Sets a property to a value",
                "Enables the validator and starts checking coins; the credit starts at 0",
                "Stops charging by time",
                "Starts charging by time",
                "Stops checking coins and disables the validator",
                "Charges one use (UsePrice)",
                "Clears the running total",
                "Assigns actions to an event",
                "Sets the current credit",
                "Adds to the current credit and the running total",
                "Sets the running total" };

            // Order must match IDE_InsertCoin through IDE_ValueOut, because getEventNameByID
            // indexes by ID minus 200.
            EventNames = new string[] { "InsertCoin", "GotMinValue", "ValueLow", "ValueOut" };
            EventDescs = new string[] {
                "A coin or bill was taken",
                "The credit reached MinValue",
                "The credit fell to LowValue or below",
                "The credit ran out" };

            // The type set holds the type name at index 0 and the description at index 1.
            // StaticTypeName and StaticDescription read those two slots.
            objUIType = new clsUIMessages(TYPENAME, sDesc);
            objUIProperty = new clsUIMessages(PROPNames);
            objUIPropertyDesc = new clsUIMessages(PROPDescs);
            objUIMethod = new clsUIMessages(methodNames);
            objUIMethodDesc = new clsUIMessages(methodDescs);
            objUIEvent = new clsUIMessages(EventNames);
            objUIEventDesc = new clsUIMessages(EventDescs);
        }

		public CoinAcceptor()
		{
			// Init fills every descriptor slot and the event array before the object is used.
			Init();
		}

        ~CoinAcceptor()
        {
            // Stops and closes the timer form and disables the validator, if a form reference is
            // still held.
            removeCoinForm();
        }

        //-----------------------------------------------------------------------------
        // Initialize data members and objects.
        //-----------------------------------------------------------------------------
        void Init()
        {
            // The name defaults to Coin1. It is read-only at run time and cannot be used as a
            // method parameter.
            propDescs[ID_Name] = new clsPropertyDesc(ID_Name,false,"Coin1");
            propDescs[ID_Name].bRuntimeReadOnly = true;
            propDescs[ID_Name].nAttributes = (short)enmPropAttrb.attrNotUsedAsParameter;

            propDescs[ID_Validator] = new PropCoinValidatorTypeDesc(ID_Validator, false, enumCoinValidatorType.MicroCoinTL4);
            // Starts with a null value. The CoinSetting that coin points to is read from this
            // descriptor.
            propDescs[ID_Settings] = new PropCoinSettingDesc(ID_Settings, false, null);
            
            // runtime properties
            propDescs[ID_TimePrice] = new clsPropertyDesc(ID_TimePrice,false,0);
            propDescs[ID_UsePrice] = new clsPropertyDesc(ID_UsePrice,false,0);
            // ChkPeriod is filled after TimePrice and UsePrice, but only the slot matters here.
            // Each slot must match its ID_ constant because lookups index by ID.
            propDescs[ID_ChkPeriod] = new clsPropertyDesc(ID_ChkPeriod,false,1);
            propDescs[ID_MinValue] = new clsPropertyDesc(ID_MinValue,false,0);
            // LowValue defaults to 500. It reaches the lo field only when OnPropertyChange runs
            // for this index.
            propDescs[ID_LowValue] = new clsPropertyDesc(ID_LowValue,false,500);

            propDescs[ID_CurValue] = new clsPropertyDesc(ID_CurValue, false, 0);
            // The value, total, status, paused and enable slots are read-only. The indexer writes
            // fresh values into them before returning them.
            propDescs[ID_CurValue].bRuntimeReadOnly = true;
            propDescs[ID_CurValue].bReadOnly = true;

            propDescs[ID_TotalValue] = new clsPropertyDesc(ID_TotalValue, false, 0);
            propDescs[ID_TotalValue].bRuntimeReadOnly = true;
            propDescs[ID_TotalValue].bReadOnly = true;

            propDescs[ID_Status] = new PropCoinStatusDesc(ID_Status, false, enmCoinState.NoValue);
            propDescs[ID_Status].bRuntimeReadOnly = true;
            propDescs[ID_Status].bReadOnly = true;

            propDescs[ID_Paused] = new clsPropBoolDesc(ID_Paused, false, true);
            propDescs[ID_Paused].bRuntimeReadOnly = true;
            propDescs[ID_Paused].bReadOnly = true;

            propDescs[ID_CoinEnable] = new clsPropBoolDesc(ID_CoinEnable, false, true);
            propDescs[ID_CoinEnable].bRuntimeReadOnly = true;
            propDescs[ID_CoinEnable].bReadOnly = true;

            // When Monitor is set true through OnPropertyChange, the instance registers with the
            // device monitor.
            propDescs[ID_Monitor] = new clsPropBoolDesc(ID_Monitor, false, false);
            
            clsProperty.AssignOwner(this);

            // getEventByIndex returns these directly, so slot i must hold the event whose ID is
            // 200 + i.
            EPevents[0] = eInsertCoin;
            EPevents[1] = eGotMinValue;
            EPevents[2] = eValueLow;
            EPevents[3] = eValueOut;
        }

        #region ISerializable Members
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Saving is delegated to clsPerformerSerializer, working over this instance's property
            // descriptors.
            clsPerformerSerializer ser = new clsPerformerSerializer(this);
            ser.Save(info, context);
        }
        protected CoinAcceptor(SerializationInfo info, StreamingContext context)
        {
            // Init must run before Load so that every descriptor slot exists for the serializer to
            // fill.
            Init();
            clsPerformerSerializer ser = new clsPerformerSerializer(this);
            ser.Load(info, context);
        }
        #endregion

		#region IPerformer Members
        short IPerformer.Version { get { return VERSION; } }
        int IPerformer.ParentID { get { return nParentID; } set { nParentID = value; } }
        IEPUIDesigner IPerformer.GroupOwner { get { return grpOwner; } set { grpOwner = value;} }
        void IPerformer.OnLanguageChange()
        {
        }
        void IPerformer.OnRebindData()
        {
        }
        void IPerformer.setDefault()
        {
            // Read before setting the Name property, so the current instance name becomes the Name
            // value.
            string instName = ((Iepid)this).InstanceName;
            createCoinForm();
            propDescs[ID_Name].objProperty.setProperty(instName);
            // The validator comes from the Settings descriptor. LoadSetting then fills it, and its
            // OnGetValue event is hooked to coin_OnGetValue.
            coin = (CoinSetting)propDescs[ID_Settings].objProperty.getCoreValue();
            coin.LoadSetting();
            coin.OnGetValue += new EventHandler(coin_OnGetValue);
            bool bReload = false;
            ((IProperties)this).OnPropertyChange(ID_Name, propDescs[ID_Name].objProperty.getCoreValue(), ref bReload);
        }
        void IPerformer.OnModeChange(bool bRun)
        {
            // Entering run mode creates the timer form. Leaving it closes the form and disables
            // the validator.
            if (bRun == true)
            {
                createCoinForm();
            }
            else
            {
                removeCoinForm();
            }
        }
        private void createCoinForm()
        {
            // Does nothing in design mode, so frmOwner stays null there.
            if (clsAppGlobals.RunMode == true)
            {
                // A disposed form cannot be shown again, so its reference is dropped and a new
                // form is made.
                if (frmOwner != null && frmOwner.IsDisposed == true)
                    frmOwner = null;
                if (frmOwner == null)
                {
                    frmOwner = new FRMRes();
                    // The form gets a reference to this instance before it is shown.
                    frmOwner.SetCoinOwner(this);
                    // Show creates the window. Hide then keeps it off screen, and the form stays
                    // alive to hold the timer.
                    frmOwner.Show();
                    frmOwner.Hide();
                }
            }
        }
        private void removeCoinForm()
        {
            if (frmOwner != null)
            {
                if (frmOwner.IsDisposed == false)
                {
                    // The timer is stopped before Close.
                    frmOwner.DisableTimer();
                    frmOwner.Close();
                }
                // The reference is cleared even when the form was already disposed. The validator
                // is disabled only on this path, when a form existed.
                frmOwner = null;
                if (coin != null) // just in case
                {
                    coin.Disable();
                }
            }
        }
		void IPerformer.OnDeserialize()
		{
            // Same wiring as setDefault, plus SetOwner, which links the setting back to this
            // instance and the Settings property ID.
            coin = (CoinSetting)propDescs[ID_Settings].objProperty.getCoreValue();
            coin.SetOwner(this,ID_Settings);
            coin.LoadSetting();
            coin.OnGetValue += new EventHandler(coin_OnGetValue);
            createCoinForm();
            bool bReload = false;
            // Properties are replayed from index 1 upward. Index 0, the name, is skipped.
            for (int i = 1; i < PropertyCount; i++)
            {
                ((IProperties)this).OnPropertyChange(i, propDescs[i].objProperty.getCoreValue(), ref bReload);
            }
		}
        void IPerformer.OnClosing()
        {
            // Stops the timer and validator and sets the status to Disabled, then closes the form.
            stopCoin();
            removeCoinForm();
        }
        void IPerformer.setRunData(string dataName, object data)
        {
        }
        object IPerformer.getRunData(string dataName)
        {
            return null;
        }
        // Methods
        int IPerformer.getMethodCount()
        {
            return MethodCount;
        }
        clsMethod IPerformer.getMethod(int index)
        {
            // Out-of-range indexes return null, not an exception.
            if ((index < 0)||(index >= MethodCount))
                return null;
            // The method objects are shared statically, so owner and parameter owners are
            // reassigned on every call. They always point at the last instance that called
            // getMethod.
            objMethods[index].owner = this;
            for (int i = 0; i < objMethods[index].ParamCount; i++)
            {
                clsPropertyDesc param = objMethods[index].getParameterType(i);
                if (param != null)
                    param.SetOwner(this);
            }
            // Name and description are refreshed from the message tables on each request.
            objMethods[index].SetDescription( clsAppGlobals.objUIText.GetText(objUIMethod, (ushort)index),
                                              clsAppGlobals.objUIText.GetText(objUIMethodDesc,(ushort)index));
            return objMethods[index];
        }
        void IPerformer.OnSetMethodParameter(clsMethod Method)
        {
        }
        DialogResult IPerformer.SetActionParameters(clsMethod Method, clsAction objAct)
        {
            // Returns Retry and makes no changes to the action.
            return DialogResult.Retry;
        }

        // Events
        private void _onInsertCoin()
        {
            eInsertCoin.epHandler(this, null);
        }
        private void _onGotMinValue()
        {
            eGotMinValue.epHandler(this, null);
        }
        private void _onLowValue()
        {
            eValueLow.epHandler(this, null);
        }
        private void _onValueOut()
        {
            eValueOut.epHandler(this, null);
        }
        /// <summary>
        /// Public so the run-time timer path can reach it. Every member it uses needs coin to be
        /// set.
        /// </summary>
        public void _onCheckCoin()
        {
            // A positive result from Read counts as a coin or bill taken. Zero or less skips the
            // insert events.
            short ret = coin.Read();

            if (ret > 0)
            {
                // raise insertCoin event
                eInsertCoin.epHandler(this, null);

                // check mini value, must > 1, in case minValue is set as zero or negative
                if (Status == enmCoinState.NoValue && coin.CurrentValue >= minValue)
                {
                    Status = enmCoinState.Normal;
                    eGotMinValue.epHandler(this, null);
                }
            }
            // Time charging runs on every check after Resume, whether or not a coin arrived.
            if (bUseTimePrice == true)
            {
                coin.CountDown(timeAmount);
            }
            // Runs last, so events for coins and time charges that both happen in the same check
            // are worked out from the final credit.
            setState();
        }
        /// <summary>
        /// State machine over credit. Zero or less moves to NoValue and raises ValueOut only when
        /// leaving Normal or LoValue. Credit below minValue keeps NoValue, so GotMinValue is raised
        /// once minValue is reached. Above lo moves to Normal. At or below lo, Normal drops to
        /// LoValue and raises ValueLow, while NoValue moves to LoValue silently.
        /// </summary>
        private void setState()
        {
            // Example: credit drops to 0 from Normal or LoValue. Status becomes NoValue and
            // ValueOut fires once. From Disabled it becomes NoValue with no event.
            if (coin.CurrentValue <= 0)
            {
                if (Status != enmCoinState.NoValue)
                {
                    if ((Status == enmCoinState.LoValue) || (Status == enmCoinState.Normal))
                    {
                        Status = enmCoinState.NoValue;
                        eValueOut.epHandler(this, null);
                    }
                    else
                    {
                        Status = enmCoinState.NoValue;
                    }
                }
            }
            else
            {
                // GotMinValue fires here whenever Status is still NoValue and credit is at least
                // minValue, including when the credit then lands at or below lo.
                if (coin.CurrentValue >= minValue)
                {
                    if (Status == enmCoinState.NoValue)
                    {
                        eGotMinValue.epHandler(this, null);
                    }
                }
                if (coin.CurrentValue > lo)
                {
                    // Example: minValue 100, lo 500, Status NoValue, credit 600. GotMinValue has
                    // fired above and Status becomes Normal. With credit 50 instead, nothing fires
                    // and Status stays NoValue.
                    if (Status != enmCoinState.Normal && (Status != enmCoinState.NoValue || coin.CurrentValue >= minValue))
                    {
                        Status = enmCoinState.Normal;
                    }
                }
                else
                {
                    if (Status == enmCoinState.Normal)
                    {
                        // ValueLow fires only on the change from Normal to LoValue. It does not
                        // fire again while the credit stays low.
                        Status = enmCoinState.LoValue;
                        eValueLow.epHandler(this, null);
                    }
                    else if (Status == enmCoinState.NoValue && coin.CurrentValue >= minValue)
                    {
                        Status = enmCoinState.LoValue;
                    }
                }
            }
        }
        private void startCoin()
        {
            // Enable is called only if the validator is not already enabled.
            if (!coin.Enabled)
                coin.Enable();
            // Each Start zeroes the credit and sets the status to NoValue. The first coin to reach
            // minValue then raises GotMinValue.
            coin.SetCoinValue(0);
            Status = enmCoinState.NoValue;
            // forget its state
            createCoinForm();
            // avoid it opend in the design time
            frmOwner.SetTimer(period);
            frmOwner.EnableTimer();
        }
        private void stopCoin()
        {
            if (frmOwner != null)
            {
                // A disposed form is only forgotten. The next createCoinForm makes a new one.
                if (frmOwner.IsDisposed == false)
                    frmOwner.DisableTimer();
                else
                    frmOwner = null;
            }
            if (coin != null) // just in case
            {
                coin.Disable();
            }
            Status = enmCoinState.Disabled;
        }

        private void countDown()
        {
            // Deducts one UsePrice. setState then raises ValueLow or ValueOut if the deduction
            // crosses a threshold.
            coin.CountDown(useAmount);
            setState();
        }
        private void Pause()
        {
            // Only stops time charging. The check timer keeps running, so coins are still read.
            bUseTimePrice = false;
        }
        private void Resume()
        {
            bUseTimePrice = true;
        }
        
        void IPerformer.DO(clsAction objAction, object sender, EPSTDEventArgs e)
        {
            // Any exception from an action is passed to clsAppGlobals.NotifyException instead of
            // reaching the caller.
            try
            {
                switch (objAction.nMethodID)
                {
                    case IDM_SetProp:
                        // 1st param is property
                        clsPropPerformerProp propDesc = objAction.methodParams[0] as clsPropPerformerProp;
                        // The first parameter's descriptor must be a clsPropPerformerProp and its
                        // value a clsPerformerProp. If either cast fails, nothing is set.
                        clsPerformerProp performerProp = objAction.methodParams[0].getValue() as clsPerformerProp;
                        if (performerProp != null && propDesc != null)
                        {
                            ((IProperties)this).setProperty(performerProp.PropertyID, performerProp.AdditionalID, objAction.methodParams[1].getCoreValue());
                        }
                        break;
                    case IDM_Start:
                        startCoin();
                        break;
                    case IDM_Pause:
                        Pause();
                        break;
                    case IDM_Resume:
                        Resume();
                        break;
                    case IDM_Stop:
                        stopCoin();
                        break;
                    case IDM_Count1:
                        countDown();
                        break;
                    case IDM_Reset:
                        // Only the validator object is touched. setState does not run, and no
                        // events are raised.
                        coin.ResetValue();
                        break;
                    case IDM_AssignActs:
                        // 1st param is event
                        clsEventID eID = objAction.methodParams[0].getCoreValue() as clsEventID;
                        if (eID != null)
                        {
                            // is it serial action?
                            clsPerformerActions act = objAction.methodParams[1].getCoreValue() as clsPerformerActions;
                            if (act != null)
                            {
                                IEvent objEvent = ((IPerformer)this).getEventByID(eID.EventID);
                                if (objEvent != null && clsAppGlobals.OnLoadEventHandler != null)
                                {
                                    // The global loader is passed true when the action set is not
                                    // a task, along with its action ID. The returned task replaces
                                    // whatever the event ran before.
                                    clsTask objTask = clsAppGlobals.OnLoadEventHandler(act.bIsTask == false, act.ActionID);
                                    objEvent.getBaseEvent().setTask(objTask);
                                }
                            }
                        }
                        break;
                    case IDM_SetValue:
                        coin.SetCoinValue(clsProperty.ToDouble(objAction.methodParams[0].getCoreValue()));
                        // setState runs after a direct credit change so that threshold events
                        // fire, exactly as they do for coins.
                        setState();
                        break;
                    case IDM_AddValue:
                        coin.AddCoinValue(clsProperty.ToDouble(objAction.methodParams[0].getCoreValue()));
                        setState();
                        break;
                    case IDM_SetTotal:
                        // The total does not affect Status, so setState does not run.
                        coin.TotalValue = clsProperty.ToDouble(objAction.methodParams[0].getCoreValue());
                        break;
                }
            }
            catch (Exception err)
            {
                clsAppGlobals.NotifyException(this, err);
            }
        }
        #endregion

        #region IEvent Members
        int IPerformer.getEventCount()
        {
            return eventCount;
        }
        IEvent IPerformer.getEventByIndex(int Index)
        {
            // Indexes outside 0 to 3 return null. An ID below 200 maps to a negative index and is
            // rejected here.
            if (Index < 0 || Index >= eventCount)
                return null;
            return EPevents[Index];
        }
        private int EventIDtoIndex(int eventID)
        {
            return (eventID - IDE_InsertCoin);
        }

        IEvent IPerformer.getEventByID(int eventID)
        {
            return ((IPerformer)this).getEventByIndex(EventIDtoIndex(eventID));
        }
        string IPerformer.getEventNameByID(int ID)
        {
            int index = EventIDtoIndex(ID);
            if (index >= 0 && index < eventCount)
            {
                return clsAppGlobals.objUIText.GetText(objUIEvent, (ushort)index);
            }
            // Unknown IDs give an empty string, not an exception.
            return "";
        }
        string IPerformer.getEventDescByID(int ID)
        {
            int index = EventIDtoIndex(ID);
            if (index >= 0 && index < eventCount)
            {
                return clsAppGlobals.objUIText.GetText(objUIEventDesc, (ushort)index);
            }
            return "";
        }
        #endregion

        #region IProperties Members
        int IProperties.Count
        {
            get { return PropertyCount; }
        }
        string IProperties.GetPropertyName(int index)
        {
            // The bounds come from the name table, which has the same length as propDescs.
            if (index < 0 || index >= PROPNames.Length)
                return "";
            return clsAppGlobals.objUIText.GetText(objUIProperty,(ushort)index);
        }
        string IProperties.GetPropertyDesc(int index)
        {
            if (index < 0 || index >= PROPDescs.Length)
                return "";
            return clsAppGlobals.objUIText.GetText(objUIPropertyDesc,(ushort)index);
        }

        clsPropertyDesc IProperties.GetDescObject(int index)
        {
            if (propDescs == null || index < 0 || index >= propDescs.Length)
                return null;
            return propDescs[index];
        }

        clsPropertyDesc IProperties.this[int index]
        {
            get
            {
                clsPropertyDesc desc = null;
                // Out-of-range indexes return null. Reading slots 8 to 12 needs coin to be set.
                if (index >= 0 && index < propDescs.Length)
                {
                    desc = propDescs[index];
                    // Live values are copied into the read-only descriptors before return.
                    // getProperty reads through this indexer and so sees current credit, total,
                    // status, paused and enable state.
                    switch (index)
                    {
                        case ID_CurValue:
                            desc.objProperty.setProperty(coin.CurrentValue);
                            break;
                        case ID_TotalValue:
                            desc.objProperty.setProperty(coin.TotalValue);
                            break;
                        case ID_Status:
                            desc.objProperty.setProperty(Status);
                            break;
                        case ID_Paused:
                            desc.objProperty.setProperty(Paused);
                            break;
                        case ID_CoinEnable:
                            desc.objProperty.setProperty(CoinEnabled);
                            break;
                    }
                }
                return desc;
            }
        }
        void IProperties.OnPropertyChange(int index, object rawData, ref bool bReload)
        {
            // rawData is not read. The value already stored in the descriptor is used, so
            // setProperty must store it before calling this.
            if (index >= 0 && index < PropertyCount)
            {
                try
                {
                    object coreData = propDescs[index].objProperty.getCoreValue();
                    // A null stored value skips the switch and leaves Changed untouched.
                    if (coreData != null)
                    {
                        switch (index)
                        {
                            // main properties
                            case ID_Validator:
                                coin.ValidatorType = PropCoinValidatorType.ToCoinValidatorType(coreData);
                                break;
                            case ID_Settings:
                                // Replaces the validator reference. The new object is not hooked
                                // to coin_OnGetValue here.
                                coin = (CoinSetting)coreData;
                                break;

                            // runtime properties
                            case ID_ChkPeriod:
                                // Example: ChkPeriod 10 is clamped to 6, giving a period of 6000
                                // ms. With TimePrice 0.5, each check then deducts 3.0.
                                chkPeriod = clsProperty.ToInt(coreData);
                                if (chkPeriod < 1)
                                    chkPeriod = 1;
                                if (chkPeriod > 6)
                                    chkPeriod = 6;
                                period = chkPeriod * 1000; 
                                // A live form picks up the new interval at once. Without one,
                                // startCoin applies the period later.
                                if (frmOwner != null && frmOwner.IsDisposed == false)
                                    frmOwner.SetTimer(period);
                                timeAmount = clsProperty.ToDouble(propDescs[ID_TimePrice].objProperty.getCoreValue()) * chkPeriod;
                                break;
                            case ID_TimePrice:
                                double val = clsProperty.ToDouble(coreData);
                                // The time price is per second and one tick covers chkPeriod
                                // seconds. With price 0.5 and chkPeriod 4, each tick deducts 2.0.
                                // A change of ChkPeriod computes timeAmount again.
                                timeAmount = val * chkPeriod;
                                break;
                            case ID_UsePrice:
                                // UsePrice is converted to a whole number, so any fraction is not
                                // kept in useAmount.
                                useAmount = clsProperty.ToLong(coreData);
                                break;
                            case ID_MinValue:
                                minValue = clsProperty.ToLong(coreData);
                                // Values below 1, including 0 and negatives, become 1. Any
                                // positive credit then meets a minimum of 0 or less.
                                if (minValue < 1)
                                    minValue = 1;
                                break;
                            case ID_LowValue:
                                lo = clsProperty.ToLong(coreData);
                                // Values below 1 become 1, so LoValue always needs positive credit
                                // at or below at least 1.
                                if (lo < 1)
                                    lo = 1;
                                break;
                            case ID_Monitor:
                                if (clsProperty.ToBool(coreData))
                                    clsAppGlobals.RegisterDeviceMonitor(this);
                                else
                                    clsAppGlobals.UnregisterDeviceMonitor(this);
                                break;
                        }
                        ((IProperties)this).Changed = true;
                    }
                }
                catch (Exception err)
                {
                    clsAppGlobals.NotifyException(this, err);
                }
            }
        }
        bool IProperties.Changed
        {
            get { return bChanged; }
            set
            {
                // In run mode the flag is not changed, so run-time property changes never mark the
                // instance as modified.
                if (clsAppGlobals.RunMode == false)
                {
                    bChanged = value;
                }
            }
        }
        void IProperties.setProperty(int index, object key, object oValue)
        {
            // Null values are dropped before any descriptor is touched.
            if (oValue == null)
                return;
            if (index >= 0 && index < propDescs.Length)
            {
                // The change handler runs only when the descriptor accepts the value. key is
                // passed through for properties with extra keys.
                if (propDescs[index].objProperty.setProperty(key,oValue) == true)
                {
                    bool bReload = false; // not used
                    ((IProperties)this).OnPropertyChange(index,oValue,ref bReload);
                }
            }
        }
        object IProperties.getProperty(int index, object key)
        {
            clsPropertyDesc desc = ((IProperties)this)[index];
            if (desc != null && desc.objProperty != null)
            {
                return desc.objProperty.getCoreValue(key);
            }
            return null;
        }
        #endregion

        #region Iepid Members
        string Iepid.StaticTypeName
        {
            get
            {
                // Reads slot 0 of the type message set. The setter writes the static TYPENAME
                // field, which this getter does not read.
                return clsAppGlobals.objUIText.GetText(objUIType,0);
            }
            set { TYPENAME = value; }
        }
        string Iepid.StaticParentCategory { get { return ""; } }
        string Iepid.StaticCategory
        {
            get
            {
                return clsAppGlobals.objUIText.GetText(ep.objCtrlTypes,4);
            }
        }
        string Iepid.StaticDescription
        {
            get
            {
                return clsAppGlobals.objUIText.GetText(objUIType,1);
            }
            set {sDesc = value;}
        }
        Image Iepid.ImageIcon
        {
            get
            {
                // A per-instance image set through the setter takes priority. Otherwise the shared
                // blank bitmap is returned.
                if (instImg != null)
                    return instImg;
                return DefImg;
            }
            set
            {
                instImg = value;
            }
        }

        string Iepid.InstanceName
        {
            // The name is stored only in the Name descriptor. A non-string value reads as null.
            get { return propDescs[ID_Name].objProperty.getCoreValue() as string; }
            set { propDescs[ID_Name].objProperty.setTypeAndValue(value); }
        }

        int Iepid.ID
        {
            get { return nID; }
            set { nID = value; }
        }
        #endregion

        #region IUIResource Members

        public IUIText[] GetUITexts()
        {
            // Returns the seven message sets in a fixed order: type, property names and
            // descriptions, method names and descriptions, event names and descriptions.
            IUIText[] txts = new IUIText[7];
            txts[0] = objUIType;
            txts[1] = objUIProperty;
            txts[2] = objUIPropertyDesc;
            txts[3] = objUIMethod;
            txts[4] = objUIMethodDesc;
            txts[5] = objUIEvent;
            txts[6] = objUIEventDesc;
            return txts;
        }
        #endregion

        /// <summary>
        /// Handles the validator's OnGetValue event. It follows the same insert path as a positive
        /// read in _onCheckCoin, but without time charging or setState.
        /// </summary>
        private void coin_OnGetValue(object sender, EventArgs e)
        {
            // raise insertCoin event
            eInsertCoin.epHandler(this, null);

            // check mini value, must > 1, in case minValue is set as zero or negative
            if (Status == enmCoinState.NoValue && coin.CurrentValue >= minValue)
            {
                Status = enmCoinState.Normal;
                eGotMinValue.epHandler(this, null);
            }
        }

        #region IHealthMonitor Members

        public string DeviceID()
        {
            // The device monitor identifies this validator by its instance name.
            return ((Iepid)this).InstanceName;
        }
        public string HealthInfo()
        {
            // Returns an empty string when no validator object is set.
            if (coin != null)
                return coin.Status();
            return "";
        }

        #endregion

        #region MonitorDevice and uicheck

        public string DistributionFiles()
        {
            // Returns a semicolon-separated list of the files to ship with this component.
            return "AxInterop.MSCommLib.dll;Interop.MSCommLib.dll;TL4.dll;MSCOMM32.OCX|R{648A5600-2C6E-101B-82B6-000000000014};stdole.dll";
        }

        #endregion
    }
}
