/*
 * An active object that also reports a priority through a double value.
 */
namespace fess
{
	interface IAI : IActive
	{
		double Priority { get; }
	}
}
