/*
 * Dims every tile except a chosen band of rows or columns, by covering each remaining tile with a
 * copy of the child sprite "one". The box set is rebuilt for each band: existing boxes are reused
 * first, new ones are instantiated only as needed, and leftovers are destroyed. Update slides a
 * shared opacity towards 1 while showing and towards 0 after Hide, and scales the final alpha by
 * 0.4. Init must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class DarkenGuide: MonoBehaviour {
	class XY {
		public int x;
		public int y;
	}

	const float ADJUST_MASK_OPACITY_TO_LOOK_LIKE_GOOGLE = 0.4f;

	Level level;
	SpriteRenderer baseBox;
	List<SpriteRenderer> generatedBoxes;

	bool shouldShow;
	float opacity; // 0 is hidden, 1 is shown.

	public void Init() {
		level = GameObject.FindObjectOfType<Level>();
		baseBox = transform.Find("one").GetComponent<SpriteRenderer>();
		generatedBoxes = new List<SpriteRenderer> { baseBox };
	}

	public void Update() {
		if (shouldShow) {
			// Util.Slide moves the value towards its target by a step of 0.1.
			opacity = Util.Slide(opacity, 1, 0.1f);
		} else {
			opacity = Util.Slide(opacity, 0, 0.1f);
		}
		foreach (var go in generatedBoxes) {
			go.color = new Color(1, 1, 1, opacity * ADJUST_MASK_OPACITY_TO_LOOK_LIKE_GOOGLE);
		}
	}

	/// <summary>
	/// Clears rows bottomY through topY, inclusive, across every column, so that band stays
	/// uncovered.
	/// </summary>
	public void ShowHorizontal(int bottomY, int topY) {
		var pattern = GetTilePattern();
		for (int x = 0; x < pattern.GetLength(0); x++) {
			for (int y = bottomY; y <= topY; y++) {
				pattern[x, y] = false;
			}
		}
		shouldShow = true;
		ShowWithPattern(pattern);
	}

	public void ShowVertical(int leftX, int rightX) {
		var pattern = GetTilePattern();
		for (int x = leftX; x <= rightX; x++) {
			for (int y = 0; y < pattern.GetLength(1); y++) {
				pattern[x, y] = false;
			}
		}
		shouldShow = true;
		ShowWithPattern(pattern);
	}

	bool[,] GetTilePattern() {
		var pattern = new bool[level.TileSystem.Columns, level.TileSystem.Rows];
		for (int x = 0; x < pattern.GetLength(0); x++) {
			for (int y = 0; y < pattern.GetLength(1); y++) {
				var tile = level.TileSystem.TileAt(x, y);
				// A cell is covered when it is a valid location or holds a non-roof tile.
				pattern[x, y] = level.TileSystem.IsValidLocation(x, y) || (tile != null && !tile.IsRoof);
			}
		}
		return pattern;
	}

	void ShowWithPattern(bool[,] pattern) {
		var candidates = new List<SpriteRenderer>(generatedBoxes);
		var newBoxList = new List<SpriteRenderer>();
		// Each DrawBox clears the cell it fills, so the loop ends after placing one box per
		// covered cell.
		while (true) {
			var xy = NextBoxToDraw(pattern);
			if (xy != null) {
				DrawBox(pattern, xy.x, xy.y, candidates, newBoxList);
			} else {
				break;
			}
		}
		// No more boxes to draw. Destroy leftovers
		foreach (var unused in candidates) {
			Destroy(unused.gameObject);
		}
		generatedBoxes = newBoxList;
	}

	XY NextBoxToDraw(bool[,] pattern) {
		// Scans column by column, from bottom to top, and returns the first cell still marked, or
		// null when none remain.
		for (int x = 0; x < pattern.GetLength(0); x++) {
			for (int y = 0; y < pattern.GetLength(1); y++) {
				if (pattern[x, y]) {
					return new XY { x = x, y = y };
				}
			}
		}
		return null;
	}

	void DrawBox(bool[,] pattern, int x, int y, List<SpriteRenderer> candidates, List<SpriteRenderer> newBoxList) {
		pattern[x, y] = false;
		SpriteRenderer box;
		if (candidates.Count == 0) {
			var go = Instantiate(baseBox.gameObject);
			go.transform.parent = transform;
			box = go.GetComponent<SpriteRenderer>();
		} else {
			box = candidates[0];
			candidates.RemoveAt(0);
		}
		newBoxList.Add(box);
		box.enabled = true;
		// Centres the box on its tile cell.
		box.transform.position = new Vector3(x + 0.5f, y + 0.5f, 0);
	}

	public void Hide() {
		shouldShow = false;
	}
}
