using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.Pool
{
	/// <summary>
	/// Runs queued coroutine jobs on an owner, at most <c>poolSize</c> at a time; a job waits in line
	/// until a worker is free.
	/// </summary>
	[System.Serializable]
	public class NxCoroutinePool
	{
		readonly MonoBehaviour m_owner;
		readonly int m_poolSize;
		readonly Queue<IEnumerator> m_jobs = new Queue<IEnumerator>();
		readonly List<Coroutine> m_workers = new List<Coroutine>();
		int m_busyWorkers;
		bool m_stopped;

		public NxCoroutinePool(MonoBehaviour owner, int poolSize)
		{
			m_owner = owner;
			m_poolSize = Mathf.Max(1, poolSize);
		}

		/// <summary>Queues a job; it starts now if a worker is free. Ignored once the pool is stopped.</summary>
		public void AddJob(IEnumerator job)
		{
			if (job == null || m_stopped || m_owner == null) return;
			m_jobs.Enqueue(job);
			if (m_busyWorkers < m_poolSize && m_owner.gameObject.activeInHierarchy)
			{
				m_busyWorkers++;
				m_workers.Add(m_owner.StartCoroutine(Worker()));
			}
		}

		IEnumerator Worker()
		{
			while (m_jobs.Count > 0)
				yield return m_jobs.Dequeue();
			m_busyWorkers--;
		}

		/// <summary>Drops the waiting jobs and stops the running ones; the pool takes new jobs after.</summary>
		public void CancelAllCoroutine()
		{
			m_jobs.Clear();
			if (m_owner != null)
				foreach (Coroutine worker in m_workers) m_owner.StopCoroutine(worker);
			m_workers.Clear();
			m_busyWorkers = 0;
		}

		/// <summary>Cancels everything and takes no more jobs.</summary>
		public void StopAllCoroutine()
		{
			CancelAllCoroutine();
			m_stopped = true;
		}
	}
}
