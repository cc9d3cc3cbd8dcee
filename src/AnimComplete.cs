/// <summary>
/// Callback that takes one bool, complete, and returns nothing.
/// </summary>
public delegate void AnimComplete(bool complete);
