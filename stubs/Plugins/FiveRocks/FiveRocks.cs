// Stand-in for the namespace FiveRocks (Tapjoy's FiveRocks SDK): the game only imports it.
namespace FiveRocks
{
	internal static class NamespacePlaceholder
	{
	}
}
