/*
 * Builds the puzzle's grid tiles from type strings and moves them in response to mouse drags. Make
 * turns trailing '*' marks into a starting angle and adds a sprite; Init then parses the type into
 * a movement kind, a shape and an option, and builds the tile's TileSquares with their solid
 * edges. During a drag, BeginDragging records the grab point, each Advance call slides, pushes or
 * rotates the tile on the logical grid, and EndDragging snaps the angle and drops weights. The
 * drawn position and angle trail the logical ones and are eased toward them on each Advance.
 * TileSquare is one grid cell of a tile; it rotates its edges and stairs by the tile's current
 * angle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

public class Tile : MonoBehaviour {

	// ------------------------------- Public interface

	public const int SizePx = 90;
	/// <summary>
	/// Shared by every tile, so clicks from several tiles moving at once are throttled together in
	/// PlayTileMoveSound.
	/// </summary>
	private static float lastSoundTime = 0;

	public Level Level { get {return level;} }
	public int GridX { get {return gridX;} }
	public int GridY { get {return gridY;} }
	public int Angle { get {return actualAngle;} }
	public TileSquare[] Squares { get {return squares;} }
	public float VisibleGridX { get {return visibleGridX;} }
	public float VisibleGridY { get {return visibleGridY;} }
	public bool CanRotate { get {return canRotate;} }
	public bool IsWeight { get {return isWeight;} }
	public bool IsStart { get {return isStart;} }
	public bool IsFinish { get {return isFinish;} }
	public Powerline Powerline { get {return powerline;} }
	public bool Dragging { get {return dragging;} }
	public bool IsDoor { get {return isDoor;} }
	public bool IsRoof { get {return isRoof;} }

	/// <summary>
	/// Each trailing '*' adds 90 degrees and is stripped before the sprite lookup, so
	/// "turnColumn**" loads the "turnColumn" sprite at angle 180.
	/// </summary>
	public static Tile Make (Level level, int gridX, int gridY, string type) {
		int angle = 0;
		while (type.EndsWith("*")) {
			type = type.Substring(0, type.Length-1);
			angle += 90;
		}
		GameObject obj = new GameObject();
		obj.name = "Tile (" + gridX + ", " + gridY + ")";
		Sprite sprite = Global.Sprites.tiles.GetSprite(type);
		SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
		renderer.sprite = sprite;
		renderer.sortingLayerName = "Tiles";
		Tile tile = obj.AddComponent<Tile>();
		tile.Init(level, gridX, gridY, type, angle);
		return tile;
	}

	/// <summary>
	/// Logical and visible values start out equal, so a new tile does not animate into place.
	/// </summary>
	private void Init (Level level, int gridX, int gridY, string type, int angle) {

		this.level = level;
		this.gridX = gridX;
		this.gridY = gridY;
		this.actualAngle = angle;

		this.visibleGridX = gridX;
		this.visibleGridY = gridY;
		this.visibleAngle = angle;
		this.UpdateTransform();

		// Whee, regex!
		var match = new Regex(@"^(free|horz|vert|turn|weight|)([A-Za-z]*)([0-9]*)$").Match(type);
		string thing = match.Groups[1].Value;
		string shape = match.Groups[2].Value;
		string option = match.Groups[3].Value;

		// Sloppy way of deciding tile size, edges, stairs, etc
		Directions all = Directions.All;
		Directions notRight = all; notRight.right = false;
		Directions notRightOrLeft = notRight; notRightOrLeft.left = false;
		Directions notTop = all; notTop.top = false;
		Directions notBottom = all; notBottom.bottom = false;
		Directions notBottomOrTop = notBottom; notBottomOrTop.top = false;
		Directions notTopOrLeft = notTop; notTopOrLeft.left = false;
		Directions notBottomOrLeft = notBottom; notBottomOrLeft.left = false;
		Directions notTopOrRight = notTop; notTopOrRight.right = false;
		Directions notBottomOrRight = notBottom; notBottomOrRight.right = false;
		// Local offsets are relative to the anchor cell at gridX, gridY. A local y of -1 is the
		// cell below, since world y grows upward (see UpdateTransform).
		switch (shape) {
			case "Column":
			case "ColumnLift":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notBottomOrTop),
				};
				break;
			case @"DropOffLeft":
			case "DropOffLeftLift":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notBottomOrRight),
				};
				break;
			case @"DropOffRight":
			case "DropOffRightLift":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notBottomOrLeft),
				};
				break;
			case @"LandingEdgeLeft":
			case "LandingEdgeLeftLift":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notTopOrRight),
				};
				break;
			case @"LandingEdgeRight":
			case "LandingEdgeRightLift":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notTopOrLeft),
				};
				break;
			case @"corridor":
			case @"Corridor":
			case @"CatWindow":
			case @"Teleporter":
			case @"gateT":
			case @"gateB":
			case @"powerSourceT":
			case @"powerSourceB":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notRightOrLeft),
				};
				break;
			case "start":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notRight),
				};
				break;
			// Option "2" opens the bottom and right edges; any other option opens the bottom and
			// left.
			case @"Slope":
				if (option=="2") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notBottomOrRight),
					};
				} else {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notBottomOrLeft),
					};
				}
				break;
			// Option "2" sets the stairs to Up and any other option sets them to Down, each with
			// the matching pair of open edges.
			case @"Stairs":
				if (option=="2") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notTopOrLeft),
					};
					this.squares[0].SetStairs(TileSquare.StairsDirection.Up);
				} else {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notTopOrRight),
					};
					this.squares[0].SetStairs(TileSquare.StairsDirection.Down);
				}
				break;
			case "ColumnTall":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notBottomOrTop),
					new TileSquare(this, 0, -1, notBottomOrTop),
				};
				break;
			case "CorridorWide":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, notRightOrLeft),
					new TileSquare(this, 1, 0, notRightOrLeft),
				};
				break;
			case "CorridorSquare":
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, all),
					new TileSquare(this, 1, 0, all),
					new TileSquare(this, 0, -1, notRightOrLeft),
					new TileSquare(this, 1, -1, notRightOrLeft),
				};
				break;
			// Each L is two stacked column squares plus one square that is solid on every side;
			// the option picks which corner holds that square.
			case "LColumn":
				if (option=="1") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notBottomOrTop),
						new TileSquare(this, 1, 0, all),
						new TileSquare(this, 0, -1, notBottomOrTop),
					};
				} else if (option=="2") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notBottomOrTop),
						new TileSquare(this, 0, -1, notBottomOrTop),
						new TileSquare(this, 1, -1, all),
					};
				} else if (option=="3") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 1, 0, notBottomOrTop),
						new TileSquare(this, 0, -1, all),
						new TileSquare(this, 1, -1, notBottomOrTop),
					};
				} else if (option=="4") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 1, 0, notBottomOrTop),
						new TileSquare(this, 1, -1, notBottomOrTop),
						new TileSquare(this, 0, 0, all),
					};
				}
				break;
			// Two open-sided corridor squares in a row plus one square that is solid on every
			// side; the option picks the row and the corner.
			case "LCorridor":
				if (option=="1") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, -1, notRightOrLeft),
						new TileSquare(this, 1, -1, notRightOrLeft),
						new TileSquare(this, 1, 0, all),
					};
				} else if (option=="2") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, -1, notRightOrLeft),
						new TileSquare(this, 1, -1, notRightOrLeft),
						new TileSquare(this, 0, 0, all),
					};
				} else if (option=="3") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notRightOrLeft),
						new TileSquare(this, 1, 0, notRightOrLeft),
						new TileSquare(this, 0, -1, all),
					};
				} else if (option=="4") {
					this.squares = new TileSquare[] {
						new TileSquare(this, 0, 0, notRightOrLeft),
						new TileSquare(this, 1, 0, notRightOrLeft),
						new TileSquare(this, 1, -1, all),
					};
				}
				break;
			default:
				this.squares = new TileSquare[] {
					new TileSquare(this, 0, 0, all),
				};
				break;
		}
		// This must run after squares is assigned, because the extents drive the TargetBox and
		// DarkenGuide in BeginDragging.
		this.CalculateTileExtents();

		// Extract secondary values
		this.isStart = type == "start";
		this.isFinish = type == "Corridor2";
		// Weight tiles slide on both axes like free tiles, and they also fall on their own through
		// DropWeight.
		this.canSlideHorizontally = thing=="free" || thing == "weight" || thing == "horz";
		this.canSlideVertically = thing=="free" || thing == "weight" || thing == "vert";
		this.canRotate = thing == "turn";
		this.isWeight = thing == "weight";
		if (Powerline.TypeIsPowerRelated(type)) {
			this.powerline = new Powerline(level, this, type);
		}

		// The lift, cat and gate objects are attached to the first square only; for these shapes
		// that is the tile's one square.
		if (type.Contains("Lift")) {
			GameObject liftObj = (GameObject) GameObject.Instantiate(Resources.Load("Lift"));
			Lift lift = liftObj.GetComponent<Lift>();
			lift.Init(level, this.squares[0]);
		}

		if (shape == "CatWindow") {
			GameObject catObj = (GameObject) GameObject.Instantiate(Resources.Load("Cat"));
			Cat cat = catObj.GetComponent<Cat>();
			cat.Init(level, this.squares[0]);
		}

		if (shape == "Teleporter") {
			this.isDoor = true;
		}

		// This runs after the powerline is built, because IsGate is read from it.
		if (this.powerline != null && this.powerline.IsGate) {
			GameObject gateObj = (GameObject) GameObject.Instantiate(Resources.Load("Gate/Gate"));
			Gate gate = gateObj.GetComponent<Gate>();
			gate.Init(this);
		}

		if (type.Contains("roof")) {
			this.isRoof = true;
		}
	}

	public override string ToString () {
		return "Tile (" + gridX + ", " + gridY + ")";
	}

	/// <summary>
	/// Starting every extent at 0 keeps the anchor cell inside the bounds even when no square sits
	/// there. For LCorridor option 1, with squares at (0,-1), (1,-1) and (1,0), the bounds are x
	/// 0..1 and y -1..0.
	/// </summary>
	private void CalculateTileExtents () {
		this.minLocalX = 0;
		this.maxLocalX = 0;
		this.minLocalY = 0;
		this.maxLocalY = 0;
		foreach (TileSquare square in this.squares) {
			if (square.LocalX < this.minLocalX) this.minLocalX = square.LocalX;
			if (square.LocalX > this.maxLocalX) this.maxLocalX = square.LocalX;
			if (square.LocalY < this.minLocalY) this.minLocalY = square.LocalY;
			if (square.LocalY > this.maxLocalY) this.maxLocalY = square.LocalY;
		}
	}

	public bool CanChangeInAnyWay () {
		return this.canSlideHorizontally || this.canSlideVertically || this.canRotate;
	}

	/// <summary>
	/// dragGridX/Y is the offset of the grabbed cell from the anchor, so the tile keeps the same
	/// cell under the cursor. Grabbing a tile at (3,5) with the mouse at (4.2, 5.7) gives an offset
	/// of (1, 0).
	/// </summary>
	public void BeginDragging () {
		this.dragging = true;
		this.rotateStartAngle = this.actualAngle;
		this.isFallingWeight = false;

		Vector3 mouseWP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		this.rotateStartMouseOffset = new Vector2(mouseWP.x - this.transform.position.x, mouseWP.y - this.transform.position.y);
		this.dragGridX = Mathf.FloorToInt(mouseWP.x) - this.gridX;
		this.dragGridY = Mathf.FloorToInt(mouseWP.y) - this.gridY;

		this.level.TargetBox.Show(this.gridX, this.gridY, this.minLocalX, this.maxLocalX, this.minLocalY, this.maxLocalY,
			this.canSlideHorizontally, this.canSlideVertically, this.canRotate);

		// The darkened guide appears only when the tile moves along exactly one axis.
		if (this.canSlideHorizontally && !this.canSlideVertically) {
			this.level.DarkenGuide.ShowHorizontal(this.gridY + this.minLocalY, this.gridY + this.maxLocalY);
		} else if (!this.canSlideHorizontally && this.canSlideVertically) {
			this.level.DarkenGuide.ShowVertical(this.gridX + this.minLocalX, this.gridX + this.maxLocalX);
		}
	}

	/// <summary>
	/// Snaps to the nearest quarter turn and wraps the result into 0..359. For example, 130 gives
	/// 90, and -50 becomes -90, then 270.
	/// </summary>
	public void EndDragging () {
		this.dragging = false;
		if (this.canRotate) {
			this.actualAngle = Mathf.RoundToInt(this.actualAngle / 90f) * 90;
			while (this.actualAngle < 0) {
				this.actualAngle += 360;
			}
			while (this.actualAngle >= 360) {
				this.actualAngle -= 360;
			}

			// A half turn counts as two moves and any other change as one, so 0 to 270 costs 1.
			// DropWeightTiles runs after every drag, not only after rotations.
			if (Mathf.Abs(Mathf.RoundToInt(this.actualAngle - this.rotateStartAngle)) == 180) {
				level.IncrementMoveCounter(2);
			} else if (this.actualAngle != this.rotateStartAngle) {
				level.IncrementMoveCounter(1);
			}
			this.level.ForceRecheck();
		}
		this.level.TileSystem.DropWeightTiles();
		this.level.TargetBox.Hide();
		this.level.DarkenGuide.Hide();
	}

	public void CancelWeightSfx() {
		isFallingWeight = false;
	}

	/// <summary>
	/// Falls one cell at a time until TryMoveBy fails, pushing any tiles below that can slide
	/// vertically. It returns false only if the first step fails. visibleGridY is left behind, so
	/// the fall is animated over the full distance and isFallingWeight lets Advance play the
	/// landing sound.
	/// </summary>
	public bool DropWeight () {
		if (!this.isWeight) return false;
		if (!this.level.ShouldAllowManipulationOfTile(this)) return false;

		var move = this.TryMoveBy(0, -1);
		if (move == null) {
			return false;
		}
		while (move != null) {
			this.CommitMove((ValidMove) move);
			this.level.TileSystem.NotifyTilesHaveMoved();
			this.isFallingWeight = true;
			move = this.TryMoveBy(0, -1);
		}
		this.level.ForceRecheck();
		this.UpdateTransform();
		return true;
	}

	/// <summary>
	/// Horizontal moves are tried first, and at most one cell per axis per call. Vertical moves are
	/// tried only when no horizontal move was committed. Rotation is reached only when no vertical
	/// move is requested.
	/// </summary>
	public void Advance () {
		if (this.dragging) {
			Vector3 mouseWP = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			int target_gridX = Mathf.FloorToInt(mouseWP.x) - this.dragGridX;
			int target_gridY = Mathf.FloorToInt(mouseWP.y) - this.dragGridY;

			// See if a move or rotation is called for, or weight drop
			ValidMove? move = null;
			if (this.canSlideHorizontally && target_gridX < this.gridX) {
				move = this.TryMoveBy(-1, 0);
				if (move != null) {
					this.CommitMove((ValidMove) move);
					this.level.TileSystem.NotifyTilesHaveMoved();
					this.level.ForceRecheck();
					this.UpdateTransform();
					this.PlayTileMoveSound();
				}
			} else if (this.canSlideHorizontally && target_gridX > this.gridX) {
				move = this.TryMoveBy(1, 0);
				if (move != null) {
					this.CommitMove((ValidMove) move);
					this.level.TileSystem.NotifyTilesHaveMoved();
					this.level.ForceRecheck();
					this.UpdateTransform();
					this.PlayTileMoveSound();
				}
			}
			if (move == null) {
				if (this.canSlideVertically && target_gridY < this.gridY) {
					move = this.TryMoveBy(0, -1);
					if (move != null) {
						this.CommitMove((ValidMove) move);
						this.level.TileSystem.NotifyTilesHaveMoved();
						this.level.ForceRecheck();
						this.UpdateTransform();
						this.PlayTileMoveSound();
					}
				} else if (this.canSlideVertically && target_gridY > this.gridY) {
					move = this.TryMoveBy(0, 1);
					if (move != null) {
						this.CommitMove((ValidMove) move);
						this.level.TileSystem.NotifyTilesHaveMoved();
						this.level.ForceRecheck();
						this.UpdateTransform();
						this.PlayTileMoveSound();
					}
				} else if (this.canRotate) {
	                // The tile angle is the start angle minus the mouse's sweep around the tile
	                // centre, because the tile angle turns clockwise (see UpdateTransform). From
	                // 0, a 90-degree counterclockwise sweep gives -90, then 270. The angle stays
	                // unsnapped until EndDragging.
	                Vector2 rotateMouseOffset = new Vector2(mouseWP.x - this.transform.position.x, mouseWP.y - this.transform.position.y);
	                float baseAngle = Mathf.Atan2(this.rotateStartMouseOffset.y, this.rotateStartMouseOffset.x) * 180f / Mathf.PI;
	                float mouseAngle = Mathf.Atan2(rotateMouseOffset.y, rotateMouseOffset.x) * 180f / Mathf.PI;
	                int rotateAngleOffset = Mathf.RoundToInt(mouseAngle - baseAngle);

					this.actualAngle = this.rotateStartAngle - rotateAngleOffset;
					while (this.actualAngle < 0) {
						this.actualAngle += 360;
					}
					while (this.actualAngle >= 360) {
						this.actualAngle -= 360;
					}
					this.level.TileSystem.NotifyTilesHaveMoved();
					this.level.ForceRecheck();
					this.UpdateTransform();
				}
			}
		}

		// Slide the visible coordinates to the actual coordinates
		if (this.visibleGridX != this.gridX || this.visibleGridY != this.gridY || this.visibleAngle != this.actualAngle) {
			this.visibleGridX = Util.Slide(this.visibleGridX, this.gridX, 0.3f);
			this.visibleGridY = Util.Slide(this.visibleGridY, this.gridY, 0.3f);
			float deltaAngle = this.actualAngle - this.visibleAngle;
			while (deltaAngle <= 180f) {
				deltaAngle += 360f;
			}
			while (deltaAngle > 180f) {
				deltaAngle -= 360f;
			}
			if (Mathf.Abs(deltaAngle) < 10f) {
				this.visibleAngle = this.actualAngle;
			} else {
				this.visibleAngle += deltaAngle > 0f ? 10 : -10;
			}

			this.UpdateTransform();
			// While a tile is animating it is drawn on the upper sorting layer so that it draws
			// above settled tiles.
			this.GetComponent<SpriteRenderer>().sortingLayerName = "Tiles Upper Layer";
			this.onUpperLayer = true;

			// Clearing the flag on every tile when a falling weight lands keeps the drop sound to
			// one play.
			if (isFallingWeight && this.visibleGridY == this.gridY) {
				foreach (var tile in level.TileSystem.AllTiles) {
					tile.CancelWeightSfx();
				}
				Global.Audio.PlaySfx(Global.Audio.sfxWeightDrop, 1f);
			}

		}
		// Otherwise move tile to normal z-placement
		else if (this.onUpperLayer && !this.dragging) {
			this.onUpperLayer = false;
			this.GetComponent<SpriteRenderer>().sortingLayerName = "Tiles";
		}
	}

	public void AdvancePower () {
		if (this.powerline != null) {
			this.powerline.Advance();
		}
	}

	// ------------------------------- Private details

	struct ValidMove {
		public int dx, dy;
		public List<Tile> tilesToMove;
	}

	/// <summary>
	/// gridX/gridY and actualAngle are the logical state used by the rules; the visible* fields are
	/// only the animated drawing state that chases them.
	/// </summary>
	private int gridX, gridY;
	private int actualAngle;
	private TileSquare[] squares;
	private int minLocalX, maxLocalX, minLocalY, maxLocalY;
	private float visibleGridX, visibleGridY, visibleAngle;
	private bool isStart, isFinish, isDoor, canSlideHorizontally, canSlideVertically, canRotate, isWeight, isRoof,
		isFallingWeight;
	private int rotateStartAngle;
	private Vector2 rotateStartMouseOffset;
	private Level level;
	private Powerline powerline;

	private bool dragging;
	private int dragGridX, dragGridY;

	private bool onUpperLayer;

	/// <summary>
	/// A breadth-first push. For each queued tile, every square's destination is looked up, and any
	/// other tile found there is added if it can slide on that axis, may be manipulated and is not
	/// being dragged. One invalid cell or one blocker fails the whole move with null. The Contains
	/// check skips cells the moving group already holds. The starting tile itself is not checked,
	/// so callers check it first.
	/// </summary>
	private ValidMove? TryMoveBy (int dx, int dy) {
		List<Tile> tilesBeingMoved = new List<Tile>();
		tilesBeingMoved.Add(this);
		List<Tile> tilesFromWhichToLookForNeighbors = new List<Tile>();
		tilesFromWhichToLookForNeighbors.Add(this);
		while (tilesFromWhichToLookForNeighbors.Count > 0) {
			Tile curTile = tilesFromWhichToLookForNeighbors[0];
			tilesFromWhichToLookForNeighbors.RemoveAt(0);
			foreach (TileSquare square in curTile.squares) {
				int gridX = square.LocalX + curTile.gridX + dx;
				int gridY = square.LocalY + curTile.gridY + dy;
				if (!this.level.TileSystem.IsValidLocation(gridX, gridY)) {
					return null;
				}
				Tile square_tile = this.level.TileSystem.TileAt(gridX, gridY);
				if (square_tile == null || tilesBeingMoved.Contains(square_tile)) {
					continue;
				}
				if (dx != 0 && !square_tile.canSlideHorizontally) {
					return null;
				}
				if (dy != 0 && !square_tile.canSlideVertically) {
					return null;
				}
				if (!this.level.ShouldAllowManipulationOfTile(square_tile)) {
					return null;
				}
				if (square_tile.Dragging) {
					return null;
				}
				tilesBeingMoved.Add(square_tile);
				tilesFromWhichToLookForNeighbors.Add(square_tile);
			}
		}
		return new ValidMove {
			dx = dx,
			dy = dy,
			tilesToMove = tilesBeingMoved
		};
	}

	private void PlayTileMoveSound () {
		// Random.Range with ints excludes the upper bound, so one of three clicks is picked, at
		// most once per 0.03 seconds of fixed time.
		if (Time.fixedTime - lastSoundTime > 0.03f) {
            switch (UnityEngine.Random.Range(0, 3)) {
                case 0:
                    Global.Audio.PlaySfx(Global.Audio.sfxClick1, 1f);
                    break;
                case 1:
                    Global.Audio.PlaySfx(Global.Audio.sfxClick2, 1f);
                    break;
                case 2:
                    Global.Audio.PlaySfx(Global.Audio.sfxClick3, 1f);
                    break;
            }
			lastSoundTime = Time.fixedTime;
		}
	}

	/// <summary>
	/// Only the grid coordinates change; callers then call NotifyTilesHaveMoved. The counter rises
	/// once per tile shifted, so pushing three tiles one cell adds 3.
	/// </summary>
	private void CommitMove (ValidMove validMove) {
		foreach (Tile tile in validMove.tilesToMove) {
			tile.gridX += validMove.dx;
			tile.gridY += validMove.dy;
			this.level.IncrementMoveCounter(1);
		}
	}

	/// <summary>
	/// The +0.5 places the sprite at the centre of its cell. z moves to -0.1 while the angle is
	/// still animating. The angle is negated, so a positive tile angle turns clockwise. The target
	/// box follows the logical cell, not the animated one.
	/// </summary>
	public void UpdateTransform () {
		float z = 0f;
		if (this.visibleAngle != this.actualAngle) {
			z = -0.1f;
		}
		this.transform.position = new Vector3(this.visibleGridX + 0.5f, this.visibleGridY + 0.5f, z);
		this.transform.rotation = Quaternion.AngleAxis(-this.visibleAngle, Vector3.forward);
		if (this.dragging) {
			this.level.TargetBox.Move(this.gridX, this.gridY);
		}
	}

}

/// <summary>
/// One grid cell of a tile. It stores its edges and stairs for angle 0 and derives the rotated
/// forms from the tile's current Angle.
/// </summary>
public class TileSquare {

	private Level level;
	private Tile tile;
	private int localX, localY;
	private Directions solidEdgesBeforeRotation = Directions.All;
	private StairsDirection stairsBeforeRotation;
	private TileSquare[] accessibleSquares;

	public TileSquare (Tile tile, int localX, int localY, Directions edges) {
		this.level = tile.Level;
		this.tile = tile;
		this.localX = localX;
		this.localY = localY;
		this.solidEdgesBeforeRotation = edges;
	}

	public Tile Tile { get {return tile;} }
	public int LocalX { get {return localX;} }
	public int LocalY { get {return localY;} }

	public override string ToString () {
		return "TileSquare (" + GridX() + ", " + GridY() + ")";
	}

	public enum StairsDirection {
		None, Up, Down,
	}

	public void SetStairs (StairsDirection dir) {
		this.stairsBeforeRotation = dir;
	}

	public int GridX () {
		return this.tile.GridX + this.localX;
	}

	public int GridY () {
		return this.tile.GridY + this.localY;
	}

	public TileSystem.Location GridLocation () {
		return new TileSystem.Location {
			x = this.GridX(),
			y = this.GridY(),
		};
	}

	/// <summary>
	/// Works in pixels down from the top of a 90-pixel cell and returns 1 - y/90. A flat floor at
	/// 83 gives about 0.078. At localXUnits 0.5 (45 px), Down stairs give 38, about 0.578, so Down
	/// falls toward the right and Up rises toward it. An open bottom with no lift gives 0.
	/// </summary>
	public float LocalHeightUnits (float localXUnits) {
		int localXPx = Mathf.RoundToInt(Tile.SizePx * localXUnits);
		int localYPx = 83;
		if (this.Stairs == StairsDirection.Down) {
			localYPx = localXPx - 7;
		} else if (this.Stairs == StairsDirection.Up) {
			localYPx = 83 - localXPx;
		} else if (!this.SolidEdges.bottom && level.TileSystem.LiftAt(GridX(), GridY()) == null) { // don't go down a hole if you're pushing to go up a lift
			localYPx = Tile.SizePx;
		}
		return 1f - ((float)localYPx / Tile.SizePx);
	}

	/// <summary>
	/// Quarter turns are clockwise: at 90 the old top becomes the right edge. A Slope with solid
	/// top and right ends up solid on the right and bottom. Angles that are not 0, 90, 180 or 270
	/// count as fully solid.
	/// </summary>
	public Directions SolidEdges {
		get {
			if (this.tile.CanRotate && this.tile.Dragging) {
				// Mid-rotation angles are not quarter turns, so for that stage every edge is
				// simply treated as solid.
				return Directions.All; // so more moves are allowed when you're dragging the rotate point for this tile
			}
			int angle = this.tile.Angle;
			Directions retval = this.solidEdgesBeforeRotation;
			if (angle == 0) {
				return this.solidEdgesBeforeRotation;
			}
			if (angle == 90) {
				return new Directions {
					right = retval.top,
					top = retval.left,
					left = retval.bottom,
					bottom = retval.right,
				};
			}
			if (angle == 180) {
				return new Directions {
					right = retval.left,
					top = retval.bottom,
					left = retval.right,
					bottom = retval.top,
				};
			}
			if (angle == 270) {
				return new Directions {
					right = retval.bottom,
					top = retval.right,
					left = retval.top,
					bottom = retval.left,
				};
			}
			return Directions.All;
		}
	}

	/// <summary>
	/// Only angles 0, 90 and 270 keep a stairs direction; at 180 or any other angle the square has
	/// no stairs.
	/// </summary>
	public StairsDirection Stairs {
		get {
			if (this.tile.CanRotate && this.tile.Dragging) {
				return StairsDirection.None; // so more moves are allowed when you're dragging the rotate point for this tile
			}
			int angle = this.tile.Angle;
			if (this.stairsBeforeRotation == StairsDirection.Up && angle == 0
				|| this.stairsBeforeRotation == StairsDirection.Down && angle == 270) {
				return StairsDirection.Up;
			}
			if (this.stairsBeforeRotation == StairsDirection.Down && angle == 0
				|| this.stairsBeforeRotation == StairsDirection.Up && angle == 90) {
				return StairsDirection.Down;
			}
			return StairsDirection.None;
		}
	}

	private bool StairsContinueOnLeft () {
		StairsDirection dir = this.Stairs;
		if (dir == StairsDirection.Up) {
			TileSquare leftNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() - 1, this.GridY());
			if (leftNeighbor != null) {
				if (leftNeighbor.SolidEdges.right || leftNeighbor.SolidEdges.bottom) {
					return false;
				}
			}
			leftNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() - 1, this.GridY() - 1);
			return leftNeighbor != null && leftNeighbor.Stairs == dir;
		}
		if (dir == StairsDirection.Down) {
			TileSquare leftNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() - 1, this.GridY() + 1);
			return leftNeighbor != null && leftNeighbor.Stairs == dir;
		}
		return false;
	}

	private bool StairsContinueOnRight () {
		StairsDirection dir = this.Stairs;
		if (dir == StairsDirection.Up) {
			TileSquare rightNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() + 1, this.GridY() + 1);
			return rightNeighbor != null && rightNeighbor.Stairs == dir;
		}
		if (dir == StairsDirection.Down) {
			TileSquare rightNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() + 1, this.GridY());
			if (rightNeighbor != null) {
				if (rightNeighbor.SolidEdges.left || rightNeighbor.SolidEdges.bottom) {
					return false;
				}
			}
			rightNeighbor = this.level.TileSystem.TileSquareAt(this.GridX() + 1, this.GridY() - 1);
			return rightNeighbor != null && rightNeighbor.Stairs == dir;
		}
		return false;
	}

	/// <summary>
	/// This reads the unrotated edges; for a test of all four sides the rotation makes no
	/// difference.
	/// </summary>
	public bool SolidOnAllSides() {
		return this.solidEdgesBeforeRotation.top
			&& this.solidEdgesBeforeRotation.right
			&& this.solidEdgesBeforeRotation.bottom
			&& this.solidEdgesBeforeRotation.left;
	}
}
