/*
 * Hashes each item's content once, when the item is created, and keeps that content as text.
 * String content is hashed over its UTF-8 bytes. Byte content is hashed as given and kept as
 * Base64 text. InvErrorItem goes through the string constructor with the fixed data type "ERROR",
 * String storage and the Error item type. Case.HashOf combines these stored hashes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TULP2G.Output
{
	/// <summary>
	/// An item of acquired data with the MD5 and SHA1 hashes of its content. Content given as
	/// bytes is kept as Base64 text.
	/// </summary>
	public class InvItem : IInvItem
	{
		private string name;
		private DateTime dateCreated = DateTime.Now;
		private string dataType;
		private StorageTypes storageType;
		private ItemTypes itemType;
		private string stringContent;
		private byte[] md5Hash;
		private byte[] sha1Hash;

		public InvItem(string name, string content, string dataType, StorageTypes storageType, ItemTypes itemType)
			: this(name, Encoding.UTF8.GetBytes(content), content, dataType, storageType, itemType)
		{
		}

		/// <summary>
		/// The hashes come from the raw bytes, not from the Base64 text. So the bytes {0x41, 0x42}
		/// hash the same as the string "AB", but their StringContent is "QUI=".
		/// </summary>
		public InvItem(string name, byte[] content, string dataType, StorageTypes storageType, ItemTypes itemType)
			: this(name, content, Convert.ToBase64String(content), dataType, storageType, itemType)
		{
		}

		private InvItem(string name, byte[] content, string stringContent, string dataType, StorageTypes storageType, ItemTypes itemType)
		{
			this.name = name;
			this.stringContent = stringContent;
			this.dataType = dataType;
			this.storageType = storageType;
			this.itemType = itemType;
			// Nothing can change the content afterwards, so these hashes stay valid for
			// Case.HashOf and for Investigation.Lock.
			md5Hash = MD5.Create().ComputeHash(content);
			sha1Hash = SHA1.Create().ComputeHash(content);
		}

		public string Name { get { return name; } }
		public DateTime DateCreated { get { return dateCreated; } }
		public string DataType { get { return dataType; } }
		public StorageTypes StorageType { get { return storageType; } }
		public ItemTypes ItemType { get { return itemType; } }
		public byte[] MD5Hash { get { return md5Hash; } }
		public byte[] SHA1Hash { get { return sha1Hash; } }
		public string StringContent { get { return stringContent; } }
	}

	/// <summary>
	/// An item that records an error: its message, class and severity.
	/// </summary>
	public class InvErrorItem : InvItem, IInvErrorItem
	{
		private ErrorClass errorClass;
		private ErrorSeverity severity;

		/// <summary>
		/// The message, already localized by CreateErrorItem, is both the content and the input to
		/// the hashes.
		/// </summary>
		public InvErrorItem(string name, string message, ErrorClass errorClass, ErrorSeverity severity)
			: base(name, message, "ERROR", StorageTypes.String, ItemTypes.Error)
		{
			this.errorClass = errorClass;
			this.severity = severity;
		}

		public ErrorClass Class { get { return errorClass; } }
		public ErrorSeverity Severity { get { return severity; } }
	}
}
