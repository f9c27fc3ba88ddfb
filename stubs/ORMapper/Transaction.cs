// Stand-in for the Nolics ORMapper, which can't be had: a unit of work over persistent objects.
// It holds no connection until Commit writes every object in one database transaction.
using System.Collections.Generic;

namespace Nolics.ORMapper.Base
{
	public class Transaction
	{
		private readonly List<IOdbClass> objects = new List<IOdbClass>();

		public void Create(IOdbClass obj, OdbDataProvider provider)
		{
			obj.Create(this, provider, ObDataCache.Current);
		}

		public void Join(IOdbClass obj)
		{
			if (obj.CurrentTransaction == this) return;
			obj.Join(this);
			objects.Add(obj);
		}

		/// <summary>
		/// The object leaves this transaction, its changes undone.
		/// </summary>
		public void Leave(IOdbClass obj)
		{
			objects.Remove(obj);
			obj.Leave(this, true);
		}

		/// <summary>
		/// Deletes the object, or the instance of its row that this transaction already holds.
		/// </summary>
		public void Delete(IOdbClass obj)
		{
			ObKey key = obj.GetPrimaryKey();
			IOdbClass held = key.IsNull ? null : objects.Find(delegate(IOdbClass other) { return key.Equals(other.GetPrimaryKey()); });
			obj = held ?? obj;
			Join(obj);
			obj.Delete();
		}

		/// <summary>
		/// Verifies every object that is not deleted, those that verifying brings in too, then
		/// inserts, updates and deletes them; on any failure every object is undone.
		/// </summary>
		public void Commit()
		{
			try
			{
				HashSet<IOdbClass> verified = new HashSet<IOdbClass>();
				for (bool again = true; again; )
				{
					again = false;
					foreach (IOdbClass obj in objects.ToArray())
					{
						if (obj.CurrentState == OdbObjectStates.Deleted || !verified.Add(obj)) continue;
						obj.BeginCommit();
						again = true;
					}
				}
				if (objects.Count > 0) OdbDataProvider.Use(objects[0].Provider).Write(objects);
			}
			catch
			{
				End(true);
				throw;
			}
			End(false);
		}

		private void End(bool undo)
		{
			foreach (IOdbClass obj in objects.ToArray())
			{
				obj.Leave(this, undo);
			}
			objects.Clear();
		}
	}
}
