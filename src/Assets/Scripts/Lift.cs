/*
 * Moves a lift up or down one grid column toward a target row, tracking the tile squares it
 * overlaps and driving a looping sound. Init fixes the column and starting row, SetTargetGridY
 * picks a destination, and Advance, called once per step, slides the position, refreshes the
 * squares and handles audio.
 */
using UnityEngine;

public class Lift : MonoBehaviour {

    public TileSquare InSquare {
        get {
            return inSquare;
        }
    }
    public TileSquare AlsoInSquare {
        get {
            return alsoInSquare;
        }
    }
    public float CurrentGridY {
        get {
            return currentGridY;
        }
    }
    public float TargetGridY {
        get {
            return targetGridY;
        }
    }
    public bool IsAtTarget {
        get {
            return atTarget;
        }
    }


    private Level level;
    private TileSquare inSquare;
    private TileSquare alsoInSquare;

    private int gridX;
    private int targetGridY;
    private float currentGridY;
    private bool atTarget;


    private bool makingNoise;
    /// <summary>
    /// Starts high so no noise plays before the first move.
    /// </summary>
    private int timeSinceMoved = 100;



    public void Init(Level level, TileSquare square) {
        this.level = level;
        inSquare = square;
        gridX = inSquare.GridX();

        targetGridY = inSquare.GridY();
        currentGridY = targetGridY;
        atTarget = true;

        makingNoise = false;

        transform.position = new Vector3(gridX + 0.5f, currentGridY + (96.0f / 180.0f), -1);

    }
    public void SetTargetGridY(int targetGridY) {
        this.targetGridY = targetGridY;
        // Compares an int with the float position, so atTarget is true only when the lift sits
        // exactly on that row.
        atTarget = targetGridY == currentGridY;
    }
    public void Advance() {
        bool moved = false;
        if(currentGridY != targetGridY) {
            moved = true;

            currentGridY = Util.Slide(currentGridY, targetGridY, 0.03f);
            atTarget = currentGridY == targetGridY;
            // Floor and ceiling give the two rows overlapped mid-move; at 2.4 the squares are rows
            // 2 and 3, and on a whole row both are the same square.
            inSquare = level.TileSystem.TileSquareAt(gridX, Mathf.FloorToInt(currentGridY));
            alsoInSquare = level.TileSystem.TileSquareAt(gridX, Mathf.CeilToInt(currentGridY));

            transform.position = new Vector3(gridX + 0.5f, currentGridY + (96.0f / 180.0f), -1);
        }
        
        
        if(moved) {
            timeSinceMoved = 0;
        } else {
            timeSinceMoved++;
        }


        // Noise lasts one extra step after movement stops; after that, the held lift sound stops
        // and a landing sound plays once.
        bool shouldMakeNoise = timeSinceMoved < 2;
        if(shouldMakeNoise) {
            Global.Audio.PlayAndHoldSfx(Global.Audio.sfxLift);
        } else {
            if(makingNoise && !shouldMakeNoise) {
                Global.Audio.StopHoldingSfx();
                Global.Audio.PlaySfx(Global.Audio.sfxBoneLand, 1);
            }
        }
        makingNoise = shouldMakeNoise;

    }

}
