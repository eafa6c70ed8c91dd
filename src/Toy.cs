/*
 * Drives the toy the player drags around the level. It follows the mouse while dragged, then drops
 * into a grid cell and falls with simple gravity and bouncing, or rides along with the dog while
 * held. Its resting place is either a TileSquare (inSquare) or an empty cell kept as
 * inEmptyGridX/Y; localX/localY hold the offset inside that cell and groundY the height where
 * falling stops. BeginDragging and EndDragging switch between these modes, and EndDragging picks
 * the cell through LandingLocation, raising the move counter only when the cell changed. Advance
 * moves the toy each step, and LateAdvance snaps a held toy to the dog's current animation frame.
 */
using UnityEngine;
public class Toy : MonoBehaviour {

  /// <summary>
  /// The explicit values let AnimationName, RestitutionForToy and LandSfxForToy switch on the type
  /// stored in Global.Data.toyType.
  /// </summary>
  public enum Type {
    Bone = 0,
    TennisBall = 1,
    Duck = 2,
    Newspaper = 3,
    Slippers = 4,
    Stick = 5,
    Teddy = 6
  }

  Level level;
  Animator animator;
  bool dragging;
  /// <summary>
  /// Cell at the start of the drag. EndDragging compares the landing cell with it to decide whether
  /// a move is counted.
  /// </summary>
  TileSystem.Location draggedFromLocation;
  bool heldByDog;
  bool hasEverMoved;
  TileSquare inSquare;
  /// <summary>
  /// Used only while inSquare is null; together with the next field it holds the empty cell the toy
  /// rests in.
  /// </summary>
  int inEmptyGridX;
  int inEmptyGridY;
  /// <summary>
  /// Offsets from the cell's lower-left corner in cell units. They start at 0.5, the cell centre.
  /// </summary>
  float localX = 0.5f;
  float localY = 0.5f;
  /// <summary>
  /// Height within the cell where a fall stops and a bounce is checked.
  /// </summary>
  float groundY;
  float velocityY;
  /// <summary>
  /// True only while the toy rests with zero velocity. Advance clears it at the start of every
  /// physics step.
  /// </summary>
  bool landed = true;

  public bool Dragging {
    get { return dragging; }
  }

  public bool HasEverMoved {
    get { return hasEverMoved; }
  }

  public TileSquare InSquare {
    get { return inSquare; }
  }

  public bool Landed {
    get { return landed; }
  }

  public float GroundY {
    get { return groundY; }
  }

  public void Init(TileSquare sq) {
    level = FindObjectOfType<Level>();
    animator = GetComponent<Animator>();
    inSquare = sq;
    groundY = IdealGroundYForTileSquare(sq);
    UpdateAppearance();
  }

  /// <summary>
  /// Records the origin cell before detaching from the square, because inSquare is cleared just
  /// below.
  /// </summary>
  public void BeginDragging() {
    if (inSquare != null) {
      draggedFromLocation = inSquare.GridLocation();
    } else {
      draggedFromLocation = new TileSystem.Location { x = inEmptyGridX, y = inEmptyGridY };
    }
    dragging = true;
    hasEverMoved = true;
    inSquare = null;
    landed = false;
    UpdateAppearance();
  }

  /// <summary>
  /// Resets velocity and ground, then places the toy at the cell from LandingLocation. For example,
  /// a toy released at (3.7, 5.2) whose first suitable square below is at (3, 2) lands there with
  /// localY = 5.2 − 2 = 3.2, so it then falls down to groundY. With no square in that cell, the toy
  /// is kept as an empty cell instead.
  /// </summary>
  public void EndDragging() {
    dragging = false;
    inSquare = null;
    groundY = 0;
    velocityY = 0;

    var l = LandingLocation();
    var ts = level.TileSystem.TileSquareAt(l.x, l.y);
    if (ts != null) {
      inSquare = ts;
      groundY = IdealGroundYForTileSquare(ts);
      localX = transform.position.x - ts.GridX();
      localY = transform.position.y - ts.GridY();
    } else {
      inEmptyGridX = l.x;
      inEmptyGridY = l.y;
      localX = transform.position.x - inEmptyGridX;
      localY = transform.position.y - inEmptyGridY;
    }
    velocityY = 0;

    // Asks the level to re-evaluate now that the toy is in its new place.
    level.ForceRecheck();

    if (l.x != draggedFromLocation.x || l.y != draggedFromLocation.y) {
      level.IncrementMoveCounter();
    }
    UpdateAppearance();
  }

