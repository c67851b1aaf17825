// Stand-in for NGUI's UIInput: a text field whose label shows its value; a change runs onChange, a submit runs onSubmit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>The input whose delegates are running.</summary>
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue = "";
	string mDefaultText;
	bool mInit;

	void Awake() { Init(); }

	void Init()
	{
		if (mInit || label == null) return;
		mInit = true;
		mDefaultText = label.text;
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}

	public string value
	{
		get { return mValue; }
		set
		{
			Init();
			value = value ?? "";
			if (value == mValue) return;
			mValue = value;
			UpdateLabel();
			Run(onChange);
		}
	}

	/// <summary>What pressing Return in the field does: runs onSubmit.</summary>
	public void Submit() { Run(onSubmit); }

	void Run(List<EventDelegate> delegates)
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(delegates); }
		finally { current = null; }
	}
}
