/*
 * Character that can be talked to through one Talk method.
 */
namespace fess.RPG
{
	interface ITalkingCharacter
	{
		void Talk();
	}
}
