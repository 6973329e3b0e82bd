// Stand-in for the property classes of EPControl, the host's library: a property holds a value,
// its descriptor says how the host shows and edits it.
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace EPControl
{
	public enum enmPropAttrb : short
	{
		attrNotUsedAsParameter = 1
	}

	public struct stPropertySelection
	{
		public string sName;
		public object Value;
	}

	[Serializable]
	public class clsProperty : ISerializable
	{
		protected object oValue;

		public clsProperty()
		{
		}

		protected clsProperty(SerializationInfo info, StreamingContext context)
		{
			oValue = info.GetValue("v", typeof(object));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("v", oValue);
		}

		/// <summary>Stores any value but null, as it is.</summary>
		public virtual bool setProperty(object value)
		{
			if (value == null)
				return false;
			oValue = value;
			return true;
		}

		public bool setProperty(object key, object value)
		{
			return setProperty(value);
		}

		public virtual object getCoreValue()
		{
			return oValue;
		}

		public object getCoreValue(object key)
		{
			return getCoreValue();
		}

		public object getValue()
		{
			return oValue;
		}

		public void setTypeAndValue(object value)
		{
			oValue = value;
		}

		public virtual string ToDispString()
		{
			return Convert.ToString(oValue);
		}

		public clsProperty Clone2()
		{
			return (clsProperty)MemberwiseClone();
		}

		public static int ToInt(object v) { return Convert.ToInt32(v); }
		public static long ToLong(object v) { return Convert.ToInt64(v); }
		public static double ToDouble(object v) { return Convert.ToDouble(v); }
		public static bool ToBool(object v) { return Convert.ToBoolean(v); }

		/// <summary>Makes the performer the owner of each of its property descriptors.</summary>
		public static void AssignOwner(IProperties owner)
		{
			for (int i = 0; i < owner.Count; i++)
			{
				clsPropertyDesc desc = owner.GetDescObject(i);
				if (desc != null)
					desc.SetOwner(owner);
			}
		}
	}

	public class clsPropertyDesc
	{
		public clsProperty objProperty;
		public bool bReadOnly;
		public bool bRuntimeReadOnly;
		public short nAttributes;
		protected IProperties owner;

		public clsPropertyDesc()
		{
			clsInit();
		}

		public clsPropertyDesc(int id, bool common, object sample)
		{
			clsInit();
			objProperty.setProperty(sample);
		}

		protected virtual void clsInit()
		{
			objProperty = new clsProperty();
		}

		public void SetOwner(IProperties owner)
		{
			this.owner = owner;
		}

		public virtual int SelectIndex() { return -1; }
		public virtual stPropertySelection[] GetSelectionList() { return null; }
		public virtual bool allowInPlaceEditing() { return true; }
		public virtual bool useSelectionDialog() { return false; }

		public virtual bool showSelectionDialog(Form frmOwner, ref object retValue)
		{
			return false;
		}

		public virtual string ToDispString()
		{
			return objProperty.ToDispString();
		}

		public clsPropertyDesc Clone2()
		{
			return (clsPropertyDesc)MemberwiseClone();
		}
	}

	public class clsPropBoolDesc : clsPropertyDesc
	{
		public clsPropBoolDesc(int id, bool common, object sample)
			: base(id, common, sample)
		{
		}
	}

	/// <summary>The property that holds an EPClientSettings.</summary>
	[Serializable]
	public class PropClientSettings : clsProperty
	{
	}

	[Serializable]
	public class PropClientSettingsDesc : clsPropertyDesc, ISerializable
	{
		public PropClientSettingsDesc()
		{
		}

		public PropClientSettingsDesc(int idx, bool common, object sample)
			: base(idx, common, sample)
		{
		}

		protected PropClientSettingsDesc(SerializationInfo info, StreamingContext context)
		{
			objProperty = (clsProperty)info.GetValue("p", typeof(clsProperty));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("p", objProperty);
		}
	}
}
