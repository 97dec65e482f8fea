/*
 * Movement and combat AI for characters. GotoAI walks its character toward a point on each Update,
 * moving between resting near the target, walking, and exploring sideways when a straight move is
 * blocked. FollowAI reuses that walk but refreshes the goal from another character's position
 * before every step. MeleeAI wraps a FollowAI: it keeps picking a live target from the map, lets
 * the follower close in, then calls MeleeAttack on each update while the target is in reach.
 */
using System;
using Microsoft.Xna.Framework;
using fess.Graphics;
using fess.Maps;
using fess.RPG;

namespace fess
{
	internal class GotoAI : IAI
	{
		/// <summary>
		/// NearTarget is the enum default, so a new GotoAI starts there and only begins walking
		/// once the target is more than farDist away.
		/// </summary>
		internal enum State
		{
			NearTarget, Going, Unblocking
		}

		ActionCharacter me;
		State currentState;
		Vector2 blockedPoint = Vector2.Zero, exploreDir = Vector2.Zero;
		internal Vector2 targetPos, targetDir;

		public bool stop = false;

		/// <summary>
		/// The two thresholds give hysteresis: walking stops below closeDist and resumes only above
		/// farDist, so a character at the edge does not flip state every frame.
		/// </summary>
		float closeDist=0.1f, farDist=0.5f;

		public GotoAI(ActionCharacter me, Vector2 target, Vector2 targetDir)
		{
			this.me = me;
			targetPos = target;
			this.targetDir = targetDir;
		}

		#region IAI Members

		/// <summary>
		/// Moves the character and performs other AI actions.
		/// </summary>
		/// <param name="time">The game's time.</param>
		/// <returns>
		/// True if the AI is working, false if it has finished and cannot be updated anymore.
		/// </returns>
		public virtual bool Update(TimeSpan time)
		{
			if (me.Dead || stop)
				return false;
			Vector2 moveDir = targetPos - me.Character.Position;
			float dist = moveDir.Length();
			switch (currentState)
			{
				case State.NearTarget:
					if (dist > farDist) currentState = State.Going;
					break;
				case State.Going:
					if (dist < closeDist)
					{
						currentState = State.NearTarget;
						// targetDir is treated as a point to face, not as a direction: the facing
						// vector runs from the character to that point.
						me.Character.Direction = targetDir - me.Character.Position;
					}
					else
					{
						// Step length is speed times the game's elapsed milliseconds, e.g. 0.09 ×
						// 16 ms = 1.44 pixels, and LimitLength is applied to moveDir with that
						// length.
						float numPixels = (float)me.Speed * (float)Map.game.elapsedTime.TotalMilliseconds;
						if (!me.Shift(Misc.LimitLength(moveDir, numPixels)))
						{ //blocked
						    // An axis-aligned move has no second component to slide along, so the
						    // AI starts exploring along the perpendicular axis with length 100 and
						    // a random sign, e.g. moveDir (0, -40) gives (±100, 0).
						    if (moveDir.X == 0 || moveDir.Y == 0)
						    { // we can't do anything here. Starting to explore...
								currentState = State.Unblocking;
						        blockedPoint = me.Character.Position;
						        exploreDir = (moveDir.X == 0 ? Vector2.UnitX : Vector2.UnitY) * 100 *
						                     (Misc.Rand.Next(2) == 0 ? 1 : -1);
						    }
						    else
						    { // try to slide over the obstacle
								// The vertical part of the move is tried first, and the horizontal
								// part only if that also fails.
								Vector2 yMove = new Vector2(0, moveDir.Y);
						        if (!me.Shift(Misc.LimitLength(yMove, numPixels)))
						        {
						            yMove = new Vector2(moveDir.X, 0);
						            me.Shift(Misc.LimitLength(yMove, numPixels));
						        }
						    }
						}
					}
					break;
				case State.Unblocking:
					{
						float numPixels = (float)me.Speed *(float)Map.game.elapsedTime.TotalMilliseconds;
						Vector2 unblockedMove = Misc.LimitLength(moveDir, numPixels);
					    if (me.Shift(unblockedMove))
					        currentState = State.Going;
					    else
					    {
					        // Past 400 pixels from the point where the block began, the sideways
					        // direction is reversed.
					        if ((blockedPoint - me.Character.Position).Length() > 400) // hard to explore, change direction
					            exploreDir = -exploreDir;
					        Vector2 limitedExplore = Misc.LimitLength(exploreDir, numPixels);
					        if (!me.Shift(limitedExplore)) // moving forward and hit a wall? Change direction
					            exploreDir = -exploreDir;
					    }
					}
					break;
			}

			return true;
		}

