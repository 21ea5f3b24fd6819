namespace TULP2G
{
	/// <summary>
	/// The progress of a plug-in's job, read by the progress window.
	/// </summary>
	public class Progress
	{
		private int maxSteps;
		private int currentStep;
		private bool cancel;
		private string statusMessage = "";

		public Progress()
		{
		}

		public int MaxSteps
		{
			get { return maxSteps; }
			set { maxSteps = value; }
		}

		public int CurrentStep
		{
			get { return currentStep; }
			set { currentStep = value; }
		}

		/// <summary>
		/// Set when the user asks the job to stop.
		/// </summary>
		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}

		public string StatusMessage
		{
			get { return statusMessage; }
		}

		/// <summary>
		/// Sets the status message, localized by its key.
		/// </summary>
		/// <param name="key">The localization key.</param>
		/// <param name="text">The default text.</param>
		public void SetStatusMessage(string key, string text)
		{
			statusMessage = Framework.GetFramework().GetLocalizedString(key, text);
		}
	}
}
