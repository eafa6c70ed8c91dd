using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents a route from one square to another.
/// </summary>
public class Route
{
	/// <summary>
	/// Represents one step of a route (walk, lift up, lift down, door).
	/// </summary>
	public struct RouteStep
	{
		public TileSquare from;
		public TileSquare to;
		public RouteStepType type;
		public Lift lift; // only if type == RouteStepType.Lift
	}

	/// <summary>
	/// Type of step in a route.
	/// </summary>
	public enum RouteStepType
	{
		Walk = 0,
		Lift = 1,
		Door = 2
	}

	private Level level;
	private TileSquare from;
	private TileSquare to;
	private bool walkingOnly;
	private Dictionary<TileSquare, Lift> reachableViaLift;
	private Dictionary<TileSquare, List<RouteStep>> possibleSteps;
	private Dictionary<TileSquare, RouteStep> stepToReachSquare;

	/// <summary>
	/// Initializes a new instance of the <see cref="Route"/> class.
	/// </summary>
	/// <param name="level">Level.</param>
	/// <param name="from">Source square.</param>
	/// <param name="to">Target square.</param>
	/// <param name="walkingOnly">If set to <c>true</c> walking only.</param>
	public Route(Level level, TileSquare from, TileSquare to, bool walkingOnly)
	{
		this.level = level;
		this.from = from;
		this.to = to;
		this.walkingOnly = walkingOnly;
	}

	/// <summary>
	/// Calculates the route.
	/// </summary>
	public List<RouteStep> Calculate()
	{
		CalculateLiftTiles();
		CalculateAllPossibleSteps();
		// Order matters: the lift squares must exist before the step building reads them, and all
		// steps must exist before the search runs.
		CalculatePreviousTiles();

		if (!stepToReachSquare.ContainsKey(to))
		{
			to = ClosestReachable(to);
			if (to == null) return null;
		}

		List<RouteStep> r = new List<RouteStep>();
		TileSquare p = to;
		// The start square is never a key in stepToReachSquare, so this walk back always ends
		// there. When to equals from, the result is an empty list.
		while (p != from)
		{
			RouteStep step = stepToReachSquare[p];
			// Steps are found from the target backwards, so each one is put in front to give
			// start-to-target order.
			r.Insert(0, step);
			p = step.from;
		}

		return r;
	}

	/// <summary>
	/// Fills reachableViaLift dictionary.
	/// </summary>
	private void CalculateLiftTiles()
	{
		reachableViaLift = new Dictionary<TileSquare, Lift>();

		// go up and down for each lift until there are no more squares that are reachable via that lift
		foreach (Lift lift in level.Lifts)
		{
			// Add throws if a square is already claimed, so lift columns must not overlap.
			reachableViaLift.Add(lift.InSquare, lift);
			int x = lift.InSquare.GridX();
			int y = lift.InSquare.GridY();

			// down
			y = lift.InSquare.GridY();
			while (y >= 0)
			{
				TileSquare t = level.TileSystem.TileSquareAt(x, y);
				if (t == null) break;
				// A move needs both the floor of this square and the ceiling of the next to be
				// open. Stairs end the shaft.
				if (t.SolidEdges.bottom) break; // that's it, no more tiles here
				y--; // move down one square
				t = level.TileSystem.TileSquareAt(x, y);
				if (t == null) break; // out of bounds
				if (t.SolidEdges.top) break; // would be blocked by solid edge
				if (t.Stairs != TileSquare.StairsDirection.None) break; // stairs aren't climbable via lift
				reachableViaLift.Add(t, lift);
			}

			// up
			y = lift.InSquare.GridY();
			while (y < level.TileSystem.Rows)
			{
				TileSquare t = level.TileSystem.TileSquareAt(x, y);
				if (t == null) break;
				if (t.SolidEdges.top) break; // that's it, no more tiles here
				y++; // move up one square
				t = level.TileSystem.TileSquareAt(x, y);
				if (t == null) break; // out of bounds
				if (t.SolidEdges.bottom) break; // would be blocked by solid edge
				if (t.Stairs != TileSquare.StairsDirection.None) break; // stairs aren't climbable via lift
				reachableViaLift.Add(t, lift);
			}
		}
	}

	/// <summary>
	/// Fills possibleSteps dictionary and adds for each square which steps you can take to get there.
	/// </summary>
	private void CalculateAllPossibleSteps()
	{
		possibleSteps = new Dictionary<TileSquare, List<RouteStep>>();
		foreach (TileSquare s in level.TileSystem.AllSquares)
		{
			// Every square gets an empty list first, so the indexing in AddPossibleStepAndReverse
			// finds an entry for both ends.
			possibleSteps.Add(s, new List<RouteStep>());
		}

		foreach (TileSquare s in level.TileSystem.AllSquares)
		{
			AddWalkingForwardFromSquare(s);
			if (!walkingOnly) AddClimbingViaLift(s);
		}

		if (!walkingOnly) AddTravellingThroughDoor();
	}

