using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using HutongGames.PlayMaker;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace HiddenHeart.Start
{
	/// <summary>
	/// Level scripts: the PlayMaker FSMs that a level's data names, built from plain data files
	/// (Resources/LevelScripts/NAME.json) into prefabs registered under NAME, where the game's asset
	/// loader finds them. A file holds:
	///   { "name", "startState", "variables": [ { "name", "type": "FsmInt", "value" } ],
	///     "states": [ { "name", "actions": [ { "class": "full.Class.Name", "fields": { field: value } } ],
	///                   "transitions": { "EVENT": "State" } } ],
	///     "globalTransitions": { "EVENT": "State" } }
	/// A field value "$name" is the FSM variable of that name; an FsmEvent is given by its name, an
	/// FsmVar as { "type", "value" }, an FsmGameObject by the name of an object in the scene.
	/// </summary>
	public static class FsmLoader
	{
		public static string Folder { get { return Path.Combine(Application.dataPath, "Resources", "LevelScripts"); } }

		/// <summary>Builds and registers a prefab for each level script file; their names.</summary>
		public static List<string> RegisterLevelScripts()
		{
			var names = new List<string>();
			if (!Directory.Exists(Folder)) return names;
			foreach (string file in Directory.GetFiles(Folder, "*.json"))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				GameObject prefab;
				using (PlayerLoop.BuildAssets()) prefab = Build(name, JObject.Parse(File.ReadAllText(file)));
				Resources.Register(name, prefab);
				names.Add(name);
			}
			return names;
		}

		/// <summary>An object named name with a PlayMakerFSM built from the data.</summary>
		public static GameObject Build(string name, JObject data)
		{
			var go = new GameObject(name);
			Fsm fsm = go.AddComponent<PlayMakerFSM>().Fsm;
			fsm.Name = (string)data["name"] ?? name;
			fsm.StartState = (string)data["startState"] ?? string.Empty;
			foreach (JObject variable in Items(data["variables"]))
			{
				Type type = typeof(Fsm).Assembly.GetType("HutongGames.PlayMaker." + (string)variable["type"], true);
				var created = (NamedVariable)typeof(Fsm).GetMethod("AddVariable").MakeGenericMethod(type).Invoke(fsm, new object[] { (string)variable["name"] });
				if (variable["value"] != null) SetValue(created, variable["value"]);
			}
			foreach (JObject stateData in Items(data["states"]))
			{
				FsmState state = fsm.AddState((string)stateData["name"]);
				foreach (JObject actionData in Items(stateData["actions"]))
				{
					Type actionType = FindType((string)actionData["class"]);
					FsmStateAction action = state.AddAction(actionType);
					if (actionData["fields"] is JObject fields)
						foreach (var field in fields)
							SetField(fsm, action, field.Key, field.Value);
				}
				if (stateData["transitions"] is JObject transitions)
					foreach (var transition in transitions) state.AddTransition(transition.Key, (string)transition.Value);
			}
			if (data["globalTransitions"] is JObject globals)
				foreach (var transition in globals) fsm.AddGlobalTransition(transition.Key, (string)transition.Value);
			return go;
		}

		static IEnumerable<JObject> Items(JToken token)
		{
			if (token is JArray array)
				foreach (JToken item in array)
					if (item is JObject obj) yield return obj;
		}

		// The game's actions are in the game's assembly.
		static Type FindType(string name)
		{
			Type type = typeof(Telnolor.HiddenHeart.PlayMaker.playMakerEventBroadcaster).Assembly.GetType(name);
			if (type == null) throw new ArgumentException("no action class " + name);
			return type;
		}

		static void SetField(Fsm fsm, FsmStateAction action, string fieldName, JToken value)
		{
			var field = action.GetType().GetField(fieldName);
			if (field == null) throw new ArgumentException(action.GetType().Name + " has no field " + fieldName);
			if (value.Type == JTokenType.String && ((string)value).StartsWith("$"))
			{
				field.SetValue(action, fsm.GetVariable(((string)value).Substring(1)));
				return;
			}
			Type type = field.FieldType;
			if (type == typeof(FsmEvent)) field.SetValue(action, FsmEvent.GetFsmEvent((string)value));
			else if (type == typeof(FsmVar))
			{
				var fsmVar = (FsmVar)field.GetValue(action) ?? new FsmVar();
				fsmVar.stringValue = (string)value["type"];
				fsmVar.intValue = (int)value["value"];
				field.SetValue(action, fsmVar);
			}
			else if (typeof(NamedVariable).IsAssignableFrom(type))
			{
				var variable = (NamedVariable)field.GetValue(action) ?? (NamedVariable)Activator.CreateInstance(type);
				SetValue(variable, value);
				field.SetValue(action, variable);
			}
			else field.SetValue(action, Convert(value, type));
		}

		// An FSM variable's Value from the data (a GameObject by its name in the scene).
		static void SetValue(NamedVariable variable, JToken value)
		{
			var valueField = variable.GetType().GetField("Value");
			Type type = valueField.FieldType;
			object converted = type == typeof(GameObject) ? GameObject.Find((string)value) : Convert(value, type);
			valueField.SetValue(variable, converted);
		}

		static object Convert(JToken value, Type type)
		{
			if (type == typeof(Vector3)) return new Vector3((float)value[0], (float)value[1], (float)value[2]);
			if (type == typeof(Vector2)) return new Vector2((float)value[0], (float)value[1]);
			if (type.IsEnum) return Enum.Parse(type, (string)value);
			return System.Convert.ChangeType(((JValue)value).Value, type, CultureInfo.InvariantCulture);
		}
	}
}
