using System;
using System.Collections.Generic;

namespace TULP2G.Conversion
{
	/// <summary>
	/// An additional number of a phonebook entry, with its type (the AAS text).
	/// </summary>
	public class AdditionalNumber
	{
		private string _number = String.Empty;
		private string _numberType = String.Empty;

		public AdditionalNumber()
		{
		}

		public AdditionalNumber(string number, string numberType)
		{
			_number = number;
			_numberType = numberType;
		}

		public string Number { get { return _number; } }
		public string NumberType { get { return _numberType; } }
	}

	/// <summary>
	/// One entry of a USIM phonebook: the ADN record and all the files link to it.
	/// </summary>
	public class PhonebookEntry
	{
		private string _alphaIdentifier;
		private string _secondName = String.Empty;
		private string _phoneNumber = String.Empty;
		private List<AdditionalNumber> _additionalNumbers = new List<AdditionalNumber>();
		private List<string> _emailAddresses = new List<string>();
		private List<string> _groups = new List<string>();
		private bool _isHiddenEntry;

		public PhonebookEntry(string alphaIdentifier)
		{
			_alphaIdentifier = alphaIdentifier;
		}

		public string AlphaIdentifier { get { return _alphaIdentifier; } }
		public string SecondName { get { return _secondName; } set { _secondName = value; } }
		public string PhoneNumber { get { return _phoneNumber; } set { _phoneNumber = value; } }
		public List<AdditionalNumber> AdditionalNumbers { get { return _additionalNumbers; } }
		public List<string> EmailAddresses { get { return _emailAddresses; } }
		public List<string> Groups { get { return _groups; } set { _groups = value; } }
		public bool IsHiddenEntry { get { return _isHiddenEntry; } set { _isHiddenEntry = value; } }
	}
}
