// Stand-in for EventHitBuilder (Google Analytics plugin for Unity): holds an event's fields; nothing is sent.
public class EventHitBuilder
{
	string m_Category = string.Empty;
	string m_Action = string.Empty;
	string m_Label = string.Empty;
	long m_Value;

	public EventHitBuilder SetEventCategory(string eventCategory) { m_Category = eventCategory; return this; }
	public EventHitBuilder SetEventAction(string eventAction) { m_Action = eventAction; return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { m_Label = eventLabel; return this; }
	public EventHitBuilder SetEventValue(long eventValue) { m_Value = eventValue; return this; }
}
