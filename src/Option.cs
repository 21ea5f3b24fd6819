namespace TULP2G
{
	/// <summary>
	/// The kinds of controls of the settings dialog.
	/// </summary>
	public enum OptionType
	{
		BUTTON,
		LABEL,
		LIST,
		TEXT
	}

	/// <summary>
	/// Called by the settings dialog for a button or a list choice; true makes the dialog reload
	/// its controls from the options.
	/// </summary>
	public delegate bool ControlHandler();

	/// <summary>
	/// One setting of a plug-in. A LIST holds the chosen index of its values, a TEXT a string, a
	/// yes/no setting a bool.
	/// </summary>
	public class Option
	{
		private string name;
		private OptionType type;
		private object enteredValue;
		private ControlHandler handler;
		private string[] values;

		public Option(string name, OptionType type, object enteredValue, ControlHandler handler)
			: this(name, type, enteredValue, handler, null)
		{
		}

		public Option(string name, OptionType type, object enteredValue, ControlHandler handler, string[] values)
		{
			this.name = name;
			this.type = type;
			this.enteredValue = enteredValue;
			this.handler = handler;
			this.values = values;
		}

		public string Name
		{
			get { return name; }
		}

		public OptionType Type
		{
			get { return type; }
		}

		public object EnteredValue
		{
			get { return enteredValue; }
			set { enteredValue = value; }
		}

		public ControlHandler Handler
		{
			get { return handler; }
		}

		public string[] Values
		{
			get { return values; }
		}
	}
}
