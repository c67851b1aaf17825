/*
 * Scrolls credit labels upward from a fixed pool. Initialize clones Sample ten times onto a stack.
 * Every NextDelay seconds Update pops one label, puts it at y -500 and tweens it linearly to y
 * 500. When a tween finishes, every label at or past y 500 goes back on the stack for reuse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;	// OrderBy 계열 Method Query

public class HHCreditPopup : MonoBehaviour 
{
	#region public			
	public UILabel Sample;
	/// <summary>
	/// This is a tween duration in seconds, so larger values scroll slower. With the defaults each
	/// label is in view for 5 s and a new one starts every 2 s, so about three are out at once.
	/// </summary>
	public float ScrollSpeed = 5.0f;
	public float NextDelay = 2.0f;

	#region private
	private Stack<UILabel> _stkLabels = new Stack<UILabel>();
	private List<UILabel> _labelInViewList = new List<UILabel>();
	private int _index = 0;
	private float _timeCount = 0f;
	#endregion

	#region Engine Method
	private void Start()
	{
		Initialize();
	}

	private void OnDestroy()
	{
	}

	private void Update()
	{
		CreateNextCredit();
	}
	#endregion

	#region public Method
	public void Initialize()
	{
		// The ten clones keep Sample's local position and sit idle until popped.
		for( int i=0; i<10; ++i ) {
			UILabel label = Instantiate( Sample ) as UILabel;
			label.transform.parent = this.gameObject.transform;
			label.transform.localScale = Vector3.one;
			label.transform.localPosition = Sample.transform.localPosition;
			_stkLabels.Push(label);
		}
	}

	private void CreateNextCredit()
	{
		_timeCount += Time.deltaTime;
		if( _timeCount > NextDelay ) {			
			_timeCount = 0f;
			SetTweener();
		}
	}

	private void SetTweener()
	{
		Vector3 startPos = new Vector3( 0f, -500f, 0f );
		Vector3 endPos = new Vector3( 0f, 500f, 0f );
		UILabel label = null;
		// Stack.Pop throws on an empty stack, and the catch skips this slot until a label returns.
		try {
			label = _stkLabels.Pop();
		}
		catch {
			return;
		}
		label.transform.localPosition = startPos;
		label.name = string.Format("title_{0}", _index++);

		var tween = TweenPosition.Begin( label.gameObject, ScrollSpeed, endPos );
		tween.method = UITweener.Method.Linear;
		EventDelegate.Add( tween.onFinished, ArrivedDestination, false );
		tween.PlayForward();
		_labelInViewList.Add( label );
	}

	public void ArrivedDestination()
	{
		UsedCollector();
	}

	private void UsedCollector()
	{
		List<UILabel> listArrived = new List<UILabel>();
		foreach( var v in _labelInViewList ) {					
			// Checks every label in view, not only the one whose tween finished. The 500 threshold
			// matches endPos in SetTweener, so the two must change together.
			if( v.transform.localPosition.y >= 500f ) {
				listArrived.Add( v );
			}
		}
		foreach( var c in listArrived ) {
			_stkLabels.Push( c );
			_labelInViewList.Remove( c );
		}
	}
	#endregion
	#endregion
	
	#region Callback 
	public void OnExit()
	{		
		Destroy( this.gameObject );
	}

	#endregion
}
