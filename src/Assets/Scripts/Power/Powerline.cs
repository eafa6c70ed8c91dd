/*
 * Models one powerline tile. The constructor maps a type string to the sides the tile connects at
 * angle 0 and flags power sources and gates, and UpdateDirections turns those sides by the tile's
 * angle. Advance refreshes the sides of rotatable tiles and, for gates, re-runs UpdateOpen.
 * UpdateOpen walks from the gate through neighbouring powerlines, entering each one and leaving by
 * its remaining side, and opens the gate if the walk reaches a source or the dog stands on the
 * gate tile.
 */
using UnityEngine;

/// <summary>
/// Represents a single powerline tile.
/// </summary>
public class Powerline
{
	private Level level;
	private Tile tile;
	private Directions directions;
	/// <summary>
	/// Sides at angle 0 from the type string; directions holds the rotated copy that neighbouring
	/// powerlines read during a gate's walk.
	/// </summary>
	private Directions directionsBeforeRotation;
	private bool source;
	private bool gate;
	private bool gateOpen;

	public Powerline(Level level, Tile tile, string type)
	{
		this.level = level;
		this.tile = tile;

		// An unlisted type keeps no sides and sets neither flag; the "free" variants share sides
		// with the plain ones.
		directionsBeforeRotation = Directions.None;
		switch (type)
		{
			case "powerTB":
			case "freePowerTB":
				directionsBeforeRotation.bottom = true;
				directionsBeforeRotation.top = true;
				break;
			case "powerRB":
			case "freePowerRB":
				directionsBeforeRotation.right = true;
				directionsBeforeRotation.bottom = true;
				break;
			case "powerRL":
			case "freePowerRL":
				directionsBeforeRotation.right = true;
				directionsBeforeRotation.left = true;
				break;
			case "powerTR":
			case "freePowerTR":
				directionsBeforeRotation.right = true;
				directionsBeforeRotation.top = true;
				break;
			case "powerTL":
			case "freePowerTL":
				directionsBeforeRotation.left = true;
				directionsBeforeRotation.top = true;
				break;
			case "powerBL":
			case "freePowerBL":
				directionsBeforeRotation.left = true;
				directionsBeforeRotation.bottom = true;
				break;
			case "turnPowerTB":
				directionsBeforeRotation.top = true;
				directionsBeforeRotation.bottom = true;
				break;
			case "turnPowerRB":
				directionsBeforeRotation.right = true;
				directionsBeforeRotation.bottom = true;
				break;
			case "powerSourceB":
				directionsBeforeRotation.bottom = true;
				source = true;
				break;
			case "powerSourceT":
				directionsBeforeRotation.top = true;
				source = true;
				break;
			case "gateT":
				directionsBeforeRotation.top = true;
				gate = true;
				break;
			case "gateB":
				directionsBeforeRotation.bottom = true;
				gate = true;
				break;
		}

		// Sets directions at once, so a neighbouring gate's walk sees the real sides even before
		// this tile's first Advance.
		UpdateDirections();
	}

	public Directions Directions
	{
		get { return directions; }
	}

	public bool IsPowerSource
	{
		get { return source; }
	}

	public bool IsGate
	{
		get { return gate; }
	}

	public bool IsBlockedByGate
	{
		get { return gate && !gateOpen; }
	}

	/// <summary>
	/// Tests whether the type contains "power" or "gate", ignoring case.
	/// </summary>
	/// <param name="type">Type.</param>
	public static bool TypeIsPowerRelated(string type)
	{
		// Lowercasing lets mixed-case types such as "freePowerTB" or "turnPowerRB" match "power".
		type = type.ToLowerInvariant();
		return (type.Contains("power") || type.Contains("gate"));
	}

	public void Advance()
	{
		// Only rotatable tiles are recomputed; fixed tiles keep the sides set in the constructor.
		if (tile.CanRotate) UpdateDirections();
		if (gate) UpdateOpen();
	}

