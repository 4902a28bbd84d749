/*
 * Maps strings to ints without regard to case by upper-casing each key in its own members before
 * the key reaches the underlying DictionaryBase table. The DictionaryBase hooks reject any key
 * that isn't exactly a String and any value that isn't exactly an Int32. Entries added through the
 * IDictionary interface are checked as well.
 */
using System;
using System.Security.Cryptography;
using System.Collections;

namespace MyUtilSpace
{
	public class StringToIntDictionary : DictionaryBase
	{
		public int this[string key]
		{
			get
			{
				// A missing key reads as -1, the same as a stored -1, so Contains is needed to
				// tell them apart.
				key = key.ToUpper();
				object o = Dictionary[key];
				if (o==null)
					return -1;

				try
				{
					return Convert.ToInt32(o);
				}
				catch (Exception)
				{
					return -1;
				}
			}
			set
			{
				// Setting a key that already exists replaces its value, unlike Add, which throws
				// for a duplicate key.
				key = key.ToUpper();
				Dictionary[key] = value;
			}
		}


		public ICollection Keys
		{
			get
			{
				return (Dictionary.Keys);
			}
		}

		public ICollection Values
		{
			get
			{
				return (Dictionary.Values);
			}
		}

		public void Add(string key, int value)
		{
			// ToUpper uses the current culture, so keys that differ only in case map to one entry.
			key = key.ToUpper();
			Dictionary.Add(key, value);
		}

		public bool Contains(string key)
		{
			key = key.ToUpper();
			return (Dictionary.Contains(key));
		}

		public void Remove(string key)
		{
			key = key.ToUpper();
			Dictionary.Remove(key);
		}

		protected override void OnInsert(Object key, Object value)
		{
			if (key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.", "key");
			if (value.GetType() != System.Type.GetType("System.Int32"))
				throw new ArgumentException("value must be of type int32.", "value");
		}

		protected override void OnRemove(Object key, Object value)
		{
			if (key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.", "key");
		}

		protected override void OnSet(Object key, Object oldValue, Object newValue)
		{
			if (key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.", "key");
			if (newValue.GetType() != System.Type.GetType("System.Int32"))
				throw new ArgumentException("newValue must be of type int32.", "newValue");
		}

		protected override void OnValidate(Object key, Object value)
		{
			if (key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.", "key");
			if (value.GetType() != System.Type.GetType("System.Int32"))
				throw new ArgumentException("value must be of type in32.", "value");
		}
	}
}
