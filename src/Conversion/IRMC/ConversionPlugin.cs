using System;
using System.Collections;
using TULP2G.Output;
using System.Windows.Forms;

namespace TULP2G.Conversion.IRMC
{
	/// <summary>
	/// Registered with the framework as a conversion plugin.
	/// </summary>
	[Plugin(PluginTypes.Conversion, false)]
	public class ConversionPlugin : IConversionPlugin
	{
		private Progress progress;
		private Option[] options;
		private ArrayList inputTypes = new ArrayList();
		private ArrayList outputTypes = new ArrayList();
		/// <summary>
		/// Static, so every instance shares the framework last assigned through the Framework
		/// property. GetFramework lets other classes reach it.
		/// </summary>
		private static IFrameworkFacade framework;

		public static IFrameworkFacade GetFramework()
		{
			return framework;
		}

		#region IConversionPlugin Members

		public ConversionPlugin()
		{
		}

		/// <summary>
		/// Resets the plugin.
		/// </summary>
		public void Reset()
		{
		}

		/// <summary>
		/// Gets the input types.
		/// </summary>
		/// <returns>The input types.</returns>
		public string[] InputTypes
        {
            // Returns a new array on each call, so callers cannot change the registered types.
            get { return (string[])inputTypes.ToArray(typeof(string)); }
        }

        /// <summary>
        /// Gets the output types.
        /// </summary>
        /// <returns>The output types.</returns>
        public string[] OutputTypes
        {
            get { return (string[])outputTypes.ToArray(typeof(string)); }
        }

		/// <summary>
		/// Converts the raw input data of the given input 
		/// data type to the output data of the given output 
		/// data type. Use this overload only if you accept one 
		/// output data type.
		/// </summary>
		/// <param name="DataType">The input data type of the plugin.</param>
		/// <param name="InputData">The data to be converted.</param>
		/// <param name="OutputType">The initial output type. 
		/// May be changed by the conversion plugin.</param>
		/// <returns>The converted data.</returns>
		public object Convert(string DataType, object InputData, ref string OutputType)
		{
			// Initialize must have run first. Otherwise progress is null and inputTypes[0] throws.
			if (InputData == null)
				throw new FrameworkException("TULP2G.Conversion.IRMC.ConversionPlugin.Convert", 
					"No input data", ErrorClass.ArgumentNull, ErrorSeverity.Critical);

			// Only the first registered input type, "IRMC", is accepted. Anything else yields null
			// without an error.
			if (!DataType.Equals(inputTypes[0]))
				return null;

			object outputData;

			try
			{
				// create a new instance of the converter
				Convert irmcConverter = new Convert();
				// convert the data
				if (!irmcConverter.ConvertData(InputData, ref OutputType, out outputData))
					return null;
			}
			catch(FrameworkException ex)
			{
				throw ex;
			}
			catch(Exception ex)
			{
				// Any other exception is wrapped as a FrameworkException with an empty source,
				// keeping only its message.
				throw new FrameworkException("", ex.Message, ErrorClass.Unknown, ErrorSeverity.Exception);
			}
			finally
			{
				// Runs even when conversion returns null or throws. The progress bar is set to
				// complete unless the user cancelled.
				if (!progress.Cancel)
				{
					progress.CurrentStep = progress.MaxSteps;
					progress.SetStatusMessage("TULP2G.Conversion.IRMC.ConversionPlugin.Status.Completed",
						"Completed");
				}
			}
			return outputData;
		}

		#endregion

		#region IPlugin Members

		/// <summary>
		/// DisplayName of this Plugin
		/// </summary>
		public string DisplayName
		{
            get { return ConversionPlugin.framework.GetLocalizedString("TULP2G.Conversion.IRMC","IRMC phone data conversion"); }
        }

		/// <summary>
		/// Gets the options for this plugin. May be used for
		/// generic settings-dialogs.
		/// </summary>
		public Option[] Settings
		{
			get
            {
                return options;
            }
		}

		/// <summary>
		/// Gets the current progress of this plugin.
		/// </summary>
		public Progress CurrentProgress
		{
			get { return progress; }
		}

		/// <summary>
		/// initialize the plugin. is called after the constructor
		/// </summary>
		public void Initialize()
		{
			// Also sets up the single input type that Convert compares against.
			this.progress = new Progress();
			inputTypes.Add("IRMC");
		}

        /// <summary>
        /// Gives the plugins the Framework (Out-/Input) to report its progress and output.
        /// </summary>
        public IFrameworkFacade Framework
        {
            get
            {
                return framework;
            }
            set
            {
                framework = value;
            }
        }

		#endregion

		#region IPlugin Members


        public bool CloseSettings(DialogResult dialogResult)
        {
            return true;
        }

		public void DisplaySettings()
        {
        }

        #endregion
    }
}