  void UpdateAppearance() {
    // While dragging, the big animation variant plays; otherwise the normal one plays.
    animator.Play(AnimationName(Global.Data.toyType, dragging), 0);
  }

  /// <summary>
  /// Builds the animator state name from the toy's prefix and a size suffix, and locked takes
  /// precedence over big. For example, (Duck, true) gives "Duck_Big" and (Duck, true, true) gives
  /// "Duck_Locked". An unknown type uses the Bone prefix.
  /// </summary>
  public static string AnimationName(Type toyType, bool big, bool locked = false) {
    var size = "_Normal";
    if (big) {
      size = "_Big";
    }

    if (locked) {
      size = "_Locked";
    }

    switch (toyType) {
      case Type.Bone:
        return "Bone" + size;
      case Type.TennisBall:
        return "Ball" + size;
      case Type.Duck:
        return "Duck" + size;
      case Type.Newspaper:
        return "Newspaper" + size;
      case Type.Slippers:
        return "Slippers" + size;
      case Type.Stick:
        return "Stick" + size;
      case Type.Teddy:
        return "Teddy" + size;
      default:
        return "Bone" + size;
    }
  }

  public bool IsHeldByDog() {
    return heldByDog;
  }

  public void SetHeldByDog(bool held) {
    heldByDog = held;
  }

