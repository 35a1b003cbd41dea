using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// Runs queued tasks as coroutines on a host, at most maxRunningTasks at once, and hands their
	/// results and errors to the callers at most maxResultsPerFrame a frame, in the order the
	/// tasks finished. A limit of 0 or less means no limit.
	/// </summary>
	public class TaskManager<TKey, TResult>
	{
		private class Task
		{
			public TKey key;
			public Action<TResult> sendResult;
			public Action<string> sendError;
		}

		#region Properties

		private readonly MonoBehaviour host;
		private readonly Func<TKey, Action<TResult>, Action<string>, IEnumerator> task;
		private readonly Queue<Task> queued = new Queue<Task>();
		private readonly Queue<Action> finished = new Queue<Action>();
		private int running;
		private int lastId;
		private Coroutine pump;

		private int _maxRunningTasks;
		public int maxRunningTasks
		{
			get { return _maxRunningTasks; }
			set { _maxRunningTasks = value; }
		}

		private int _maxResultsPerFrame;
		public int maxResultsPerFrame
		{
			get { return _maxResultsPerFrame; }
			set { _maxResultsPerFrame = value; }
		}

		#endregion



		#region Functions

		/// <param name="task">Makes the coroutine for a key; it calls one of the two callbacks when done.</param>
		public TaskManager(MonoBehaviour host, Func<TKey, Action<TResult>, Action<string>, IEnumerator> task)
		{
			this.host = host;
			this.task = task;
		}

		/// <summary>
		/// Queues a task for key and returns its id (from 1). sendError may be null.
		/// </summary>
		public int Add(TKey key, Action<TResult> sendResult, Action<string> sendError)
		{
			queued.Enqueue(new Task { key = key, sendResult = sendResult, sendError = sendError });
			if (pump == null)
			{
				pump = host.StartCoroutine(Pump());
			}
			return ++lastId;
		}

		/// <summary>
		/// Each frame: starts queued tasks up to the limit, then delivers finished results.
		/// </summary>
		private IEnumerator Pump()
		{
			while (queued.Count > 0 || running > 0 || finished.Count > 0)
			{
				while (queued.Count > 0 && (maxRunningTasks <= 0 || running < maxRunningTasks))
				{
					running++;
					host.StartCoroutine(Run(queued.Dequeue()));
				}

				for (int i = 0; finished.Count > 0 && (maxResultsPerFrame <= 0 || i < maxResultsPerFrame); i++)
				{
					finished.Dequeue()();
				}

				yield return null;
			}
			pump = null;
		}

		private IEnumerator Run(Task t)
		{
			yield return task(t.key,
				result => finished.Enqueue(() => t.sendResult(result)),
				error => finished.Enqueue(() => { if (t.sendError != null) t.sendError(error); }));
			running--;
		}

		#endregion
	}
}
