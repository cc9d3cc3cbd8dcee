/// <summary>
/// A tutorial step written as a coroutine returning an IEnumerator.
/// </summary>
public delegate System.Collections.IEnumerator TutorialStep();