		internal State CurrentState
		{
			get { return currentState; }
			set { currentState = value; }
		}

		internal GenericMap Map
		{
			get { return me.Map; }
		}

		#endregion

		public float FarDist
		{
			get { return farDist; }
			set { farDist = value; }
		}

		public float CloseDist
		{
			get { return closeDist; }
			set { closeDist = value; }
		}

		internal ActionCharacter Me
		{
			get
			{
				return me;
			}
			set
			{
				me = value;
			}
		}

		#region IAI Members


		public virtual double Priority
		{
			get
			{
				return 0.5;
			}
		}

		#endregion
	}

	internal class FollowAI : GotoAI
	{
		ActionCharacter target;

		public FollowAI(ActionCharacter me, ActionCharacter target)
			: base (me, target.Character.Position, target.Character.Position)
		{
			CloseDist = 30;
			FarDist = 50;
			this.target = target;
		}

		/// <summary>
		/// Goal and facing point are both set to the target's current position before the base
		/// step, so the follower faces the character it reached.
		/// </summary>
		public override bool Update(TimeSpan time)
		{
			targetPos = target.Character.Position;
			targetDir = target.Character.Position;
			return base.Update(time);
		}

		internal ActionCharacter Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}


		public override double Priority
		{
			get
			{
				return 1.0;
			}
		}
	}

	/// <summary>
	/// Attack nearest target, always.
	/// </summary>
	internal class MeleeAI : IAI
	{
		enum State
		{
			Chasing, Fighting
		}
		private State currentState;
		FollowAI follower;
		float tooFar = 35;
		public bool enemy;

		public MeleeAI(ActionCharacter me, bool enemy)
		{
			this.enemy = enemy;
			// With no target found, an enemy AI falls back to itself and a friendly one to the
			// game's fess character. For fess the follower keeps a 70–90 distance instead of
			// closing to contact.
			ActionCharacter target = me.Map.GetClosestTarget(me.Character.Position, enemy);
			if (target == null)
				target = enemy?me : me.Map.game.fess;
			follower = new FollowAI(me, target)
						{
							CloseDist = me.Radius + target.Radius + 5f,
							FarDist = tooFar,
						};
			if (target == me.Map.game.fess)
			{
				follower.CloseDist = 70;
				follower.FarDist = 90;
			}
		}

		#region IAI Members

		public bool Update(TimeSpan time)
		{
			if (follower.Me.Dead)
				return false;

			// Fallback targets (none, dead, fess or itself) are treated as temporary, so a real
			// target is searched for again on every update.
			if (follower.Target == null || follower.Target.Dead || 
				(follower.Target == follower.Map.game.fess) || (follower.Target == follower.Me))
			{
				follower.Target = follower.Map.GetClosestTarget(follower.Me.Character.Position, enemy);
				if (follower.Target == null)
				{
					// With still no target, the AI follows the fallback at 70–90 and skips combat.
					// A self target has distance zero, so the follower stays in place.
					follower.Target = enemy ? follower.Me : follower.Map.game.fess;
					follower.CloseDist = 70;
					follower.FarDist = 90;
					follower.Update(time);
					return true;
				}
			}

			// Reach is both radii plus 5, e.g. radii 10 and 12 give 27. It is set again on each
			// update because the fallback branch may have changed it.
			follower.CloseDist = follower.Me.Radius + follower.Target.Radius + 5f;
			follower.FarDist = tooFar;

			switch (currentState)
			{
				case State.Chasing:
					follower.Update(time);
					// The follower starts in NearTarget, so a target already within 35 makes the
					// first update switch straight to Fighting.
					if (follower.CurrentState == GotoAI.State.NearTarget)
					{
						currentState = State.Fighting;
					}
					break;
				case State.Fighting:
					if ((follower.Me.Character.Position - follower.Target.Character.Position).Length() > tooFar)
					{
						currentState = State.Chasing;
						break;
					}
					follower.Me.MeleeAttack(follower.Target);
					break;
			}
			return true;
		}

		#endregion

		#region IAI Members

		public double Priority
		{
			get { return 5; }
		}

		#endregion
	}
}
