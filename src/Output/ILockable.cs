using System;

namespace TULP2G.Output
{
	/// <summary>
	/// Interface ILockable
	/// </summary>
	public interface ILockable
	{
		/// <summary>
		/// Gets a value indicating whether this instance is locked.
		/// </summary>
		/// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
		Boolean isLocked { get; }

		/// <summary>
		/// Locks this instance.
		/// </summary>
		void Lock();
	}
}
