using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telnolor.Helper
{
	/// <summary>
	/// Reflection helpers: classes found by name (as the game's tables and settings write them),
	/// members set from text, and localized texts mapped onto an object's string members.
	/// </summary>
	public static class AttributeExtensions
	{
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Names already resolved, separately for exact and case-insensitive lookups. Names that do
		// not resolve are not remembered: an assembly loaded later may hold them.
		static readonly Dictionary<string, Type> s_typesByName = new Dictionary<string, Type>(StringComparer.Ordinal);
		static readonly Dictionary<string, Type> s_typesByNameIgnoreCase = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Gives the localized text of one member, by section and key: the section is a class name,
		/// the key a member name. Null (the default) or a null answer leaves a member as it is. The
		/// owner of the localized texts sets it.
		/// </summary>
		public static Func<string, string, string> LocalizedStringLookup;

		/// <summary>True when the type is the other one or derives from it.</summary>
		public static bool IsEqualOrSubclass(this Type type, Type other)
		{
			if (type == null || other == null)
			{
				return false;
			}
			return type == other || type.IsSubclassOf(other);
		}

		/// <summary>
		/// The class of the name. The name may be assembly-qualified, a full name
		/// ("Telnolor.HiddenHeart.HSM_Knockdown", nested classes with '+' or '.') or the bare class
		/// name ("HSM_Knockdown"); all loaded assemblies are searched. Returns null for an empty or
		/// unknown name, or throws TypeLoadException for it when throwOnError is set.
		/// </summary>
		public static Type GetTypeClass(this string className, bool throwOnError = false, bool ignoreCase = false)
		{
			string name = className != null ? className.Trim() : null;
			if (string.IsNullOrEmpty(name))
			{
				if (throwOnError)
				{
					throw new TypeLoadException("No class name given.");
				}
				return null;
			}

			Dictionary<string, Type> cache = ignoreCase ? s_typesByNameIgnoreCase : s_typesByName;
			Type found;
			lock (cache)
			{
				if (cache.TryGetValue(name, out found))
				{
					return found;
				}
			}

			found = FindType(name, ignoreCase);
			if (found == null)
			{
				if (throwOnError)
				{
					throw new TypeLoadException(string.Format("The class '{0}' was not found.", name));
				}
				return null;
			}

			lock (cache)
			{
				cache[name] = found;
			}
			return found;
		}

		static Type FindType(string name, bool ignoreCase)
		{
			Type found = Type.GetType(name, false, ignoreCase);
			if (found != null)
			{
				return found;
			}

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; i < assemblies.Length; ++i)
			{
				found = assemblies[i].GetType(name, false, ignoreCase);
				if (found != null)
				{
					return found;
				}
			}

			// A bare class name, or a nested class written with '.' instead of '+'.
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			for (int i = 0; i < assemblies.Length; ++i)
			{
				Type[] types;
				try
				{
					types = assemblies[i].GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}

				for (int t = 0; t < types.Length; ++t)
				{
					Type candidate = types[t];
					if (candidate == null)
					{
						continue;
					}
					if (string.Equals(candidate.Name, name, comparison)
						|| (candidate.FullName != null && string.Equals(candidate.FullName.Replace('+', '.'), name, comparison)))
					{
						return candidate;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the field or property of the name (case-insensitive; an exact match first) on the
		/// object, from text converted to the member's type as settings text is
		/// (<see cref="NxConfigValueConverter"/>). The type is where the member is looked for (the
		/// object's own type when null). The object is passed by reference so that a boxed struct
		/// gets the change. Returns false, changing nothing, when there is no object, no such
		/// writable member, or the text does not fit its type.
		/// </summary>
		public static bool SetValue(this Type type, ref object obj, string memberName, string value)
		{
			if (obj == null || string.IsNullOrEmpty(memberName))
			{
				return false;
			}
			if (type == null)
			{
				type = obj.GetType();
			}

			string name = memberName.Trim();
			MemberInfo member = FindWritableMember(type, name, StringComparison.Ordinal)
				?? FindWritableMember(type, name, StringComparison.OrdinalIgnoreCase);
			if (member == null)
			{
				return false;
			}

			FieldInfo field = member as FieldInfo;
			PropertyInfo property = member as PropertyInfo;
			Type memberType = field != null ? field.FieldType : property.PropertyType;

			object converted;
			if (!NxConfigValueConverter.TryConvert(value, memberType, out converted))
			{
				return false;
			}

			try
			{
				if (field != null)
				{
					field.SetValue(obj, converted);
				}
				else
				{
					property.SetValue(obj, converted, null);
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			catch (TargetInvocationException)
			{
				return false;
			}
			return true;
		}

		static MemberInfo FindWritableMember(Type type, string name, StringComparison comparison)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				FieldInfo[] fields = current.GetFields(InstanceMembers | BindingFlags.DeclaredOnly);
				for (int i = 0; i < fields.Length; ++i)
				{
					if (!fields[i].IsInitOnly && !fields[i].IsLiteral && string.Equals(fields[i].Name, name, comparison))
					{
						return fields[i];
					}
				}

				PropertyInfo[] properties = current.GetProperties(InstanceMembers | BindingFlags.DeclaredOnly);
				for (int i = 0; i < properties.Length; ++i)
				{
					if (properties[i].CanWrite && properties[i].GetIndexParameters().Length == 0
						&& string.Equals(properties[i].Name, name, comparison))
					{
						return properties[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Fills the string fields and writable string properties of the instance with their
		/// localized texts from <see cref="LocalizedStringLookup"/>. A member's text is asked for
		/// under the section of the instance's class first, then under each base class up to the
		/// one that declares the member, so a subclass can override a text of its base. Members
		/// without a text keep their value.
		/// </summary>
		public static void MappingLocalizedString(this Type type, ref object instance)
		{
			Func<string, string, string> lookup = LocalizedStringLookup;
			if (instance == null || lookup == null)
			{
				return;
			}
			if (type == null)
			{
				type = instance.GetType();
			}

			for (Type declaring = type; declaring != null && declaring != typeof(object); declaring = declaring.BaseType)
			{
				FieldInfo[] fields = declaring.GetFields(InstanceMembers | BindingFlags.DeclaredOnly);
				for (int i = 0; i < fields.Length; ++i)
				{
					FieldInfo field = fields[i];
					if (field.FieldType != typeof(string) || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
					{
						continue;
					}
					string text = FindLocalizedText(lookup, type, declaring, field.Name);
					if (text != null)
					{
						field.SetValue(instance, text);
					}
				}

				PropertyInfo[] properties = declaring.GetProperties(InstanceMembers | BindingFlags.DeclaredOnly);
				for (int i = 0; i < properties.Length; ++i)
				{
					PropertyInfo property = properties[i];
					if (property.PropertyType != typeof(string) || !property.CanWrite || property.GetIndexParameters().Length != 0)
					{
						continue;
					}
					string text = FindLocalizedText(lookup, type, declaring, property.Name);
					if (text != null)
					{
						property.SetValue(instance, text, null);
					}
				}
			}
		}

		static string FindLocalizedText(Func<string, string, string> lookup, Type type, Type declaring, string key)
		{
			for (Type section = type; section != null; section = section.BaseType)
			{
				string text = lookup(section.Name, key);
				if (text != null)
				{
					return text;
				}
				if (section == declaring)
				{
					break;
				}
			}
			return null;
		}
	}
}
