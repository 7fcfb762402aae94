using System.Collections;
using UnityEngine;

/// <summary>
/// Runs several coroutines side by side on one behaviour; WaitForAll waits until every subtask
/// started so far has finished. It can be used again for the next group.
/// </summary>
public class ParallelCoroutines
{
	private readonly MonoBehaviour owner;
	private int running;

	public ParallelCoroutines(MonoBehaviour owner)
	{
		this.owner = owner;
	}

	public void StartSubtask(IEnumerator task)
	{
		running++;
		owner.StartCoroutine(RunSubtask(task));
	}

	public IEnumerator WaitForAll()
	{
		while (running > 0)
		{
			yield return null;
		}
	}

	private IEnumerator RunSubtask(IEnumerator task)
	{
		yield return owner.StartCoroutine(task);
		running--;
	}
}
