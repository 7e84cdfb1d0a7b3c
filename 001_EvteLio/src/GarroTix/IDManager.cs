using System;
using System.Collections.Generic;

namespace GarroTix
{
	/// <summary>
	/// Manager to keep track of IDs.
	/// </summary>
	public class IDManager
	{
		private Dictionary<string, IIDObject> objects;
		public IDManager()
		{
			objects = new Dictionary<string, IIDObject>();
		}

		private string generateUniqueName(string prefix, int postfix)
		{
			// Appends postfix and retries with the next number while the name is taken. With
			// "unit1" and "unit2" registered, prefix "unit" gives "unit3", one recursion per taken
			// name.
			string name = prefix + postfix;

			if (objects.ContainsKey(name))
			{
				name = generateUniqueName(prefix, ++postfix);
			}

			return name;
		}

		/// <summary>
		/// Registers the object.
		/// </summary>
		/// <param name="obj">Object.</param>
		public bool RegisterObject(IIDObject obj)
		{
			// A duplicate ID is refused, and the object already registered stays.
			if (objects.ContainsKey(obj.ID))
			{
				Debug.LogWarning(0,"Trying to register an object with an ID that already exists");
				return false;
			}

			objects.Add(obj.ID, obj);

			return true;
		}

		/// <summary>
		/// Gets the object by id.
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="id">Identifier.</param>
		public IIDObject GetObject(string id)
		{
			IIDObject obj;

			if (objects.TryGetValue(id, out obj))
			{
				return obj;
			}

			return null;
		}
        
        /// <summary>
        /// Generates the unique name.
        /// </summary>
        /// <param name="prefix">Prefix.</param>
        /// <param name="alwaysAddNumber"></param>
        public string GenerateUniqueName(string prefix, bool alwaysAddNumber)
		{
            if (alwaysAddNumber)
            {
                // Names are only generated, not reserved. Two calls before registering can return
                // the same name.
                return generateUniqueName(prefix, 1);
            }
            else
            {
                // The bare prefix is returned when it is free. Otherwise numbering starts at 1.
                if (objects.ContainsKey(prefix))
                    return generateUniqueName(prefix, 1);

                else
                    return prefix;
			}
		}

		/// <summary>
		/// Determines whether the ID is used or not.
		/// </summary>
		/// <returns><c>true</c> if this instance contains ID the specified ID; otherwise, <c>false</c>.</returns>
		/// <param name="ID">Identifier.</param>
		public bool ContainsID(string ID)
		{
			return objects.ContainsKey(ID);
		}

		/// <summary>
		/// Determines whether this instance contains  the specified obj.
		/// </summary>
		/// <returns><c>true</c> if this instance contains  the specified obj; otherwise, <c>false</c>.</returns>
		/// <param name="obj">Object.</param>
		public bool ContainsObject(IIDObject obj)
		{
			// Searches the values one by one, so the cost grows with the number of registered
			// objects.
			return objects.ContainsValue(obj);
		}

		/// <summary>
		/// Unregisters the object.
		/// </summary>
		/// <param name="obj">Object.</param>
		public bool UnregisterObject(IIDObject obj)
		{
			if (!objects.ContainsKey(obj.ID))
			{
				Debug.LogWarning("Trying to unregister an object with an ID that does not exists. ID = " + obj.ID);
				return false;
			}

			// Removal goes by ID alone, so whichever object holds obj.ID is removed.
			objects.Remove(obj.ID);

			return true;
		}
	}
}
