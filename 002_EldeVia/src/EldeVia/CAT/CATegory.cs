/*
 * Attributes that CAT component classes carry for grouping, help links, descriptions, and the
 * child types or action types they accept. CATComponent.Validate reads CATAllowSubObjects to
 * decide which immediate children get a warning.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace EldeVia.CAT
{
	public class CATegory : System.Attribute
	{
		public string name;
		
		public CATegory(string name)
		{
			this.name = name;
		}
	}
	
	public class CATHelp : System.Attribute
	{
		public string link;
		public CATHelp (string link)
		{
			this.link = link;
		}
		
		public void Open(Type objType)
		{
			// Appends the lower-cased class name as an anchor, so CATComponent opens its link with
			// #catcomponent.
			Application.OpenURL(link + "#" + objType.Name.ToLower());
		}
	}
	
	public class CATDescription : System.Attribute
	{
		public string description;
		public string[] parameters;
		
		public CATDescription(string desc, params string[] paramDescs)
		{
			description = desc;
			parameters = paramDescs;
		}
	}
	
	public class CATAllowSubObjects : System.Attribute
	{		
		public Type[] types;
		
		/// <summary>
		/// With no arguments, types is an empty array, so HasTypes is false and Find matches
		/// nothing.
		/// </summary>
		public CATAllowSubObjects (params Type[] types)
		{
			this.types = types;
		}
		
		public bool HasTypes
		{
			get { return types != null && types.Length > 0; }
		}
		
		public bool Find(Type type)
		{
			if(types != null)
			{
				for (int i=0 ; i < types.Length ; i++)
				{
					// IsAssignableFrom also accepts the type itself, derived types and implemented
					// interfaces.
					if(types[i].IsAssignableFrom(type))
					{
						return true;
					}
				}
			}
			return false;
		}
		
		public void Print(string label = "")
		{
			if(!HasTypes)
			{
				Debug.Log(label + ": No types");
				return;
			}
			
			for (int i=0 ; i < types.Length ; i++)
			{
				Debug.Log(label + ": " + types[i].Name);
			}
		}
	}

	public class CATAllowChildActionTypes : System.Attribute
	{		
		public CATActionType type;
		
		public CATAllowChildActionTypes (CATActionType type)
		{
			this.type = type;
		}
		
		public bool HasActionTypes
		{
			get { return type != CATActionType.None; }
		}

		public bool HasActionType(CATActionType type)
		{
			// True when any bit overlaps, not only when all of them do; None (zero) never matches.
			return ((this.type & type) != 0);
		}
	}

}
