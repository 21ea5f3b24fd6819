/*
 * Declares five exception types, all derived from ApplicationException. Each has the usual four
 * constructors: none, a message, a message plus an inner exception, and a protected serialization
 * constructor. In Protocol, AppCancelException reports a user cancel, AppSendException a request
 * that could not be sent, and AppTimeOutException running out of resends.
 */
using System;
using System.Runtime.Serialization;

namespace TULP2G.Interface
{
	/// <summary>
	/// Protocol throws this when the plugin's progress reports Cancel, either before a resend or
	/// before a character set query.
	/// </summary>
	public class AppCancelException:ApplicationException
	{
		public AppCancelException():base()
		{}
		public AppCancelException(string message):base(message)
		{}
		public AppCancelException(string message, Exception innerException):base(message, innerException)
		{}
		/// <summary>
		/// Lets the exception be rebuilt from SerializationInfo; the stored data goes straight to
		/// the base class.
		/// </summary>
		protected AppCancelException(SerializationInfo info, StreamingContext context):base(info, context)
		{}
	}
	public class AppTimeOutException:ApplicationException
	{
		public AppTimeOutException():base()
		{}
		public AppTimeOutException(string message):base(message)
		{}
		public AppTimeOutException(string message, Exception innerException):base(message, innerException)
		{}
		protected AppTimeOutException(SerializationInfo info, StreamingContext context):base(info, context)
		{}
	}
	public class AppSendException:ApplicationException
	{
		public AppSendException():base()
		{}
		public AppSendException(string message):base(message)
		{}
		public AppSendException(string message, Exception innerException):base(message, innerException)
		{}
		protected AppSendException(SerializationInfo info, StreamingContext context):base(info, context)
		{}
	}
	public class AppCodecException:ApplicationException
	{
		public AppCodecException():base()
		{}
		public AppCodecException(string message):base(message)
		{}
		public AppCodecException(string message, Exception innerException):base(message, innerException)
		{}
		protected AppCodecException(SerializationInfo info, StreamingContext context):base(info, context)
		{}
	}
	public class AppCmdNotFoundException:ApplicationException
	{
		public AppCmdNotFoundException():base()
		{}
		public AppCmdNotFoundException(string message):base(message)
		{}
		public AppCmdNotFoundException(string message, Exception innerException):base(message, innerException)
		{}
		protected AppCmdNotFoundException(SerializationInfo info, StreamingContext context):base(info, context)
		{}
	}
}
