/*
 * Builds the level's grid from an XML text resource chosen by Global.Data.levelNumber and answers
 * cell queries against it. Init decodes each run-length-encoded row into tile names, flips the
 * rows so y grows upward, creates Tile objects and inset sprites, and records which cells count as
 * valid locations. A flat squareGrid maps each cell to the TileSquare in it. NotifyTilesHaveMoved
 * rebuilds that lookup before dropping weight tiles, so it belongs after any tile move. Init has
 * to run before any query, because the lists and the grid are created there.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml;
using System;

public class TileSystem : MonoBehaviour {
  /// <summary>
  /// Used as a HashSet key; struct equality compares x and y, so two separately built locations for
  /// the same cell match.
  /// </summary>
  public struct Location {
    public int x, y;
  }

  Level level;
  int columns;
  int rows;
  /// <summary>
  /// Lowest column that has any cell other than "-" or "anchor". It stays 0 when no such column
  /// exists.
  /// </summary>
  int firstFilledColumn;
  List<Tile> allTiles;
  List<TileSquare> allSquares;
  /// <summary>
  /// Flat list of columns × rows entries indexed by x + y * columns. For example, with 8 columns,
  /// cell (3, 2) sits at index 19. A null entry means the cell is empty.
  /// </summary>
  List<TileSquare> squareGrid;
  /// <summary>
  /// Filled only during Init, so later tile moves do not change which cells are valid.
  /// </summary>
  HashSet<Location> validSquareLocations;
  Material debugMaterial;

  public int Columns {
    get { return columns; }
  }

  public int Rows {
    get { return rows; }
  }

  public int FirstFilledColumn {
    get { return firstFilledColumn; }
  }

  public IEnumerable<Tile> AllTiles {
    get { return allTiles; }
  }

  public IEnumerable<TileSquare> AllSquares {
    get { return allSquares; }
  }

  public void Init() {
    level = FindObjectOfType<Level>();

    var textAsset = (TextAsset)Resources.Load("Levels/level" + Global.Data.levelNumber);
    var doc = new XmlDocument();
    doc.LoadXml(textAsset.text);
    var levelNode = doc.FirstChild;
    // Width and height come from attributes on the document's first node and size every loop and
    // the flat grid below.
    columns = int.Parse(levelNode.Attributes["width"].Value);
    rows = int.Parse(levelNode.Attributes["height"].Value);

    var rowNodes = doc.SelectNodes("/level/row").Cast<XmlNode>();
    IEnumerable<string> rowTexts = rowNodes.Select((node) => node.InnerText);
    List<List<string>> grid = rowTexts.Select((rle) => UnpackRLE(rle)).ToList();
    // Rows appear in the file from top to bottom. After reversing, the last row in the file
    // becomes y = 0, so grid[y][x] matches world y, which rises upward.
    grid.Reverse();

    allTiles = new List<Tile>();
    allSquares = new List<TileSquare>();
    validSquareLocations = new HashSet<Location>();

    var insetContainer = new GameObject();
    insetContainer.name = "Insets";
    insetContainer.transform.SetParent(transform, false);

    firstFilledColumn = 0;
    // Scans columns left to right and stops at the first one holding real content.
    for (var x = 0; x < columns; ++x) {
      var any = false;
      for (var y = 0; y < rows; ++y) {
        if (grid[y][x] != "-" && grid[y][x] != "anchor") {
          any = true;
          break;
        }
      }
      if (any) {
        firstFilledColumn = x;
        break;
      }
    }

    for (var x = 0; x < columns; ++x) {
      for (var y = 0; y < rows; ++y) {
        var tileName = grid[y][x];
        Tile tile = null;
        // "-", "anchor" and "inset" create no tile; any other name goes to Tile.Make.
        if (tileName != "-" && tileName != "anchor" && tileName != "inset") {
          tile = Tile.Make(level, x, y, tileName);
          tile.transform.parent = transform;
          allTiles.Add(tile);
          allSquares.AddRange(tile.Squares);
        }
        // Insets mark cells a tile can occupy. Explicit "inset" cells get one, and so does every
        // square of a tile that can change in any way. That tile's origin cell also gets one when
        // none of its squares lies on it.
        if (tileName == "inset") {
          AddInsetAt(insetContainer, x, y);
          validSquareLocations.Add(new Location { x = x, y = y });
        } else if (tile != null && tile.CanChangeInAnyWay()) {
          bool hasInset = tile.Squares.Any((s) => s.GridX() == x && s.GridY() == y);
          if (!hasInset) {
            AddInsetAt(insetContainer, x, y);
            validSquareLocations.Add(new Location { x = x, y = y });
          }

          foreach (var s in tile.Squares) {
            AddInsetAt(insetContainer, s.GridX(), s.GridY());
            validSquareLocations.Add(new Location { x = s.GridX(), y = s.GridY() });
          }
        }
      }
    }

    // Sized here, after Init has created all tiles, so UpdateSquareGrid can write every square's
    // index.
    squareGrid = Enumerable.Repeat((TileSquare)null, columns * rows).ToList();
    UpdateSquareGrid();
  }

  void AddInsetAt(GameObject insetContainer, int x, int y) {
    var insetGO = new GameObject();
    var renderer = insetGO.AddComponent<SpriteRenderer>();
    renderer.sprite = Global.Sprites.tiles.GetSprite("inset");
    renderer.sortingLayerName = "Insets";
    insetGO.name = "Inset (" + x + ", " + y + ")";
    // Centres the sprite in the cell by adding 0.5 to each coordinate; z = 2.0 places it behind
    // content drawn at lower z.
    insetGO.transform.position = new Vector3(x + 0.5f, y + 0.5f, 2.0f);
    insetGO.transform.parent = insetContainer.transform;
  }

  /// <summary>
  /// Expands comma-separated tokens, where "name:count" repeats the name count times and a token
  /// without a colon is kept as is. For example, "-:3,wall,x:2" gives -, -, -, wall, x, x. A count
  /// of 0 adds nothing.
  /// </summary>
  List<string> UnpackRLE(string rle) {
    var result = new List<string>();
    var repeatables = rle.Split(',');
    foreach (var r in repeatables) {
      if (!r.Contains(':')) {
        result.Add(r);
      } else {
        var pair = r.Split(':');
        var times = int.Parse(pair[1]);
        for (int i = 0; i < times; ++i) {
          result.Add(pair[0]);
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Clears every entry, then writes each square at its current grid position. When two squares
  /// share a cell, the later tile in allTiles wins.
  /// </summary>
  void UpdateSquareGrid() {
    for (var i = 0; i < columns * rows; ++i) {
      squareGrid[i] = null;
    }

    foreach (var tile in allTiles) {
      foreach (var squ in tile.Squares) {
        var x = squ.GridX();
        var y = squ.GridY();
        var index = x + y * columns;
        squareGrid[index] = squ;
      }
    }
  }

  public void NotifyTilesHaveMoved() {
    UpdateSquareGrid();
    DropWeightTiles();
  }

  /// <summary>
  /// Only cells recorded during Init count as valid.
  /// </summary>
  public bool IsValidLocation(int x, int y) {
    return validSquareLocations.Contains(new Location { x = x, y = y });
  }

  /// <summary>
  /// Returns null both outside the grid and for an empty cell inside it, so callers need no bounds
  /// check of their own.
  /// </summary>
  public TileSquare TileSquareAt(int x, int y) {
    if (x < 0 || x >= columns) {
      return null;
    }
    if (y < 0 || y >= rows) {
      return null;
    }
    var index = x + y * columns;
    return squareGrid[index];
  }

  public Tile TileAt(int x, int y) {
    var ts = TileSquareAt(x, y);
    return ts != null ? ts.Tile : null;
  }

  /// <summary>
  /// Scans the level's lifts in a linear search and matches the cell of each lift's InSquare.
  /// Returns null when no lift is there.
  /// </summary>
  public Lift LiftAt(int x, int y) {
    foreach (var lift in level.Lifts) {
      if (lift.InSquare.GridX() == x && lift.InSquare.GridY() == y) {
        return lift;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns the first square of the first tile flagged IsStart. Otherwise it falls back to the
  /// first square of the first tile, which assumes the level has at least one tile.
  /// </summary>
  public TileSquare StartSquare() {
    foreach (var tile in allTiles) {
      foreach (var sq in tile.Squares) {
        if (sq.Tile.IsStart) {
          return sq;
        }
      }
    }
    return allTiles[0].Squares[0];
  }

  /// <summary>
  /// Runs passes over the weight tiles that are not being dragged, stopping after a pass in which
  /// none moved or after 9 passes (i runs from 1 to 9). Repeating the pass gives a weight that
  /// could not move earlier another try after the others have moved.
  /// </summary>
  public void DropWeightTiles() {
    int sanityCount = 10;
    for (var i = 1; i < sanityCount; ++i) {
      var anyMoved = false;
      foreach (var tile in allTiles) {
        if (!tile.IsWeight) {
          continue;
        }
        if (tile.Dragging) {
          continue;
        }
        if (tile.DropWeight()) {
          anyMoved = true;
        }
      }

      if (!anyMoved) {
        break;
      }
    }
  }

  public List<Tile> FindDoorTiles() {
    var doors = new List<Tile>();
    foreach (var tile in allTiles) {
      if (tile.IsDoor) {
        doors.Add(tile);
      }
    }
    return doors;
  }

  public Tile FindTileBeingDragged() {
    foreach (var tile in allTiles) {
      if (tile.Dragging) {
        return tile;
      }
    }

    return null;
  }

  public void OnRenderObject() {
  }
}
