/*
 * Something that updates with a time value and returns a bool.
 */
using System;
using Microsoft.Xna.Framework;

namespace fess
{
	interface IActive
	{
		bool Update(TimeSpan time);
	}
}
