using System;
using System.Collections;
using System.Reflection;

namespace TULP2G
{
	/// <summary>
	/// Finds the plug-ins of an assembly and keeps one initialized instance of each.
	/// </summary>
	public class PluginLoader
	{
		private ArrayList plugins = new ArrayList();

		/// <summary>
		/// Loads every non-abstract class of the assembly that has a Plugin attribute and
		/// implements IPlugin. A plug-in whose Initialize throws is reported and left out.
		/// </summary>
		public PluginLoader(IFrameworkFacade framework, Assembly assembly)
		{
			foreach (Type type in assembly.GetTypes())
			{
				PluginAttribute attribute = (PluginAttribute)Attribute.GetCustomAttribute(type, typeof(PluginAttribute), false);
				if (attribute == null || type.IsAbstract || !typeof(IPlugin).IsAssignableFrom(type))
					continue;
				try
				{
					IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
					plugin.Framework = framework;
					plugin.Initialize();
					plugins.Add(new Plugin(plugin, attribute));
				}
				catch (Exception ex)
				{
					if (ex is TargetInvocationException && ex.InnerException != null)
						ex = ex.InnerException;
					Console.Error.WriteLine("Plug-in " + type.FullName + " not loaded: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns a new list of the loaded plug-ins of the given kinds.
		/// </summary>
		public ArrayList GetPlugins(PluginTypes[] types)
		{
			ArrayList result = new ArrayList();
			foreach (Plugin p in plugins)
			{
				if (Array.IndexOf(types, p.Type) >= 0)
					result.Add(p);
			}
			return result;
		}
	}
}
