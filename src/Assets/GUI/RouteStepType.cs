// What waits on a step of a route (daRouteInfo.getStepType).
public enum RouteStepType
{
	/// <summary>
	/// None is 0, so a default value means nothing waits, and TargetIcon then uses icon 01.
	/// </summary>
	None = 0,
	Battle,
	Treasure,
}
