using System;
using System.Collections;
using System.Security.Cryptography;

namespace TULP2G.Output
{
	/// <summary>
	/// The items one run created. Its hashes are of its items' hashes, and are fixed when it is
	/// locked at the end of the run.
	/// </summary>
	public class Investigation : IInvestigation, ILockable
	{
		private string name;
		private string investigator;
		private string notes = "";
		private DateTime dateCreated = DateTime.Now;
		private ArrayList invItems = ArrayList.Synchronized(new ArrayList());
		private bool locked;
		private byte[] md5Hash;
		private byte[] sha1Hash;

		public Investigation(string name, string investigator)
		{
			this.name = name;
			this.investigator = investigator;
		}

		public string Name { get { return name; } }
		public string Investigator { get { return investigator; } }
		public DateTime DateCreated { get { return dateCreated; } }
		public ICollection InvItems { get { return invItems; } }

		public string Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		public byte[] MD5Hash
		{
			get { return locked ? md5Hash : Case.HashOf(MD5.Create(), invItems, null); }
		}

		public byte[] SHA1Hash
		{
			get { return locked ? sha1Hash : Case.HashOf(SHA1.Create(), invItems, null); }
		}

		public bool isLocked
		{
			get { return locked; }
		}

		/// <summary>
		/// Ends the investigation: its hashes are fixed from now on.
		/// </summary>
		public void Lock()
		{
			md5Hash = MD5Hash;
			sha1Hash = SHA1Hash;
			locked = true;
		}

		/// <summary>
		/// Adds an item created by the run.
		/// </summary>
		public void Add(IInvItem item)
		{
			invItems.Add(item);
		}
	}
}
