using System;   
using System.IO.IsolatedStorage;
using System.Collections.Generic;

using bambino.common.app;
using bambino.common.util;

namespace CSPlatform.impl
{
	/// <summary>
	/// Records live in a Dictionary&lt;int, sbyte[]&gt; stored under m_name in the application
	/// settings. Changes stay in memory until closeRecordStore calls Save. This class never creates
	/// that dictionary; if the key is absent, every method reports failure or returns null or 0.
	/// </summary>
	public class AppSettingsStore : IStore
	{
		private const int SUCCESS = 0;
		private const int FAILURE = -1;
		private const int SOURCE_NOT_FOUND = -1;
		private const int GENERAL_EXCEPTION = -2;
		private const int COMMITTING_PROBLEM = -3;

		private IsolatedStorageSettings m_isolatedSettings;
		private String m_name;

		/// <summary>
		/// C'tor.
		/// </summary>
		/// <param name="recordStore">the data source</param>
		/// <param name="name">the key for a specific dictionary (of bytes) in an application settings map</param>
		public AppSettingsStore(IsolatedStorageSettings recordStore, String name)
		{
			m_isolatedSettings = recordStore;
			m_name = name;
		}

		/// <summary>
		/// <para>
		/// This method sets the i'th record in the store according to the given parameters.
		/// </para>
		/// <para>
		/// Note: We get our data through a dictionary of byte arrays. Therefore we do not "remember" the
		/// olf offset. That is why we need to extract the desired sub-array, starting at the correct offset
		/// for the specified length.
		/// </para>
		/// </summary>
		/// <param name="byte[] data">the info to write to the record store</param>
		/// <param name="int offset">the start of the desired info</param>
		/// <param name="int length">the length of information</param>
		/// <param name="recordIndex">the number of record</param>
		///
		/// <returns> 0 if succeeded, -1 if no such store, -2 if failed </returns>
		public int setRecord(int recordIndex, sbyte[] data, int offset, int length)
		{
			int ret = SUCCESS;
			try
			{
				Dictionary<int, sbyte[]> dict;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					// The slice is copied into a new array. An offset or length outside data
					// throws, and that is reported as -2.
					sbyte[] newData = new sbyte[length];
					Array.Copy(data, offset, newData, 0, length);
					// Only an existing index is replaced; an unknown index returns -1 and nothing
					// is added.
					if (dict.ContainsKey(recordIndex))
					{
						dict[recordIndex] = newData;
						m_isolatedSettings[m_name] = dict;
					}
					else
					{
						ret = FAILURE;
					}
				}
				else
				{
					ret = FAILURE;
				}
			}
			catch (Exception e)
			{
				ret = GENERAL_EXCEPTION;
                Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// This method closes the initialized data store. This method is needed for both internal and private data stores. 
		/// </summary>
		///         
		/// <returns> 0 if succeeded, -1 if no such store, -2 if general exception, -3 if saving failed </returns>
		public int closeRecordStore()
		{
			int ret = SUCCESS;
			try
			{
				Dictionary<int, sbyte[]> dict;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					// Save writes all application settings, not only this store.
					m_isolatedSettings.Save();
				}
				else
				{
					ret = SOURCE_NOT_FOUND;
				}
			}
			catch (IsolatedStorageException)
			{
				// A failure while saving returns -3 rather than -2.
				ret = COMMITTING_PROBLEM;
			}
			catch (Exception e)
			{
				ret = GENERAL_EXCEPTION;
				Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// <para>
		/// This method adds a new record in the store (passing an offset and a length for the requested i'th
		/// byte ([] in the list of byte arrays that we have been given).
		/// </para>
		/// Note: We get our data through a dictionary of byte arrays. Therefore we do not "remember" the
		/// olf offset. That is why we need to extract the desired sub-array, starting at the correct offset
		/// for the specified length.
		/// <para>
		/// </para>
		/// </summary>
		/// <param name="data">the info to write to the record store</param>
		/// <param name="offset">the start of the desired info</param>
		/// <param name="length">the length of information</param>
		///
		/// <returns> 0 if succeeded, -1 if no such store, -2 if failed </returns>
		public int addRecord(sbyte[] data, int offset, int length)
		{
			int ret = SUCCESS;
			int lastIndexUsed = 0;
			int index;
			try
			{
				Dictionary<int, sbyte[]> dict;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					sbyte[] newData = data;
					// With a length of 0 or less, the caller's array itself is stored and offset
					// is ignored.
					if (length > 0)
					{
						// copies the relevant info into the new sub-array
						newData = new sbyte[length];
						Array.Copy(data, offset, newData, 0, length);
					}
					// The new index is one above the largest existing key, so indices start at 1
					// and never reuse a gap; for example, keys {1, 2, 5} give 6. Keys of 0 or less
					// do not raise the result.
					foreach(int i in dict.Keys)
					{
						if (i > lastIndexUsed)
						{
							lastIndexUsed = i;
						}
					}

					index = lastIndexUsed + 1;
					// The method returns 0, not the index it assigned.
					dict[index] = newData;
					m_isolatedSettings[m_name] = dict;
				}
				else
				{
					ret = FAILURE;
				}
			}
			catch (Exception e)
			{
				ret = GENERAL_EXCEPTION;
                Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// This method returns the i'th record of a given store by the last saved index (also reflecting the order
		/// in which the values are held.
		/// </summary>
		/// <param name="recordIndex"> </param>
		/// <returns> the desired record </returns>
		public sbyte[] getRecord(int recordIndex)
		{
			// The stored array itself is returned, or null when the store or record is missing.
			sbyte[] ret = null;
			try
			{
				Dictionary<int, sbyte[]> dict;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					if (!dict.TryGetValue(recordIndex, out ret))
					{
						Logger.error("AppSettingsStore.getRecord: Record not found");
					}
				}
			}
			catch (Exception e)
			{
				Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// Return the number of records in a given dictionary
		/// </summary>
		/// <returns> the number of records </returns>
		public int getNumRecords()
		{
			int ret = 0;
			try
			{
				Dictionary<int, sbyte[]> dict = null;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					// This is the number of entries, which equals the highest index only when the
					// keys run contiguously from 1.
					ret = dict.Count;
				}
			}
			catch (Exception e)
			{
				Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// <para>
		/// Here we got the record size in bytes. 
		/// </para>
		/// 
		/// <para>
		/// Note: This method is probably used only for the in-memory key-value store and not for the file-
		/// based one - however the implementation for this is not as important. (however, it may still work).
		/// </para>
		/// </summary>
		/// <param name="int index">	the desired record's number
		/// </param>
		/// <returns> the number of bytes in the desired record. </returns>
		public int getRecordSize(int index)
		{
			// A missing record returns 0, the same as an empty record.
			int ret = 0;
			sbyte[] tmp = null;
			try
			{
				Dictionary<int, sbyte[]> dict = null;
				m_isolatedSettings.TryGetValue(m_name, out dict);
				if (dict != null)
				{
					if (dict.TryGetValue(index, out tmp))
					{
						ret = tmp.Length;
					}
					else
					{
						Logger.error("AppSettingsStore.getRecord: Record not found");
					}
				}
			}
			catch (Exception e)
			{
				Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		/// <summary>
		/// This method forces the closure of the store.
		/// </summary>
		/// <returns> Returns 0 if succeeded, -1 if no such store, -2 if general exception </returns>
		public int forceCloseRecordStore()
		{
			return closeRecordStore();
		}
	}
}
