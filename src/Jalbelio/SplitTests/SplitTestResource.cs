using System;
using System.Globalization;
using UnityEngine;

namespace Jalbelio.SplitTests
{
	//This is a cleaner v2 version of test resource or LDBRes.
	//2 purposes - block nubpty string on unitys default data model and make custom value parsing easier
	public class SplitTestResource
	{
		/// <summary>
		/// Holds the trimmed value; null becomes empty, so Value is never null after construction.
		/// </summary>
		[SerializeField]
		//Do not set initial value of this property due to unity serialisation dependency
		protected string Value;
		[SerializeField]
		protected string _name;
		
		public SplitTestResource(string resourceName, string value, bool isDefaultValue = false)
		{

            Value = value == null ? string.Empty : value.Trim();

			IsDefaultValue = isDefaultValue;
			Name = resourceName;
		}

		//Shortcat for Is it null or empty
		public bool IsNullOrEmpty()
		{
			return ( Value == null || String.IsNullOrEmpty(Value) );
		}

		public string Name
		{
			get
			{
				return _name;
			}
			protected set
			{
				_name = value;
			}
		}

		//If the value was received from the server or is it a default value, that we need to build as a crash guard
		public bool IsDefaultValue { get; protected set; }

		//How to parse some native Unity datatypes

		//Shortcut for getting the string value
		public virtual string AsString
		{
			get
			{
				return Value;
			}
			protected set
			{
				Value = value + "";
			}
		}

		//Parse string value to int
		public virtual int AsInt
		{
			get
			{
				int result = 0;
				// Unparsable or empty text yields 0, the same as a real "0", so callers cannot
				// tell the two apart. float and double parsing use the invariant culture's decimal
				// separator.
				if ( int.TryParse(Value, out result))
				{
					return result;
				}
				return 0;
			}
			protected set
			{
				Value = value.ToString();
			}
		}

		//Parse float
		public virtual float AsFloat
		{
			get
			{
				float result = 0;
				if (float.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
				return 0;
			}
			protected set
			{
				Value = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		//Parse some precise string to double value
		public virtual double AsDouble
		{
			get
			{
				double result = 0;
				if (double.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}
				return 0;
			}
			protected set
			{
				Value = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		//Parse some strange bool AND ALSO basic 1,0 to Unity String. If most are valid, we do not care. Expecting what was sent - yes, no. True or false
		public virtual bool AsBool
		{
			get
			{
				bool result = false;
				// Order matters: "true"/"false" in any case come first, then "", "0", "0.0" and
				// "no" (in any case) count as false. Everything else, such as "off", counts as
				// true.
				if (bool.TryParse(Value, out result))
				{
					return result;
				}
				if (String.IsNullOrEmpty(Value) || Value.Equals( "0" ) || Value.Equals("0.0") || Value.ToLower().Equals( "no" ))
				{
					return false;
				}
				return true;
			}
			protected set
			{
				Value = value ? "true" : "false";
			}
		}

		public virtual string[] AsStringArray(string[] separators)
		{
			// Empty pieces are dropped, so "a,,b" split on "," gives two items.
			return this.Value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
		}

		public override string ToString()
		{
			return string.Format("[SplitTestResource: Name={0}, IsDefaultValue={1}, AsString={2}]", Name, IsDefaultValue, AsString);
		}


	}
}
