/// <summary>
/// Callback that receives the CollectTweenAnim it concerns and returns nothing.
/// </summary>
public delegate void CollectTweenAnimComplete(CollectTweenAnim anim);
