using System;
using System.Collections;
using System.Security.Cryptography;

namespace TULP2G.Output
{
	/// <summary>
	/// The case the user works on: its items (such as the Report) and its investigations. Its
	/// hashes are of the hashes of its items and investigations.
	/// </summary>
	public class Case : ICase
	{
		private string name = "";
		private string creator = "";
		private string notes = "";
		private DateTime dateCreated = DateTime.Now;
		private DateTime dateModified = DateTime.Now;
		private ArrayList caseItems = ArrayList.Synchronized(new ArrayList());
		private ArrayList investigations = ArrayList.Synchronized(new ArrayList());

		public string Name
		{
			get { return name; }
			set { name = value; Touch(); }
		}

		public string Creator
		{
			get { return creator; }
			set { creator = value; Touch(); }
		}

		public string Notes
		{
			get { return notes; }
			set { notes = value; Touch(); }
		}

		public DateTime DateCreated { get { return dateCreated; } }
		public DateTime DateModified { get { return dateModified; } }
		public ICollection CaseItems { get { return caseItems; } }
		public ICollection Investigations { get { return investigations; } }

		public byte[] MD5Hash
		{
			get { return HashOf(MD5.Create(), caseItems, investigations); }
		}

		public byte[] SHA1Hash
		{
			get { return HashOf(SHA1.Create(), caseItems, investigations); }
		}

		public void AddItem(IInvItem item)
		{
			caseItems.Add(item);
			Touch();
		}

		/// <summary>
		/// Removes the case items of the given name.
		/// </summary>
		public void RemoveItems(string itemName)
		{
			foreach (IInvItem item in new ArrayList(caseItems))
			{
				if (item.Name == itemName)
					caseItems.Remove(item);
			}
			Touch();
		}

		public void AddInvestigation(Investigation investigation)
		{
			investigations.Add(investigation);
			Touch();
		}

		private void Touch()
		{
			dateModified = DateTime.Now;
		}

		/// <summary>
		/// Hashes the MD5 or SHA1 hashes, as the algorithm is, of the items and then of the
		/// investigations, one after the other.
		/// </summary>
		internal static byte[] HashOf(HashAlgorithm algorithm, ICollection items, ICollection investigations)
		{
			bool md5 = algorithm is MD5;
			System.IO.MemoryStream hashes = new System.IO.MemoryStream();
			foreach (IInvItem item in new ArrayList(items))
			{
				byte[] hash = md5 ? item.MD5Hash : item.SHA1Hash;
				hashes.Write(hash, 0, hash.Length);
			}
			if (investigations != null)
			{
				foreach (IInvestigation inv in new ArrayList(investigations))
				{
					byte[] hash = md5 ? inv.MD5Hash : inv.SHA1Hash;
					hashes.Write(hash, 0, hash.Length);
				}
			}
			return algorithm.ComputeHash(hashes.ToArray());
		}
	}
}
