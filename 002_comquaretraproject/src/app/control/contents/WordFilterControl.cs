/*
 * On Open, copies the keyword of every stored word filter entry into liWordFilter; Close drops
 * that list.
 */
using System;
using System.Collections.Generic;
using com.quaretra.project.client.storage;
using Ext.Collection.AntiGC;
using UnityEngine;
using com.quaretra.project.client.model.asset;

namespace com.quaretra.project.app.control.contents
{
	public static class WordFilterControl
	{
		#region Constants

		private const String CLASSNAME = "WordFilterControl";

		#endregion

		#region Static Properties

		public static Boolean IsOpened { get; private set; }

		#endregion


		public static FastArray<String> liWordFilter { get; private set; }

		#region API - Actions

		public static void Open()
		{
			Close();

			IsOpened = true;

			// Capacity comes from the storage count, but keywords are added only when the storage
			// is opened; otherwise the list stays empty yet not null.
			liWordFilter = new FastArray<String>( Storage<Int16, WordFilterData>.Count );

			if ( Storage<Int16, WordFilterData>.IsOpened == true )
			{
				LinkedListNode<KeyValuePair<Int16, WordFilterData>> iter = Storage<Int16, WordFilterData>.First;
				while ( iter != null )
				{
					var kvpWord = iter.Value;
					iter = iter.Next;
					
					var model = kvpWord.Value;
					
					liWordFilter.Add( model.keyword );
				}
			}
		}
		
		public static void Close()
		{
			if ( IsOpened == false )
				return;
			
			// Clearing the flag first means a second Close returns at once.
			IsOpened = false;
			liWordFilter = null;
		}
		#endregion
	}
}