	public void UpdateDirections()
	{
		// Each side takes the value of the side that rotation carries onto it. At 90 a top-right
		// tile gets top = left (false), right = top (true), bottom = right (true) and left =
		// bottom (false), so it ends up right-bottom. Other angles leave directions unchanged.
		if (tile.Angle == 0)
		{
			directions = directionsBeforeRotation;
		}
		else if (tile.Angle == 90)
		{
			directions = new Directions()
			{
				top = directionsBeforeRotation.left,
				right = directionsBeforeRotation.top,
				bottom = directionsBeforeRotation.right,
				left = directionsBeforeRotation.bottom
			};
		}
		else if (tile.Angle == 180)
		{
			directions = new Directions()
			{
				top = directionsBeforeRotation.bottom,
				right = directionsBeforeRotation.left,
				bottom = directionsBeforeRotation.top,
				left = directionsBeforeRotation.right
			};
		}
		else if (tile.Angle == 270)
		{
			directions = new Directions()
			{
				top = directionsBeforeRotation.right,
				right = directionsBeforeRotation.bottom,
				bottom = directionsBeforeRotation.left,
				left = directionsBeforeRotation.top
			};
		}
	}

	private void UpdateOpen()
	{
		bool wasGateOpen = gateOpen;

		// check for dog
		if (level.Dog.InSquare.Tile == tile)
		{
			gateOpen = true;
			return;
		}

		// otherwise go through all the powerlines
		Tile candidate = tile;
		Directions directionsIn = directions;
		gateOpen = false;
		while (candidate != null)
		{
			// move one square in the direction
			Tile previousCandidate = candidate;
			candidate = null;
			// Only the first set side is followed, checked in the order left, top, right, bottom.
			if (directionsIn.left) candidate = level.TileSystem.TileAt(previousCandidate.GridX - 1, previousCandidate.GridY);
			else if (directionsIn.top) candidate = level.TileSystem.TileAt(previousCandidate.GridX, previousCandidate.GridY + 1);
			else if (directionsIn.right) candidate = level.TileSystem.TileAt(previousCandidate.GridX + 1, previousCandidate.GridY);
			else if (directionsIn.bottom) candidate = level.TileSystem.TileAt(previousCandidate.GridX, previousCandidate.GridY - 1);

			// no powerline there -> no power
			if (candidate == null) break;

			// found a tile but it's not a powerline -> no power
			if (candidate.Powerline == null) break;

			// found a powerline tile
			// check whether we're in -> out or in -> in
			Directions checkedDirections = candidate.Powerline.Directions;
			// The candidate must have the side facing back toward the previous tile, or the line
			// is broken and the walk stops. Clearing that side leaves its exit. Moving right into
			// a right-left tile clears left, so the walk continues right.
			if (directionsIn.right) // somewhere -> right of candidate
			{
				if (!checkedDirections.left) break;
				checkedDirections.left = false;
			}
			else if (directionsIn.left)
			{
				if (!checkedDirections.right) break;
				checkedDirections.right = false;
			}
			else if (directionsIn.top)
			{
				if (!checkedDirections.bottom) break;
				checkedDirections.bottom = false;
			}
			else if (directionsIn.bottom)
			{
				if (!checkedDirections.top) break;
				checkedDirections.top = false;
			}

			directionsIn = checkedDirections;

			// power source -> gate should open
			// no need to check gate state because you can't have two gates in a row
			if (candidate.Powerline.IsPowerSource)
			{
				gateOpen = true;
				break;
			}
		}

		// Sounds play only when the state changes, not on every call.
		if (gateOpen && !wasGateOpen)
		{
			Global.Audio.PlaySfx(Global.Audio.sfxSliding, 1f);
			Global.Audio.PlaySfx(Global.Audio.sfxBeep, 1f);
		}
		else if (!gateOpen && wasGateOpen)
		{
			Global.Audio.PlaySfx(Global.Audio.sfxSliding, 1f);
		}
	}
}
