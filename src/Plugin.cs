using System;
using System.Reflection;

namespace TULP2G
{
	/// <summary>
	/// The kinds of plug-ins. Input is another name of Protocol, DataConversion of Conversion.
	/// </summary>
	public enum PluginTypes
	{
		Export,
		Protocol,
		Input = Protocol,
		Conversion,
		DataConversion = Conversion,
		Communication
	}

	/// <summary>
	/// Marks a class as a plug-in of the given kind.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginAttribute : Attribute
	{
		private PluginTypes type;
		private bool isDefault;

		public PluginAttribute(PluginTypes type) : this(type, false)
		{
		}

		/// <param name="type">The kind of the plug-in.</param>
		/// <param name="isDefault">Whether the plug-in is the one chosen first of its kind.</param>
		public PluginAttribute(PluginTypes type, bool isDefault)
		{
			this.type = type;
			this.isDefault = isDefault;
		}

		public PluginTypes Type
		{
			get { return type; }
		}

		public bool IsDefault
		{
			get { return isDefault; }
		}
	}

	/// <summary>
	/// A loaded plug-in: its one instance, its kind and the assembly it came from.
	/// </summary>
	public class Plugin
	{
		private IPlugin reference;
		private AssemblyName assembly;
		private PluginAttribute attribute;

		public Plugin(IPlugin reference, PluginAttribute attribute)
		{
			this.reference = reference;
			this.attribute = attribute;
			this.assembly = reference.GetType().Assembly.GetName();
		}

		public IPlugin Reference
		{
			get { return reference; }
		}

		public AssemblyName Assembly
		{
			get { return assembly; }
		}

		public PluginTypes Type
		{
			get { return attribute.Type; }
		}

		public bool IsDefault
		{
			get { return attribute.IsDefault; }
		}

		/// <summary>
		/// The display name, as the plug-in lists of the main window show it.
		/// </summary>
		public override string ToString()
		{
			return reference.DisplayName;
		}
	}
}
