/*
 * Exposes fields of objects and static classes as named developer variables that can be set from
 * text, and as reportable values, both organised into groups. It talks to other components through
 * GameSystem.Dispatch. Successful registration and Load send a VariablesListed snapshot of every
 * developer variable. Once isRegistered is set, LateUpdate sends a Reporting message with every
 * reportable value each frame. The handler methods take ListCall to resend the listing and
 * ExecuteCommandLine to set one variable. Both outgoing messages are single cached instances whose
 * lists are refilled in place before each send, so receivers see them change on the next send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;

namespace Melvezo
{
	public class Watcher
	{
		// Constant
		private const string PrefixOfClassName = "DevVar_";

		// Variable
		public bool isRegistered = false;
		public List<Group> groups = new List<Group>();
		public List<DevVariable> devVariables = new List<DevVariable>();
		public List<ReportVariable> reportVariables = new List<ReportVariable>();
		VariablesListed _cacheOfVariablesListed = new VariablesListed();
		Reporting _cacheReporting = new Reporting();

		/// <summary>
		/// The cached messages get their lists once here; ListVariables and Report clear or refill
		/// them instead of allocating new ones.
		/// </summary>
		public Watcher()
		{
			_cacheOfVariablesListed.variables = new List<string>();
			_cacheReporting.messages = new List<ReportVariable.Serialized>();
		}

		// Message : Outgoing - VariablesListed, Reporting
		// Message : Incomming - ListCall, ExecuteCommandLine
		public class ListCall : MessageBase
		{
		}
		[Serializable]
		public class VariablesListed : MessageBase
		{
			public List<string> variables;
		}
		[Serializable]
		public class ExecuteCommandLine : MessageBase
		{
			public string commandLine;
		}
		[Serializable]
		public class Reporting : MessageBase
		{
			public int frame;
			public List<ReportVariable.Serialized> messages;
		}

		// Group
		public class Group
		{
			public string name;
			public List<DevVariable> fields;
			public List<ReportVariable> reportFields;
		}

		// Format of argument
		private static readonly char[] SeparatorOfSpace = { ' ' };

		// Function
		//
		// Register the public static fields of a static class as a group.
		public bool RegisterStaticClass(Type classType)
		{
			if (!IsStaticClass(classType))
			{
				Debug.LogError("DevVariableManager.RegisterStaticClass(): Should be static class: " + classType.Name);
				return false;
			}

			// Remove "DevVar_" prefix from group name.
			// DevVar_A → A
			// DevVar_Sample → Sample
			string groupName = classType.Name.RemovePrefix(PrefixOfClassName);
			// A clash with any existing group fails, including one made earlier by Register from a
			// type name, so DevVar_Player conflicts with a registered object of type Player.
			var group = FindGroup(groupName);
			if (group != null)
			{
				Debug.LogError("DevVariableManager.RegisterStaticClass(): Alreay Same Group Exist: " + groupName);
				return false;
			}

			group = CreateGroup(groupName);
			foreach (var field in classType.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				// Create report variable.
				if (ReportVariable.IsReportableType(field))
				{
					// Reportable fields go only into the report lists, never into devVariables, so
					// they are neither listed nor settable by command or Load.
					var variable = new ReportVariable(field, group.name);

					reportVariables.Add(variable);
					group.reportFields.Add(variable);
				}
				// Out of scope operation.
				else if (field.FieldType == typeof(string))
				{
					Debug.LogError("DevVariableManager.RegisterStaticClass(): string type not supported: " + field.DeclaringType.Name + "." + field.Name);
					continue;
				}
				// Check which field type is allow.
				else if (!VariableReferencer.IsSupportedType(field))
				{
					Debug.LogError("DevVariableManager.RegisterStaticClass(): UnsupportedType: " + field.DeclaringType.Name + "." + field.Name);
					continue;
				}
				else
				{
					// Static fields have no owning instance, so null is passed as the object.
					var variable = new DevVariable(null, field, group.name, null);

					devVariables.Add(variable);
					group.fields.Add(variable);
				}
			}

			// One listing is sent after all fields are processed, even when some were skipped with
			// an error.
			ListVariables();

			return true;
		}

		// Operation inplace.
		public bool Register(object @object, string fieldName, string groupName = null)
		{
			var type = @object.GetType();
			// Without a group name the runtime type name is used, and an existing group of that
			// name is joined rather than rejected.
			groupName = groupName.IsNullOrEmpty() ? type.Name : groupName;
			var group = FindGroup(groupName) ?? CreateGroup(groupName);
			var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field == null)
			{
				Debug.LogError("DevVariableManager.Register(): No such field: " + fieldName);
				return false;
			}
			if (field.FieldType == typeof(string))
			{
				Debug.LogError("DevVariableManager.Register(): string type not supported: " + field.DeclaringType.Name + "." + field.Name);
				return false;
			}
			if (!VariableReferencer.IsSupportedType(field))
			{
				Debug.LogError("DevVariableManager.Register(): UnsupportedType: " + field.DeclaringType.Name + "." + field.Name);
				return false;
			}
			
			// The hash code in hex keeps same-named fields of different objects apart; field speed
			// on an object hashing to 255 becomes speed_FF, the name Load and commands must use.
			var variableName = string.Format("{0}_{1:X}", fieldName, @object.GetHashCode());
			var variable = new DevVariable(@object, field, group.name, variableName);

			devVariables.Add(variable);
			group.fields.Add(variable);

			ListVariables();

			return true;
		}

		// Search group by name.
		public Group FindGroup(string name)
		{
			for (var i = 0; i < groups.Count; ++i)
			{
				if (groups[i].name == name)
				{
					return groups[i];
				}
			}
			return null;
		}

		// Search variable by name.
		public DevVariable FindVariable(string group, string field)
		{
			var g = FindGroup(group);
			if (g != null)
			{
				for (var i = 0; i < g.fields.Count; ++i)
				{
					if (g.fields[i].name == field)
					{
						return g.fields[i];
					}
				}
			}
			return null;
		}

		// Search variable by name.(complete match)
		public DevVariable FindVariable(string name)
		{
			for (var i = 0; i < devVariables.Count; i++)
			{
				var devVariable = devVariables[i];
				if (devVariable.name == name)
				{
					return devVariable;
				}
			}
			return null;
		}

		public void LateUpdate()
		{
			if (!isRegistered)
			{
				return;
			}

			// Send data each frame.
			Report();
		}

		public void Load(ConfigAsset configAsset)
		{
			for (var i = 0; i < configAsset.valueList.Count; ++i)
			{
				var keyValue = configAsset.valueList[i];
				var variable = FindVariable(keyValue.key);
				if (variable == null)
				{
					Debug.LogWarning("DevVariableManager.Load(): No such variable: " + keyValue.key);
					continue;
				}

				// The value arrives as text and is converted by the variable's reference through
				// StringValue. Unknown keys are warned about and skipped, and the listing is
				// resent once at the end.
				variable.reference.StringValue = keyValue.value;
			}

			ListVariables();
		}

		// Operation : Message - ListCall
		[Handler]
		public void Handler_RefreshCall(Watcher.ListCall message)
		{
			ListVariables();
		}

		// Operation : Message - ExecuteCommandLine
		[Handler]
		public void Handler_CommandCall(Watcher.ExecuteCommandLine message)
		{
			// Expects exactly a name and a value: "speed_FF 2.5" works, while a value containing a
			// space splits into three parts and is rejected. Unlike Load, no listing is resent
			// afterwards.
			var args = message.commandLine.Split(SeparatorOfSpace, StringSplitOptions.RemoveEmptyEntries);
			// Error if input is not two arguments
			if (args.Length != 2)
			{
				Debug.LogError("DevVariableManager.Handler_CommandCall(): Invalid Command: " + message.commandLine);
				return;
			}

			var variable = FindVariable(args[0]);
			if (variable == null)
			{
				Debug.LogWarning("DevVariableManager.Handler_CommandCall(): No such variable: " + args[0]);
				return;
			}

			variable.reference.StringValue = args[1];
		}

		/// <summary>
		/// C# static classes are both abstract and sealed, which is what this test checks.
		/// </summary>
		bool IsStaticClass(Type classType)
		{
			return classType.IsAbstract && classType.IsSealed;
		}

		Group CreateGroup(string name)
		{
			var group = new Group();

			group.name = name;
			group.fields = new List<DevVariable>();
			group.reportFields = new List<ReportVariable>();
			groups.Add(group);

			return group;
		}

		// in Typically, This functions be calling when updated values or variables.
		void ListVariables()
		{
			// The same cached message is reused, so its list is rebuilt from scratch on every
			// call.
			_cacheOfVariablesListed.variables.Clear();
			for (var i = 0; i < devVariables.Count; i++)
			{
				var variable = devVariables[i];
				_cacheOfVariablesListed.variables.Add(variable.Serialize());
			}

			GameSystem.Dispatch(_cacheOfVariablesListed, null, null);
		}

		// in Update
		void Report()
		{
			// The loop below indexes the list directly, so Crop must leave at least one slot per
			// report variable. Null slots get a new Serialized once, then that object is reused
			// every frame.
			_cacheReporting.messages.Crop(reportVariables.Count);

			for (var i = 0; i < reportVariables.Count; ++i)
			{
				var serialized = _cacheReporting.messages[i] ?? new ReportVariable.Serialized();
				reportVariables[i].SerializeTo(serialized);
				_cacheReporting.messages[i] = serialized;
			}

			// Time.frameCount records the Unity frame in which the values were read.
			_cacheReporting.frame = Time.frameCount;
			GameSystem.Dispatch(_cacheReporting, null, null);
		}
	}
}
