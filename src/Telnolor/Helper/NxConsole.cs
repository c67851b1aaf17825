using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Telnolor.Helper
{
	/// <summary>
	/// Runs typed console command lines on [NxConsoleCommand] methods. A line is a command name
	/// and its arguments separated by blanks ("ToggleBlobShadow false"); an argument with blanks is
	/// quoted ("InputGroup \"Main Group\""), and several commands are joined by '|'. The targets
	/// are asked in the order given (e.g. controller, pawn, HUD, game info); the first whose class
	/// has a marked method of that name (case-insensitive, public or not, inherited ones included)
	/// and whose parameters take the arguments runs it. Arguments are converted as the settings
	/// are (NxConfigValueConverter); missing optional ones take their defaults, and extra words
	/// are joined into a last string parameter.
	/// </summary>
	public static class NxConsole
	{
		const BindingFlags kMethodFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, List<MethodInfo>> _CommandCache = new Dictionary<Type, List<MethodInfo>>();

		/// <summary>
		/// Runs every command of the line. Returns true when each of them was run by one of the
		/// targets; a command that no target knows, or whose arguments fit no marked method, is
		/// logged as a warning and makes the result false.
		/// </summary>
		public static bool Execute(string commandLine, params object[] targets)
		{
			if (string.IsNullOrEmpty(commandLine))
				return false;

			List<string> commands = SplitCommands(commandLine);
			bool bAllHandled = commands.Count > 0;
			for (int i = 0; i < commands.Count; ++i)
			{
				if (!ExecuteOne(commands[i], targets))
					bAllHandled = false;
			}
			return bAllHandled;
		}

		/// <summary>
		/// Runs a command line held in a StringBuilder (the builder is not changed).
		/// </summary>
		public static bool Execute(StringBuilder commandLine, params object[] targets)
		{
			return commandLine != null && Execute(commandLine.ToString(), targets);
		}

		// Splits one command into its words: blanks separate, double quotes keep blanks inside a
		// word (the quotes are dropped).
		static List<string> SplitArguments(string command)
		{
			List<string> words = new List<string>();
			if (command == null)
				return words;

			StringBuilder word = new StringBuilder();
			bool bQuoted = false;
			bool bHasWord = false;
			for (int i = 0; i < command.Length; ++i)
			{
				char ch = command[i];
				if (ch == '"')
				{
					bQuoted = !bQuoted;
					bHasWord = true;
				}
				else if (!bQuoted && char.IsWhiteSpace(ch))
				{
					if (bHasWord)
					{
						words.Add(word.ToString());
						word.Length = 0;
						bHasWord = false;
					}
				}
				else
				{
					word.Append(ch);
					bHasWord = true;
				}
			}
			if (bHasWord)
				words.Add(word.ToString());
			return words;
		}

		static bool ExecuteOne(string command, object[] targets)
		{
			List<string> words = SplitArguments(command);
			if (words.Count == 0)
				return false;

			string name = words[0];
			words.RemoveAt(0);

			bool bKnown = false;
			for (int t = 0, tCount = targets != null ? targets.Length : 0; t < tCount; ++t)
			{
				object target = targets[t];
				if (IsGone(target))
					continue;

				List<MethodInfo> methods = GetCommands(target.GetType());
				for (int m = 0; m < methods.Count; ++m)
				{
					MethodInfo method = methods[m];
					if (!string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase))
						continue;

					bKnown = true;
					object[] args;
					if (!TryBindArguments(method.GetParameters(), words, out args))
						continue;

					try
					{
						method.Invoke(method.IsStatic ? null : target, args);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
					return true;
				}
			}

			if (bKnown)
				Debug.LogWarning(string.Format("Console command '{0}': the arguments '{1}' do not fit.", name, string.Join(" ", words.ToArray())));
			else
				Debug.LogWarning(string.Format("Unknown console command '{0}'.", name));
			return false;
		}

		static bool TryBindArguments(ParameterInfo[] parameters, List<string> words, out object[] args)
		{
			args = new object[parameters.Length];
			int required = 0;
			for (int i = 0; i < parameters.Length; ++i)
			{
				if (!parameters[i].IsOptional)
					required = i + 1;
			}

			bool bLastTakesRest = parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(string);
			if (words.Count < required)
				return false;
			if (words.Count > parameters.Length && !bLastTakesRest)
				return false;

			for (int i = 0; i < parameters.Length; ++i)
			{
				Type type = parameters[i].ParameterType;
				if (i >= words.Count)
				{
					args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : Type.Missing;
					continue;
				}

				string text = words[i];
				if (i == parameters.Length - 1 && bLastTakesRest && words.Count > parameters.Length)
					text = string.Join(" ", words.GetRange(i, words.Count - i).ToArray());

				object value;
				if (!NxConfigValueConverter.TryConvert(text, type, out value))
					return false;
				args[i] = value;
			}
			return true;
		}

		static List<MethodInfo> GetCommands(Type type)
		{
			List<MethodInfo> methods;
			lock (_CommandCache)
			{
				if (_CommandCache.TryGetValue(type, out methods))
					return methods;
			}

			methods = new List<MethodInfo>();
			List<MethodInfo> baseDefinitions = new List<MethodInfo>();
			// Most derived first, so an override is found before the method it overrides.
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				MethodInfo[] declared = t.GetMethods(kMethodFlags);
				for (int i = 0; i < declared.Length; ++i)
				{
					MethodInfo method = declared[i];
					if (method.IsGenericMethodDefinition || !method.IsDefined(typeof(NxConsoleCommandAttribute), true))
						continue;

					MethodInfo baseDefinition = method.GetBaseDefinition();
					if (baseDefinitions.Contains(baseDefinition))
						continue;
					baseDefinitions.Add(baseDefinition);
					methods.Add(method);
				}
			}

			lock (_CommandCache)
			{
				_CommandCache[type] = methods;
			}
			return methods;
		}

		static List<string> SplitCommands(string commandLine)
		{
			List<string> commands = new List<string>();
			bool bQuoted = false;
			int start = 0;
			for (int i = 0; i < commandLine.Length; ++i)
			{
				char ch = commandLine[i];
				if (ch == '"')
					bQuoted = !bQuoted;
				else if (ch == '|' && !bQuoted)
				{
					AddCommand(commands, commandLine.Substring(start, i - start));
					start = i + 1;
				}
			}
			AddCommand(commands, commandLine.Substring(start));
			return commands;
		}

		static void AddCommand(List<string> commands, string command)
		{
			string trimmed = command.Trim();
			if (trimmed.Length > 0)
				commands.Add(trimmed);
		}

		// A destroyed Unity object compares equal to null although the reference is not null.
		static bool IsGone(object target)
		{
			if (target == null)
				return true;
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}
	}
}
