/// <summary>
/// Handler for a GUI widget's event, given the target and an event-type string.
/// </summary>
public delegate void GUIEventHandler(GUIEventTarget target, string eventType);