  /// <summary>
  /// Picks an offset table by dog type, with one set for the intro state and one for the looping
  /// hold. It then indexes the table by animation progress and scales the entry by 1/90. The modulo
  /// wraps normalizedTime past 1: a Pug in the loop at t = 1.4 gives floor(8.4) % 6 = 2, which is
  /// entry 2 and a y offset of 2/90. The Vector3 result converts to the Vector2 return type,
  /// dropping z, which is 0.
  /// </summary>
  public static Vector2 BoneOffsetTrackingDogAnimation(Dog.Type dogType, Type toyType, bool introAnimation, float normalizedTime) {
    int[] offsetLevels;
    if (introAnimation) {
      if (dogType == Dog.Type.Dobermann) {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,7,8,11,13,18};
      } else if (dogType == Dog.Type.Chihuahua) {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,4,4,4,4};
      } else if (dogType == Dog.Type.Poodle) {
        offsetLevels = new int[] {4,4,4,4,4,4,6,8,10,16,15,15};
      } else if (dogType == Dog.Type.Pug) {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,4,4,4,4};
      } else if (dogType == Dog.Type.SaintBernard) {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,8,11,13,15};
      } else if (dogType == Dog.Type.Doggo) {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,5,6,7,6};
      }
      else {
        offsetLevels = new int[] {4,4,4,4,4,4,4,4,4,7,9,10};
      }
    } else {
      if (dogType == Dog.Type.Dobermann) {
        offsetLevels = new int[] {18,17,16,16,17,18,18,18,18,18};
      } else if (dogType == Dog.Type.Chihuahua) {
        offsetLevels = new int[] {4,3,2,3,4};
      } else if (dogType == Dog.Type.Poodle) {
        offsetLevels = new int[] {14,13,13,13,14,15};
      } else if (dogType == Dog.Type.Pug) {
        offsetLevels = new int[] {4,3,2,3,4,5};
      } else if (dogType == Dog.Type.SaintBernard) {
        offsetLevels = new int[] {15,14,13,12,13,14,15,15,15,15};
      } else if (dogType == Dog.Type.Doggo) {
        offsetLevels = new int[] {6,5,4,4,5,6};
      } else {
        offsetLevels = new int[] {10,9,8,7,8,9,10,10};
      }
    }

    var index = Mathf.FloorToInt(normalizedTime * offsetLevels.Length) % offsetLevels.Length;
    var unitOffset = offsetLevels[index] / 90.0f;
    var result = new Vector3(0, unitOffset, 0);
    // This dog and toy pair also gets a horizontal shift of 5/90 to the left.
    if (dogType == Dog.Type.Chihuahua && toyType == Type.Duck) {
      result.x -= 5.0f / 90.0f;
    }
    return result;
  }

  /// <summary>
  /// Acts only while the dog holds the toy. It uses the intro table when the dog's layer-0 state is
  /// "Holding_Bone_Intro".
  /// </summary>
  public void LateAdvance() {
    if (heldByDog) {
      var dogAnimator = level.Dog.GetComponent<Animator>();
      var currentState = dogAnimator.GetCurrentAnimatorStateInfo(0);
      Vector3 addedOffset = BoneOffsetTrackingDogAnimation(Global.Data.dogType, Global.Data.toyType, currentState.IsName("Holding_Bone_Intro"), currentState.normalizedTime);
      transform.position = level.Dog.transform.position + addedOffset;
    }
  }

  /// <summary>
  /// Handles three modes. A dragged toy follows the mouse, with x kept between FirstFilledColumn
  /// and Columns and raised 0.2. A toy that has never been moved sits at a fixed pose in its
  /// starting square. Any other toy runs the fall-and-bounce step.
  /// </summary>
  public void Advance() {
    if (heldByDog) {
      return;
    }
    if (dragging) {
      var worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      if (worldPos.x < level.TileSystem.FirstFilledColumn) {
        worldPos.x = level.TileSystem.FirstFilledColumn;
      }
      if (worldPos.x >= level.TileSystem.Columns) {
        worldPos.x = level.TileSystem.Columns;
      }
      transform.position = new Vector3(worldPos.x, worldPos.y + 0.2f, transform.position.z);
    } else if (inSquare != null && !hasEverMoved) {
      var gy = IdealGroundYForTileSquare(inSquare);
      transform.position = new Vector3(inSquare.Tile.GridX + 0.5f + 1/3.0f, inSquare.Tile.GridY + gy + 4/90.0f, transform.position.z);
    } else {
      if (inSquare == null) {
        // A square may since have moved into the empty cell. The toy then attaches to it and takes
        // an extra downward kick of 0.1.
        var ts = level.TileSystem.TileSquareAt(inEmptyGridX, inEmptyGridY);
        if (ts != null) {
          inSquare = ts;
          groundY = IdealGroundYForTileSquare(inSquare);
          velocityY -= 0.1f;
        }
      }

      landed = false;
      // Gravity subtracts 0.005 from the velocity each step. Meanwhile x is eased through
      // Util.Slide toward the square's ideal position, using 0.04.
      velocityY -= 0.005f;
      localX = Util.Slide(localX, IdealLocalXForTileSquare(inSquare), 0.04f);
      localY += velocityY;
      if (localY < groundY) {
        localY = groundY;
        // When the toy hits ground faster than 0.008, the velocity flips and shrinks by the toy's
        // restitution. Otherwise the toy settles and is marked landed. For example, a ball hitting
        // at −0.1 rebounds at 0.07 and plays its landing sound at volume 0.07 / 0.2 = 0.35.
        if (Mathf.Abs(velocityY) > 0.008f) {
          velocityY = velocityY * -RestitutionForToy(Global.Data.toyType);
          var volume = Mathf.Clamp01(velocityY / 0.2f);
          Global.Audio.PlaySfx(LandSfxForToy(Global.Data.toyType), volume);
        } else {
          velocityY = 0;
          landed = true;
        }
      }

      // Follows the square's tile through VisibleGridX/Y plus the square's own offset. In an empty
      // cell it uses that cell's coordinates.
      var x = inSquare != null ? inSquare.Tile.VisibleGridX + inSquare.LocalX : inEmptyGridX;
      var y = inSquare != null ? inSquare.Tile.VisibleGridY + inSquare.LocalY : inEmptyGridY;
      transform.position = new Vector3(x + localX, (y + localY + 4/90.0f), transform.position.z);
    }
  }

  /// <summary>
  /// Gives the resting x inside the cell. Up stairs give 1/3 + 2/9 ≈ 0.556, down stairs 1/2.25 ≈
  /// 0.444, and anything else, including null, 0.5.
  /// </summary>
  float IdealLocalXForTileSquare(TileSquare ts) {
    if (ts == null) return 0.5f;
    switch (ts.Stairs) {
      case TileSquare.StairsDirection.Up:
        return 1.0f / 3.0f + 2.0f / 9;
      case TileSquare.StairsDirection.Down:
        return 1.0f / 2.25f;
      default:
        return 0.5f;
    }
  }

  /// <summary>
  /// Flat squares ask the square for LocalHeightUnits(0.5). Any stairs give 5.5/9 ≈ 0.611, and null
  /// gives 0.5.
  /// </summary>
  float IdealGroundYForTileSquare(TileSquare ts) {
    if (ts == null) return 0.5f;
    switch (ts.Stairs) {
      case TileSquare.StairsDirection.None:
        return ts.LocalHeightUnits(0.5f);
      default:
        return 5.5f / 9.0f;
    }
  }

  /// <summary>
  /// Besides answering, this calls LandingLocation, which can update inSquare, groundY and the
  /// local offsets while dragging.
  /// </summary>
  public bool IsDraggingAboveSquare(TileSquare ts) {
    if (!dragging) {
      return false;
    }
    var l = LandingLocation();
    return l.x == ts.GridX() && l.y == ts.GridY();
  }

  /// <summary>
  /// Clamps the toy's floored position into the grid, then walks down from that row to the first
  /// square with a solid bottom edge that is not solid on all sides. On a match it adopts that
  /// square and offsets as a side effect. If nothing qualifies, the loop ends at −1 and the row
  /// becomes 0.
  /// </summary>
  public TileSystem.Location LandingLocation() {
    var x = Mathf.FloorToInt(transform.position.x);
    var y = Mathf.FloorToInt(transform.position.y);
    if (x < 0) x = 0;
    if (y < 0) y = 0;
    if (x >= level.TileSystem.Columns) x = level.TileSystem.Columns - 1;
    if (y >= level.TileSystem.Rows) y = level.TileSystem.Rows - 1;
    for (; y >= 0; --y) {
      var ts = level.TileSystem.TileSquareAt(x, y);
      if (ts != null) {
        if (ts.SolidEdges.bottom && !ts.SolidOnAllSides()) {
          inSquare = ts;
          groundY = IdealGroundYForTileSquare(ts);
          localX = transform.position.x - ts.GridX();
          localY = transform.position.y - ts.GridY();
          break;
        }
      }
    }
    if (y < 0) {
      y = 0;
    }
    return new TileSystem.Location { x = x, y = y };
  }

  /// <summary>
  /// A tennis ball keeps 0.7 of its speed on each bounce; every other toy keeps 0.5.
  /// </summary>
  public static float RestitutionForToy(Toy.Type toyType) {
    switch (toyType) {
      case Toy.Type.TennisBall:
        return 0.7f;
      default:
        return 0.5f;
    }
  }

  /// <summary>
  /// Bone and Stick share one clip. A type not listed yields null.
  /// </summary>
  public static AudioClip LandSfxForToy(Toy.Type toyType) {
    switch (toyType) {
      case Toy.Type.Bone: return Global.Audio.sfxBoneOrStick;
      case Toy.Type.Duck: return Global.Audio.sfxDuck;
      case Toy.Type.Newspaper: return Global.Audio.sfxNewspaper;
      case Toy.Type.Slippers: return Global.Audio.sfxSlipper;
      case Toy.Type.Stick: return Global.Audio.sfxBoneOrStick;
      case Toy.Type.Teddy: return Global.Audio.sfxTeddy;
      case Toy.Type.TennisBall: return Global.Audio.sfxBall;
      default:
        return null;
    }
  }
}
