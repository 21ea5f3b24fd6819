/*
 * Maps a two-byte card status word to a localized message, a severity and an error class. One
 * shared UmtsStatusCondition is made on first use. It looks the word up in a table whose keys may
 * end in X wildcards, taking the most exact key. It ranks success and data-available codes as
 * Info, listed warnings and not-found or access codes as Warning, and the rest as Critical.
 * UmtsStatusConditionDescription carries the result.
 */
using System;
using System.Collections.Generic;
using TULP2G.Output;

namespace TULP2G.Protocol
{
	/// <summary>
	/// What a status word of a card means: its message, error class and severity.
	/// </summary>
	public class UmtsStatusConditionDescription
	{
		private string _message;
		private ErrorClass _errorClass;
		private ErrorSeverity _errorSeverity;

		internal UmtsStatusConditionDescription(string message, ErrorClass errorClass, ErrorSeverity errorSeverity)
		{
			_message = message;
			_errorClass = errorClass;
			_errorSeverity = errorSeverity;
		}

		/// <summary>
		/// The description of a status word.
		/// </summary>
		public static UmtsStatusConditionDescription Parse(IFrameworkFacade framework, byte[] statusWord)
		{
			// This goes through GetInstance, so the framework passed here is used only if no
			// instance exists yet.
			return UmtsStatusCondition.GetInstance(framework).GetStatusConditionDescription(statusWord);
		}

		public string Message { get { return _message; } }
		public ErrorClass ErrorClass { get { return _errorClass; } }
		public ErrorSeverity ErrorSeverity { get { return _errorSeverity; } }
	}

	/// <summary>
	/// The status words of TS 102 221 (class 00) and GSM 11.11 (class A0) with their meanings.
	/// </summary>
	public class UmtsStatusCondition
	{
		private static UmtsStatusCondition _instance;
		/// <summary>
		/// This localizes every message, and it is the framework of the first GetInstance call.
		/// </summary>
		private IFrameworkFacade _framework;

		/// <summary>
		/// Messages by status word; an X stands for any hex digit.
		/// </summary>
		private static readonly Dictionary<string, string> Messages = new Dictionary<string, string>() {
			{ "9000", "Normal ending of the command" }, { "91XX", "Normal ending, with extra information from the proactive card" },
			{ "61XX", "Response data available" }, { "9FXX", "Response data available" },
			{ "62XX", "Warning: the state of the non-volatile memory is unchanged" }, { "63CX", "Verification failed" },
			{ "63XX", "Warning: the state of the non-volatile memory has changed" }, { "6400", "The state of the non-volatile memory is unchanged" },
			{ "6581", "Memory problem" }, { "6700", "Wrong length" }, { "6CXX", "Wrong length expected" },
			{ "6881", "Logical channel not supported" }, { "6882", "Secure messaging not supported" },
			{ "6981", "Command incompatible with the file structure" }, { "6982", "Security status not satisfied" },
			{ "6983", "Authentication or PIN method blocked" }, { "6984", "Referenced data invalidated" },
			{ "6985", "Conditions of use not satisfied" }, { "6986", "Command not allowed, no EF selected" },
			{ "6A80", "Incorrect parameters in the data field" }, { "6A81", "Function not supported" },
			{ "6A82", "File not found" }, { "6A83", "Record not found" }, { "6A84", "Not enough memory space" },
			{ "6A86", "Incorrect parameters P1 to P2" }, { "6A87", "Lc inconsistent with P1 to P2" },
			{ "6A88", "Referenced data not found" }, { "6BXX", "Wrong parameters P1 to P2" },
			{ "6DXX", "Instruction code not supported or invalid" }, { "6EXX", "Class not supported" },
			{ "6FXX", "Technical problem, no precise diagnosis" }, { "9400", "No EF selected" },
			{ "9402", "Out of range (invalid address)" }, { "9404", "File ID not found" }, { "9408", "File is inconsistent with the command" },
			{ "9802", "No CHV initialised" }, { "9804", "Access condition not fulfilled or CHV verification failed" },
			{ "9808", "In contradiction with CHV status" }, { "9810", "In contradiction with invalidation status" },
			{ "9840", "CHV blocked" }, { "9850", "Increase cannot be performed, maximum value reached" } };

		private UmtsStatusCondition(IFrameworkFacade framework)
		{
			_framework = framework;
		}

		public static UmtsStatusCondition GetInstance(IFrameworkFacade framework)
		{
			// Later calls return the first instance and ignore their framework argument.
			if (_instance == null)
				_instance = new UmtsStatusCondition(framework);
			return _instance;
		}

		/// <summary>
		/// The description of a status word: success and response-available codes are Info,
		/// warnings and a missing file or record Warning, the rest Critical device errors.
		/// </summary>
		public UmtsStatusConditionDescription GetStatusConditionDescription(byte[] statusWord)
		{
			// statusWord needs at least two bytes; for example, bytes 0x63 and 0xC2 give "63C2".
			string sw = statusWord[0].ToString("X2") + statusWord[1].ToString("X2");
			// The candidates run from most to least exact, for example "63C2", "63CX", "63XX".
			// Array.Find takes the first one in the table, so 63C2 maps to Verification failed
			// rather than the 63XX warning.
			string[] keys = new string[] { sw, sw.Substring(0, 3) + "X", sw.Substring(0, 2) + "XX" };
			string key = Array.Find(keys, delegate(string k) { return Messages.ContainsKey(k); });
			// A word that matches nothing, such as 12 34, gets the unlocalized text Unknown
			// status. A match is localized under its key, wildcards included, for example
			// TULP2G.Protocol.SIM.SW63CX, with the table text as the fallback.
			string message = key == null ? "Unknown status" : _framework.GetLocalizedString("TULP2G.Protocol.SIM.SW" + key, Messages[key]);

			// Critical is the default, covering unknown words and codes such as 6Fxx.
			ErrorSeverity severity = ErrorSeverity.Critical;
			// Info is decided on the matched key, so 9000 and any 91xx, 61xx or 9Fxx count, while
			// 90 01 matches no key and stays Critical. Warning is decided on the raw word: any
			// 62xx or 63xx, 6A82, 6A83, 9404, 9402, and the access codes 6982 and 9804.
			if (key == "9000" || key == "91XX" || key == "61XX" || key == "9FXX")
				severity = ErrorSeverity.Info;
			else if (sw.StartsWith("62") || sw.StartsWith("63") || sw == "6A82" || sw == "6A83" || sw == "9404" || sw == "9402" || sw == "6982" || sw == "9804")
				severity = ErrorSeverity.Warning;
			// Only Critical words are classed as device errors; Info and Warning words are
			// protocol errors. For example, 6A 82 gives File not found, Warning, Protocol.
			return new UmtsStatusConditionDescription(message, severity == ErrorSeverity.Critical ? ErrorClass.Device : ErrorClass.Protocol, severity);
		}
	}
}
