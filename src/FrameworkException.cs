using System;
using TULP2G.Output;

namespace TULP2G
{
	/// <summary>
	/// An error raised by the framework or a plug-in, with its localization key, error class and
	/// severity, so that it can become an error item.
	/// </summary>
	public class FrameworkException : Exception
	{
		private string name;
		private ErrorClass errorClass;
		private ErrorSeverity severity;

		/// <summary>
		/// Creates an exception of an unknown class with critical severity.
		/// </summary>
		/// <param name="name">The localization key of the message.</param>
		/// <param name="message">The message.</param>
		public FrameworkException(string name, string message)
			: this(name, message, ErrorClass.Unknown, ErrorSeverity.Critical)
		{
		}

		/// <summary>
		/// Creates an exception of the given class and severity.
		/// </summary>
		/// <param name="name">The localization key of the message.</param>
		/// <param name="message">The message.</param>
		/// <param name="errorClass">The class of the error.</param>
		/// <param name="severity">The severity of the error.</param>
		public FrameworkException(string name, string message, ErrorClass errorClass, ErrorSeverity severity)
			: base(message)
		{
			this.name = name;
			this.errorClass = errorClass;
			this.severity = severity;
		}

		/// <summary>
		/// The localization key of the message.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The class of the error.
		/// </summary>
		public ErrorClass Class
		{
			get { return errorClass; }
		}

		/// <summary>
		/// The severity of the error.
		/// </summary>
		public ErrorSeverity Severity
		{
			get { return severity; }
		}
	}
}
