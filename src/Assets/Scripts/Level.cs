/*
 * Runs one level scene. Start finds the scene objects, sets up the tile system, dog and toy on the
 * start square, and advances the dog and toy once so they are placed before the camera, guide and
 * sky are set up. Update is the single frame driver. It pauses by setting timeScale while a popup
 * is open, turns mouse presses into toy drags, tile drags or a cross marker, ends drags, and then
 * advances tiles, power, lifts, cats, toy, dog, camera and sky in a fixed order. LateUpdate then
 * syncs the dog and toy visuals, and ForceRecheck refreshes power and routes after a tile changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Level : MonoBehaviour {

    public TileSystem TileSystem {
        get {
            return tileSystem;
        }
    }
    public Dog Dog {
        get {
            return dog;
        }
    }
    public Toy Toy {
        get {
            return toy;
        }
    }
    public IEnumerable<Lift> Lifts {
        get {
            return lifts;
        }
    }
    public IEnumerable<Cat> Cats {
        get {
            return cats;
        }
    }
    public CameraTracking CameraTracking {
        get {
            return cameraTracking;
        }
    }
    public IngameUI IngameUI {
        get {
            return ingameUI;
        }
    }
    public TargetBox TargetBox {
        get {
            return targetBox;
        }
    }
    public DarkenGuide DarkenGuide {
        get {
            return darkenGuide;
        }
    }
    public int FrameNumber {
        get {
            return frameNumber;
        }
    }
    public bool Completed {
        get {
            return completed;
        }
    }
    public GameObject LevelTutorial {
        get {
            return levelTutorial;
        }
    }

    private TileSystem tileSystem;
    private Dog dog;
    private Toy toy;
    private List<Lift> lifts;
    private List<Cat> cats;
    private CameraTracking cameraTracking;
    private Sky sky;
    private IngameUI ingameUI;
    private TargetBox targetBox;
    private DarkenGuide darkenGuide;

    /// <summary>
    /// Changed only through IncrementMoveCounter, which also pushes the new count to the UI.
    /// </summary>
    private int moves;
    /// <summary>
    /// Counts only frames that are neither paused nor transitioning away.
    /// </summary>
    private int frameNumber;
    private bool completed;
    private bool isTransitioningAway;

    private GameObject cross;

    private GameObject levelTutorial;

    /// <summary>
    /// The order matters: tileSystem.Init must run before StartSquare is read, and dog.Init before
    /// the first dog.Advance.
    /// </summary>
    private void Start() {
        Global.Audio.PlayMusic(Global.Audio.ingameMusic);

        tileSystem = FindObjectOfType<TileSystem>();
        dog = FindObjectOfType<Dog>();
        toy = FindObjectOfType<Toy>();
        cameraTracking = FindObjectOfType<CameraTracking>();
        sky = FindObjectOfType<Sky>();

        tileSystem.Init();
        dog.Init(tileSystem.StartSquare());
        toy.Init(tileSystem.StartSquare());

        lifts = FindObjectsOfType<Lift>().ToList();
        cats = FindObjectsOfType<Cat>().ToList();

        targetBox = GameObject.Find("TargetBox").GetComponent<TargetBox>();
        darkenGuide = GameObject.Find("DarkenGuide").GetComponent<DarkenGuide>();

        
        dog.Advance();
        toy.Advance();

        cameraTracking.Init();
        darkenGuide.Init();
        sky.Init();

        SetupTutorial();

        // ingameUI is assigned last, and Update uses it without a null check.
        ingameUI = FindObjectOfType<IngameUI>();
    }

    private void SetupTutorial() {
        // Only levels 1, 2, 4 and 10 get a tutorial object at a fixed world position; on other
        // levels levelTutorial stays null.
        if(Global.Data.levelNumber == 1) {
            levelTutorial = Instantiate(Global.Sprites.tutorialBone, new Vector2(1, 3.8222222f), Quaternion.identity);
        } else if(Global.Data.levelNumber == 2) {
            levelTutorial = Instantiate(Global.Sprites.tutorialTileFree, new Vector2(1, 3.8222222f), Quaternion.identity);
        } else if(Global.Data.levelNumber == 4) {
            levelTutorial = Instantiate(Global.Sprites.tutorialTileHorz, new Vector2(1.5f, 4.822222f), Quaternion.identity);
        } else if(Global.Data.levelNumber == 10) {
            levelTutorial = Instantiate(Global.Sprites.tutorialPowerline, new Vector2(2.5f, 5.733333f), Quaternion.identity);
        }
    }

    void Update() {
        if(isTransitioningAway) {
            return;
        }

        if(ingameUI.IsPopupOpen()) {
            // The method returns before frameNumber and every Advance, so the whole simulation
            // freezes. timeScale goes back to 1 on the first frame without a popup.
            Time.timeScale = 0;
            return;
        }
        Time.timeScale = 1;

        frameNumber++;

        // start dragging the toy if we're clicking it.
        if(Input.GetMouseButtonDown(0) && !completed) {
            Vector2 clickPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            
            if(!IngameUI.IsTouchOver(new Vector2(Input.mousePosition.x, Input.mousePosition.y))) {

                if(toy.GetComponent<Collider2D>().OverlapPoint(clickPos)) {
                    toy.BeginDragging();
                } else {
                    // Flooring maps the world point to its grid cell. For example, (2.7, 3.1) is
                    // cell (2,3), and the cross is placed at its centre (2.5, 3.5).
                    int clickTileX = Mathf.FloorToInt(clickPos.x), clickTileY = Mathf.FloorToInt(clickPos.y);
                    Tile t = tileSystem.TileAt(clickTileX, clickTileY);
                    if(t!= null && t.CanChangeInAnyWay() && ShouldAllowManipulationOfTile(t)) {
                        t.BeginDragging();
                        DestroyCross();
                    } else if((t != null && !t.IsRoof) || tileSystem.IsValidLocation(clickTileX, clickTileY)) {
                        CrossAt(new Vector2(clickTileX + 0.5f, clickTileY + 0.5f));
                    } 
                }
            }
        }

        // stop dragging if we're not hovering over the mouse button.

        if(Input.GetMouseButtonUp(0)) {
            if(toy.Dragging) {
                toy.EndDragging();
            }
            foreach(Tile t in tileSystem.AllTiles) {
                if(t.Dragging) {
                    t.EndDragging();
                }
            }
        }
        // also stop dragging if we're no longer allowed for a tile (eg the dog walks on it)
        foreach(Tile t in tileSystem.AllTiles) {
            if(t.Dragging && !ShouldAllowManipulationOfTile(t)) {
                t.EndDragging();
            }
        }

        // Tiles move first, then power is recomputed, then lifts, cats, toy and dog. The dog runs
        // last, so it sees this frame's toy and cat positions.
        foreach(Tile t in tileSystem.AllTiles) {
            t.Advance();
        }
        foreach(Tile t in tileSystem.AllTiles) {
            t.AdvancePower();
        }
        foreach(Lift l in lifts) {
            l.Advance();
        }
        foreach(Cat c in cats) {
            c.Advance();
        }
        toy.Advance();
        dog.Advance();

        cameraTracking.Advance();
        sky.Advance();
    }
    /// <summary>
    /// Uses the same guards as Update, so the head is not synced while paused or transitioning.
    /// </summary>
    public void LateUpdate() {
        if(isTransitioningAway) {
            return;
        }

        if(ingameUI.IsPopupOpen()) {
            return;
        }

        dog.LateAdvance();
        toy.LateAdvance();
    }

    /// <summary>
    /// Power is recomputed before cats and the dog reroute, so new routes see the current power
    /// state.
    /// </summary>
    public void ForceRecheck() {
        foreach(Tile t in tileSystem.AllTiles) {
            t.AdvancePower();
        }
        foreach(Cat c in cats) {
            c.Recheck();
        }
        dog.Recheck();
    }

    // Is there something below/adjacent to the tile we should ignore?
    public bool ShouldAllowManipulationOfTile(Tile t) {
        // A tile is locked while any of its squares holds the dog, a lift (in either of the
        // squares it covers) or a cat.
        foreach(TileSquare square in t.Squares) {
            if(dog.InSquare == square) {
                return false;
            }
            foreach(Lift lift in lifts) {
                if(lift.InSquare == square) {
                    return false;
                }
                if(lift.AlsoInSquare == square) {
                    return false;
                }
            }
            foreach(Cat cat in cats) {
                if(cat.InSquare == square) {
                    return false;
                }
            }
        }
        return true;
    }

    public void NotifyCompleted() {
        // Once set, completed blocks new mouse presses in Update; nothing here clears it.
        completed = true;
    }
    public void NotifyTransitioningAway() {
        isTransitioningAway = true;
    }
    public void IncrementMoveCounter(int additionalMoves = 1) {
        moves += additionalMoves;
        ingameUI.SetMoveCount(moves);
    }
    /// <summary>
    /// Only one marker exists at a time; a new click replaces the old one.
    /// </summary>
    private void CrossAt(Vector2 pos) {
        if(cross != null) {
            Destroy(cross);
        }
        cross = Instantiate(Global.Sprites.clickCrossPrefab);
        cross.transform.position = pos;
    }
    public void DestroyCross() {
        Destroy(cross);
        cross = null;
    }
}
