using System;
using TULP2G.Output;
using TULP2G.Toolkit;
using System.Security.Cryptography;

namespace TULP2G.Protocol
{

	/// <summary>Class is responsible for computing the md5 and sha1 hash of the multiple files from a Sim or USim card</summary>
	public class DeviceHash
	{
		private MD5 _md5DeviceHash;
		private SHA1 _sha1DeviceHash;

		/// <summary>Returns the md5 hash</summary>
		public byte[] Md5Hash
		{
			get
			{
				// A zero-length final block finishes the hash, so each digest may be read once; a
				// second read or a later Transform fails.
				byte[] buffer = new Byte[1];
				_md5DeviceHash.TransformFinalBlock(buffer, 0, 0);
				return _md5DeviceHash.Hash;
			}
		}
		/// <summary>Returns the sha1 hash</summary>
		public byte[] Sha1Hash
		{
			get
			{
				byte[] buffer = new Byte[1];
				_sha1DeviceHash.TransformFinalBlock(buffer, 0, 0);
				return _sha1DeviceHash.Hash;
			}
		}

		/// <summary>Transform the existing hash with an added array</summary>
		public void Transform(Byte[] data)
		{
			// The output buffer only satisfies TransformBlock; the copied bytes are not used.
			byte[] buffer = new Byte[data.Length];
			_md5DeviceHash.TransformBlock(data, 0, data.Length, buffer, 0);
			_sha1DeviceHash.TransformBlock(data, 0, data.Length, buffer, 0);
		}

		/// <summary>Instatiates a MD5 hash algorithm and the sha1 hash algorithm</summary>
		public DeviceHash()
		{
			_md5DeviceHash = new MD5CryptoServiceProvider();
			_sha1DeviceHash = new SHA1CryptoServiceProvider();
			_md5DeviceHash.Initialize();
			_sha1DeviceHash.Initialize();
		}
	}
}
