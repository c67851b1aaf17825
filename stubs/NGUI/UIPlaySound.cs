// Stand-in for NGUI's UIPlaySound: plays its clip at its volume through NGUITools.PlaySound when clicked, enabled or disabled, as its trigger says.
using UnityEngine;

public class UIPlaySound : MonoBehaviour
{
	public enum Trigger { OnClick, OnEnable, OnDisable }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;

	// A click plays only if the button on the same object (if any) takes clicks.
	bool canPlay
	{
		get
		{
			if (!enabled) return false;
			UIButton button = GetComponent<UIButton>();
			return button == null || button.isEnabled;
		}
	}

	protected virtual void OnEnable()
	{
		if (trigger == Trigger.OnEnable) NGUITools.PlaySound(audioClip, volume);
	}

	protected virtual void OnDisable()
	{
		if (trigger == Trigger.OnDisable) NGUITools.PlaySound(audioClip, volume);
	}

	void OnClick()
	{
		if (trigger == Trigger.OnClick && canPlay && NGUITools.IsClickable(gameObject)) NGUITools.PlaySound(audioClip, volume);
	}
}
