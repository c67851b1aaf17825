// Stand-in for PlayMaker's PlayMakerFSM: the component that runs one Fsm on its GameObject (it starts in Start and
// updates each frame); FsmList holds the enabled ones, which the game's broadcasts go through.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	static readonly List<PlayMakerFSM> s_FsmList = new List<PlayMakerFSM>();

	// Instantiate copies this reference (an Fsm is not copied field by field); the clone then makes its own copy.
	[SerializeField]
	Fsm m_Fsm;

	/// <summary>The enabled FSMs, in the order they were enabled.</summary>
	public static List<PlayMakerFSM> FsmList { get { return s_FsmList; } }

	public Fsm Fsm
	{
		get
		{
			if (m_Fsm == null)
			{
				m_Fsm = new Fsm();
				m_Fsm.Init(this);
			}
			else if (m_Fsm.Owner == null)
			{
				m_Fsm.Init(this);
			}
			else if (m_Fsm.Owner != this)
			{
				// A clone (or a copy of this component) still holds the source's FSM.
				m_Fsm = m_Fsm.CopyFor(this);
			}
			return m_Fsm;
		}
	}

	public FsmState[] FsmStates { get { return Fsm.States; } }

	void Awake()
	{
		Fsm.Init(this);
	}

	void OnEnable()
	{
		if (!s_FsmList.Contains(this)) s_FsmList.Add(this);
	}

	void Start()
	{
		Fsm.Start();
	}

	void Update()
	{
		Fsm.Update();
	}

	void OnDisable()
	{
		s_FsmList.Remove(this);
	}

	void OnDestroy()
	{
		s_FsmList.Remove(this);
	}
}
