using System.Collections;

/// <summary>
/// Lets a coroutine wait for a callback: coroutine() finishes once callback() has been called,
/// also when the call came before the coroutine started.
/// </summary>
public class CoroutineCallback {
	bool called;

	public void callback() {
		called = true;
	}

	public IEnumerator coroutine() {
		while (!called)
			yield return null;
	}
}
