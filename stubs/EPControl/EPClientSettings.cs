// Stand-in for EPClientSettings of EPControl, the host's library: settings that a performer keeps
// per machine in the registry (under Mono, the registry in the user's home folder).
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Microsoft.Win32;

namespace EPControl
{
	[Serializable]
	public abstract class EPClientSettings : ISerializable, ICloneable
	{
		private int nPropertyID;

		/// <summary>The last part of the registry key that holds the settings.</summary>
		public abstract string MainRegistryKey { get; }

		/// <summary>Records which property of its performer holds these settings.</summary>
		public void SetOwner(object owner, int propertyID)
		{
			nPropertyID = propertyID;
		}

		private RegistryKey OpenKey()
		{
			return Registry.CurrentUser.CreateSubKey(@"Software\EPControl\" + MainRegistryKey);
		}

		protected void SetRegValue(string name, object value)
		{
			using (RegistryKey key = OpenKey())
			{
				key.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		private object GetRegValue(string name, object missing)
		{
			using (RegistryKey key = OpenKey())
			{
				return key.GetValue(name, missing);
			}
		}

		protected short GetRegValueShort(string name)
		{
			return Convert.ToInt16(GetRegValue(name, 0), CultureInfo.InvariantCulture);
		}

		protected double GetRegValueDouble(string name)
		{
			return Convert.ToDouble(GetRegValue(name, 0), CultureInfo.InvariantCulture);
		}

		protected string GetRegValueString(string name)
		{
			return Convert.ToString(GetRegValue(name, ""), CultureInfo.InvariantCulture);
		}

		protected void BaseConstructor(SerializationInfo info, StreamingContext context)
		{
			nPropertyID = info.GetInt32("id");
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("id", nPropertyID);
		}

		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		public virtual void SaveSettings()
		{
		}

		public virtual void LoadSettings()
		{
		}

		/// <summary>Called by the host before the settings dialog is shown.</summary>
		public virtual void OnBeforeConfig()
		{
		}

		/// <summary>Called by the host after the settings dialog is closed.</summary>
		public virtual void OnAfterConfig()
		{
		}
	}
}