	/// <summary>
	/// Called by <see cref="CalculateAllPossibleSteps"/> to determine the steps for this square.
	/// </summary>
	/// <param name='s'>Square to check.</param>
	private void AddWalkingForwardFromSquare(TileSquare s)
	{
		// ignore if the square has no floor and no stairs and isn't a lift square
		if (walkingOnly)
		{
			if (!s.SolidEdges.bottom && s.Stairs == TileSquare.StairsDirection.None) return;
		}
		else
		{
			if (!s.SolidEdges.bottom && s.Stairs == TileSquare.StairsDirection.None && !reachableViaLift.ContainsKey(s)) return;
		}

		// ignore if right blocked, unless on up stairs
		if (s.Stairs != TileSquare.StairsDirection.Up)
		{
			if (s.SolidEdges.right) return;
		}

		// on up stairs, step out from the square above
		int y = s.GridY();
		// On up stairs the walker leaves from the row above, so the square to the right is looked
		// up one row higher.
		if (s.Stairs == TileSquare.StairsDirection.Up)
		{
			TileSquare above = level.TileSystem.TileSquareAt(s.GridX(), s.GridY() + 1);
			if (above == null) return;
			if (above.SolidEdges.bottom) return;
			if (above.SolidEdges.right) return;
			y++;
		}

		// get square to the right
		TileSquare r = level.TileSystem.TileSquareAt(s.GridX() + 1, y);
		if (r == null) return;

		// ignore if square to the right blocked on left side
		if (r.SolidEdges.left) return;

		// add step to the right if floor, stairs up or lift
		if (r.Stairs == TileSquare.StairsDirection.Up || (r.Stairs == TileSquare.StairsDirection.None && r.SolidEdges.bottom || !walkingOnly && reachableViaLift.ContainsKey(r)))
		{
			AddPossibleStepAndReverse(new RouteStep()
			{
				from = s,
				to = r,
				type = RouteStepType.Walk
			});
		}

		// With no floor to the right, the only way on is down stairs one row lower.
		if (!r.SolidEdges.bottom)
		{
			// get square to the bottom right
			TileSquare br = level.TileSystem.TileSquareAt(s.GridX() + 1, y - 1);
			if (br == null) return;
			if (br.Stairs == TileSquare.StairsDirection.Down)
			{
				AddPossibleStepAndReverse(new RouteStep()
				{
					from = s,
					to = br,
					type = RouteStepType.Walk
				});
			}
		}
	}

	private void AddClimbingViaLift(TileSquare s)
	{
		if (!reachableViaLift.ContainsKey(s)) return;
		TileSquare above = level.TileSystem.TileSquareAt(s.GridX(), s.GridY() + 1);
		if (above == null) return;
		// Only the upward lift step is added here; the downward one comes from the reverse.
		if (above.SolidEdges.bottom || s.SolidEdges.top) return;

		AddPossibleStepAndReverse(new RouteStep()
		{
			from = s,
			to = above,
			type = RouteStepType.Lift,
			lift = reachableViaLift[s]
		});
	}

	private void AddTravellingThroughDoor()
	{
		List<Tile> doorTiles = level.TileSystem.FindDoorTiles();
		// Doors link only when exactly two door tiles exist, and only through their first squares.
		if (doorTiles.Count != 2) return;

		AddPossibleStepAndReverse(new RouteStep()
		{
			from = doorTiles[0].Squares[0],
			to = doorTiles[1].Squares[0],
			type = RouteStepType.Door
		});
	}

	private void AddPossibleStepAndReverse(RouteStep step)
	{
		// A gate-blocked powerline on either end drops the step both ways.
		if (step.from.Tile.Powerline != null && step.from.Tile.Powerline.IsBlockedByGate) return;
		if (step.to.Tile.Powerline != null && step.to.Tile.Powerline.IsBlockedByGate) return;

		// Every step is stored in both directions, so the step builders only need to add rightward
		// and upward moves.
		possibleSteps[step.from].Add(step);
		possibleSteps[step.to].Add(new RouteStep()
		{
			from = step.to,
			to = step.from,
			type = step.type,
			lift = step.lift
		});
	}

	/// <summary>
	///  Makes a tree of steps with this.from as root and adds it to stepToReachSquare in this way: final.to => final
	/// </summary>
	private void CalculatePreviousTiles()
	{
		// This is a breadth-first search, one ring of squares at a time. The first step recorded
		// for a square therefore lies on a route with the fewest steps, and later ones are
		// ignored.
		stepToReachSquare = new Dictionary<TileSquare, RouteStep>();
		List<TileSquare> todoNext = new List<TileSquare>() { from };
		List<TileSquare> todoNow = new List<TileSquare>();

		while (todoNext.Count > 0)
		{
			todoNow = todoNext;
			todoNext = new List<TileSquare>();

			foreach (TileSquare s in todoNow)
			{
				foreach (RouteStep step in possibleSteps[s])
				{
					// Keeping the start out of the map is what lets Calculate stop its walk back
					// at the start.
					if (step.to == this.from) continue;
					if (stepToReachSquare.ContainsKey(step.to)) continue;
					if (todoNext.Contains(step.to)) continue;
					stepToReachSquare.Add(step.to, step);
					todoNext.Add(step.to);
				}
			}
		}
	}
	
	/// <summary>
	/// Finds the closest reachable square to the target square.
	/// </summary>
	/// <returns>The closest reachable square.</returns>
	/// <param name="target">Target.</param>
	private TileSquare ClosestReachable(TileSquare target)
	{
		TileSquare closest = from; // the start square is always reachable
		int closestDistanceSquared;
		int dx = closest.GridX() - target.GridX();
		int dy = closest.GridY() - target.GridY();
		closestDistanceSquared = dx * dx + dy * dy;

		// A strict less-than keeps the earliest square when two are equally close. Squared
		// distance ranks the same as real distance without a square root; for example, a start at
		// (0,0) with target (3,4) gives 25.
		foreach (var r in stepToReachSquare)
		{
			TileSquare t = r.Key; // related tile
			if (closest == null) closest = t;
			else
			{
				dx = t.GridX() - target.GridX();
				dy = t.GridY() - target.GridY();
				int distanceSquared = dx * dx + dy * dy;
				if (distanceSquared < closestDistanceSquared)
				{
					closestDistanceSquared = distanceSquared;
					closest = t;
				}
			}
		}

		return closest;
	}
}
