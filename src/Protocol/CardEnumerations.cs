namespace TULP2G.Protocol
{
	/// <summary>
	/// The kind of card in the reader.
	/// </summary>
	public enum CardType
	{
		Unknown,
		GsmSim,
		UmtsSim
	}

	/// <summary>
	/// The application that has been selected.
	/// </summary>
	public enum ApplicationType
	{
		Gsm,
		Usim
	}

	/// <summary>
	/// Application codes of the 3GPP RID (TS 101 220), the first two bytes of the PIX.
	/// </summary>
	public enum ApplicationCode
	{
		Unknown = 0,
		ThreeGppUicc = 0x1001,
		ThreeGppUsim = 0x1002,
		ThreeGppUsimToolkit = 0x1003,
		ThreeGppIsim = 0x1004
	}

	/// <summary>
	/// Registered application provider identifiers, the first five bytes of an AID.
	/// </summary>
	public enum Rid : long
	{
		Unknown = 0,
		Etsi = 0xA000000009,
		ThreeGpp = 0xA000000087,
		ThreeGpp2 = 0xA000000343
	}

	/// <summary>
	/// Instruction codes of TS 102 221.
	/// </summary>
	public enum Ins : byte
	{
		DeactivateFile = 0x04,
		TerminalProfile = 0x10,
		Fetch = 0x12,
		TerminalResponse = 0x14,
		Verify = 0x20,
		ChangePin = 0x24,
		DisablePin = 0x26,
		EnablePin = 0x28,
		UnblockPin = 0x2C,
		Increase = 0x32,
		ActivateFile = 0x44,
		ManageChannel = 0x70,
		GetChallenge = 0x84,
		Authenticate = 0x88,
		SearchRecord = 0xA2,
		SelectFile = 0xA4,
		ReadBinary = 0xB0,
		ReadRecord = 0xB2,
		GetResponse = 0xC0,
		Envelope = 0xC2,
		RetrieveData = 0xCB,
		SetData = 0xDB,
		UpdateBinary = 0xD6,
		UpdateRecord = 0xDC,
		Status = 0xF2
	}
}
