namespace TULP2G.Output
{
	/// <summary>
	/// The class of an error. The parts name the same classes in several spellings.
	/// </summary>
	public enum ErrorClass
	{
		None,
		Unknown,
		ArgumentNull,
		Protocol,
		Device,
		Communication,
		Supportability,
		EC_ERROR,
		EC_TIMEOUT,
		CODE,
		NOTIFICATION,
		B
	}

	/// <summary>
	/// The severity of an error. The parts name the same levels in several spellings.
	/// </summary>
	public enum ErrorSeverity
	{
		Info,
		Warning,
		Minor,
		Serious,
		Critical,
		Fatal,
		Continue,
		CommandCanceled,
		Exception,
		ES_NORMAL,
		ES_MAJOR,
		MEDIUM,
		HIGH,
		I2
	}

	/// <summary>
	/// Where an item's data came from.
	/// </summary>
	public enum StorageTypes
	{
		String,
		Binary,
		File,
		Database,
		Storage,
		EXTERNAL_STORAGE
	}

	/// <summary>
	/// What an item holds.
	/// </summary>
	public enum ItemTypes
	{
		Error,
		Configuration,
		Data,
		Info,
		Single,
		BINARY
	}
}
