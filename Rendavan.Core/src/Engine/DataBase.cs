using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.Beans;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Environment;
using Rendavan.Util.Log;

namespace Rendavan.Engine
{
	/// <summary>
	/// Keeps a record of every update the engine has seen, keyed by package id (case does not
	/// matter), with its status and dates, in a file in the install folder. Records are copies:
	/// the updates handed in and out are never the stored ones.
	/// </summary>
	public class DataBase
	{
		private const string DATABASE_FILE = "UpdatesDataBase.dat";

		private static DataBase instance = null;
		private static object lockObject = new object();
		private static RendavanLogger logger = RendavanLogger.Instance;

		private Hashtable records = new Hashtable();
		private string file = null;

		private DataBase()
		{
			file = EnvironmentManager.InstallDirectory + DATABASE_FILE;
			Load();
		}

		/// <summary>Gets the database of this machine.</summary>
		public static DataBase Instance
		{
			get
			{
				lock(lockObject)
				{
					if(instance == null)
						instance = new DataBase();
					return instance;
				}
			}
		}

		/// <summary>
		/// Reads the records again from the file, so changes made by another run are seen.
		/// Deferred updates whose deferral span has passed become EXPIRED: Valid_TimeSpan days,
		/// where 0 expires them at once.
		/// </summary>
		public void Load()
		{
			lock(lockObject)
			{
				records = new Hashtable();
				if(File.Exists(file))
				{
					try
					{
						using(FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
							records = (Hashtable)new BinaryFormatter().Deserialize(fs);
					}
					catch(Exception e)
					{
						logger.Severe("The updates database could not be read, it starts empty: " + file, e);
					}
				}
				if(ExpireDeferred())
					Save();
			}
		}

		private bool ExpireDeferred()
		{
			int days;
			if(!Int32.TryParse(EnvironmentManager.Instance.Valid_TimeSpan, out days) || days < 0)
				return false;
			bool changed = false;
			long limit = DateTime.Now.AddDays(-days).Ticks;
			foreach(Update u in records.Values)
			{
				if(u.Status == UpdateStatus.DEFERRED && u.DeferredDate < limit)
				{
					u.Status = UpdateStatus.EXPIRED;
					changed = true;
				}
			}
			return changed;
		}

		private void Save()
		{
			string temp = file + ".tmp";
			using(FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
				new BinaryFormatter().Serialize(fs, records);
			if(File.Exists(file))
				File.Delete(file);
			File.Move(temp, file);
		}

		private static string Key(Update u)
		{
			return u.Id.ToLower();
		}

		private static Update Copy(Update u)
		{
			using(MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, u);
				ms.Position = 0;
				return (Update)bf.Deserialize(ms);
			}
		}

		private Update Find(Update u)
		{
			Update record = records[Key(u)] as Update;
			if(record == null)
				throw new UpdateNotFoundException("The update " + u.Id + " is not in the database");
			return record;
		}

		/// <summary>
		/// Stores the update. An id already stored keeps its status and dates and takes the rest
		/// of the update's data.
		/// </summary>
		public void Add(Update u)
		{
			lock(lockObject)
			{
				Update record = Copy(u);
				Update stored = records[Key(u)] as Update;
				if(stored != null)
				{
					record.Status = stored.Status;
					record.DeferredDate = stored.DeferredDate;
					record.InstallDate = stored.InstallDate;
				}
				records[Key(u)] = record;
				Save();
			}
		}

		/// <summary>
		/// Changes the stored status and the update's own. DEFERRED also dates the deferral.
		/// </summary>
		/// <exception cref="UpdateNotFoundException">The id is not stored.</exception>
		public void ChangeStatus(Update u, UpdateStatus status)
		{
			lock(lockObject)
			{
				Update record = Find(u);
				record.Status = status;
				u.Status = status;
				if(status == UpdateStatus.DEFERRED)
					u.DeferredDate = record.DeferredDate = DateTime.Now.Ticks;
				Save();
			}
		}

		/// <summary>Stores the update's install date.</summary>
		/// <exception cref="UpdateNotFoundException">The id is not stored.</exception>
		public void ChangeInstallDate(Update u)
		{
			lock(lockObject)
			{
				Find(u).InstallDate = u.InstallDate;
				Save();
			}
		}

		/// <summary>Removes the update's record, if there is one.</summary>
		public void Remove(Update u)
		{
			lock(lockObject)
			{
				records.Remove(Key(u));
				Save();
			}
		}

		/// <summary>Gets copies of the stored updates with the status given.</summary>
		public IList GetUpdateWithStatus(UpdateStatus status)
		{
			lock(lockObject)
			{
				ArrayList list = new ArrayList();
				foreach(Update u in records.Values)
					if(u.Status == status)
						list.Add(Copy(u));
				return list;
			}
		}
	}
}
