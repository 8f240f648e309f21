/// <summary>
/// A limited deal offer: active when the server enabled it; triggered once the game saw its
/// condition (e.g. AP at or below _condition, a lost battle), until the deal is checked.
/// </summary>
public class LimitedDealCondition
{
	public bool		_enabled;
	public int		_condition;
	public string	key = string.Empty;

	private bool	_triggered;

	public void Init(LimitedDealData data)
	{
		Init(data.enabled, data.threshold, data.key);
	}

	public void Init(bool enabled, int condition, string dealKey)
	{
		_enabled = enabled;
		_condition = condition;
		// A null key becomes empty, so Init never leaves key null.
		key = dealKey ?? string.Empty;
		// Initialising again clears any earlier trigger.
		_triggered = false;
	}

	public bool IsActive()
	{
		return _enabled;
	}

	public bool IsTriggered()
	{
		// A disabled deal never reports triggered, even if UpdateCondition set the flag.
		return _enabled && _triggered;
	}

	public void UpdateCondition(bool triggered)
	{
		_triggered = triggered;
	}
}
