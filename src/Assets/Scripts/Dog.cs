/*
 * Runs the player's dog each frame. Level calls Advance, then LateAdvance, and calls Recheck after
 * the player changes a tile. Advance takes the first step of a route list (walk, lift or door) and
 * moves inSquare and the offset localX inside that square, where 0.5 is the centre. It then sets
 * animation flags, picks an animation, places the transform, plays sounds and checks whether the
 * level is done. Recheck builds a new route to the toy but keeps a lift or door step that is
 * already under way. Init must run before any of these.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dog : MonoBehaviour {

    /// <summary>
    /// The value comes from Global.Data.dogType in Init. It changes stair speeds, stair offsets,
    /// animation periods, sprite flipping and which sounds play.
    /// </summary>
    public enum Type {
        Original = 0,
        Dobermann = 1,
        Chihuahua = 2,
        Poodle = 3,
        Pug = 4,
        SaintBernard = 5,
        Doggo = 6
    }
    public TileSquare InSquare {
        get {
            return inSquare;
        }
    }

    private Level level;
    private SpriteRenderer spriteRenderer;
    private Animator animator;

    private SpriteRenderer headSpriteRenderer;
    private Animator headAnimator;


    private Type type;
    /// <summary>
    /// Together with localX, this is the dog's logical position. localX is the horizontal offset in
    /// grid units inside this square: 0 is the left edge, 1 the right edge and 0.5 the centre.
    /// During a door step it can go past 1.
    /// </summary>
    private TileSquare inSquare;
    private float localX;

    /// <summary>
    /// Steps are consumed from index 0 by NextRouteStep. A null or empty list means the dog is
    /// idle.
    /// </summary>
    private List<Route.RouteStep> route;

    private GameObject maskForDoor;



    private bool facingRight = true;

    
    /// <summary>
    /// These counters start high, so the first sound of each kind is not held back by its cooldown.
    /// </summary>
    private int timeSinceSleepSfx = 1000;
    private int timeSinceGrowlSfx = 1000;
    private int timeSinceWalkingSfx = 1000;
    private int timeSinceExcitedSfx = 1000;

    /// <summary>
    /// Counts consecutive frames spent holding the toy. CheckForCompletion barks once at 20 and
    /// starts the next level at 120.
    /// </summary>
    private int holdingBoneTime;
    private bool barked;

    /// <summary>
    /// These run of frames let snoring and excited barks start only after the state has lasted more
    /// than 30 frames.
    /// </summary>
    private int cumulativeSleepFrames;
    private int cumulativeExcitedFrames;


    // PUBLIC
    public void Init(TileSquare sq) {
        // transform.parent must have children named "head" and "DogMask"; if it doesn't, Find
        // returns null and these lines throw.
        level = FindObjectOfType<Level>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();

        headSpriteRenderer = transform.parent.Find("head").GetComponent<SpriteRenderer>();
        headAnimator = transform.parent.Find("head").GetComponent<Animator>();

        maskForDoor = transform.parent.Find("DogMask").gameObject;

        type = Global.Data.dogType;

        // Both animators get the same controller, so the head animator has the head states
        // MatchHeadToAnimation plays.
        RuntimeAnimatorController anim = Global.Sprites.AnimatorControllerForDogType(type);
        animator.runtimeAnimatorController = anim;
        headAnimator.runtimeAnimatorController = anim;

        inSquare = sq;
        localX = 0.5f;
    }
    /// <summary>
    /// The movement phase is an if/else chain with fixed priority: a cat blocking the way, a weight
    /// tile being dragged, calling a lift, then the step's own type. Only one branch moves the dog
    /// per frame.
    /// </summary>
    public void Advance() {
        bool sleeping = false;
        bool showToyInMouth = false;
        bool notWalking = false;
        bool blockedByCat = false;
        bool openingDoor = false;

        if(route != null && route.Count > 0) {
            Route.RouteStep step = route[0];

            // A cat standing on the destination square stops all movement, and the dog turns to
            // face the cat.
            Cat cat = ShouldStopForCat();
            if(cat != null) {
                facingRight = cat.InSquare.GridX() > inSquare.GridX();
                notWalking = true;
                blockedByCat = true;
            }

            // Hack to avoid bones clipping into dogs: move toy up to target later
            else if(step.to.Tile.IsWeight && level.TileSystem.FindTileBeingDragged()) {
                // Later in this method, showToyInMouth forces walking to false, so the dog stands
                // still instead of playing a walk cycle.
                showToyInMouth = true;
            }

            // prepare lift if needed
            else if(ShouldPrepareLift()) {
                showToyInMouth = true;
                PrepareLift();
            }

            // walk
            else if(step.type == Route.RouteStepType.Walk) {
                AdvanceWalk();
            }

            // go up/down lift
            else if(step.type == Route.RouteStepType.Lift) {
                AdvanceLift();
            }

            // open door
            else if(step.type == Route.RouteStepType.Door) {
                openingDoor = true;
                AdvanceDoor();
            }

        }

        // continue walking to center of square if it ended up off-center.
        else if(localX != 0.5f) {
            AdvanceWalk();
            // Here sleeping only marks this recentring. A few lines below it forces walking to
            // true so the walk animation plays while the dog is idle.
            sleeping = true;
        }



        // NEW ANIMATION CODE
        UpdateMask(openingDoor);

        // The toy's offset starts as the dog's own and is replaced only in the stairs-with-toy
        // case below.
        float toyLocalX = localX;
        float toyLocalHeight = inSquare.LocalHeightUnits(toyLocalX);

        bool onLevelGround = route != null && route.Count > 0;
        bool walking = onLevelGround && (route[0].type == Route.RouteStepType.Walk || route[0].type == Route.RouteStepType.Door);
        if(sleeping) {
            onLevelGround = walking = true;
        }
        if(showToyInMouth) {
            onLevelGround = walking = false;
        }

        bool onStairsGoingUp = walking && OnStairsGoingUp();
        bool onStairsGoingDown = walking && OnStairsGoingDown();
        bool standardWalking = walking && !onStairsGoingUp && !onStairsGoingDown;



        // The dog sleeps by default until the toy has moved at least once.
        bool sleep = !level.Toy.HasEverMoved;
        bool holdingToy = false;
        bool excited = false;

        bool alert = false;

        bool onStairs = OnStairsGoingDown() || OnStairsGoingUp();

        // The idle reactions (excited, holding, sleep, alert) are only chosen when the dog has no
        // route.
        if(route == null || route.Count == 0) {
            // Dog is not moving.
            if(!walking) {
                if(level.Toy.Dragging && level.Toy.IsDraggingAboveSquare(inSquare) && inSquare.Stairs == TileSquare.StairsDirection.None) {
                    // Toy is above!
                    excited = true;
                }
                else if(!level.Toy.Dragging &&  level.Toy.InSquare == inSquare) {
                    // Toy has been grabbed!
                    if(level.Toy.HasEverMoved && level.Toy.Landed) {
                        holdingToy = true;
                    }
                }
                else if(!level.Toy.Dragging && !onStairs) {
                    sleep = true;
                }
                else if(level.Toy.Dragging) {
                    // While the toy is being dragged but is not above the dog, a Dobermann sleeps
                    // and every other type turns alert.
                    if(type == Type.Dobermann) {
                        sleep = true;
                    }
                    else {
                        alert = true;
                    }
                }
            }
        }

        // override standard behavior when prev stopped for cat
        if(notWalking && !holdingToy && !onStairs) {
            // Being blocked by a cat cancels all walking animations. A Dobermann goes alert and
            // the others sleep.
            onStairsGoingDown = onStairsGoingUp = standardWalking = walking = false;
            if(type == Type.Dobermann) {
                alert = true;
            }
            else {
                sleep = true;
            }
        }

        // special case animation on stairs when holding the toy
        if(onStairs && holdingToy) {
            if(inSquare.Stairs == TileSquare.StairsDirection.Down) {
                // The offset pulls the toy toward the stair edge: 4/9 ≈ 0.444 on Down stairs and
                // 5/9 ≈ 0.556 otherwise. The height is fixed at 11/18.
                toyLocalX = 4f / 9f;
            }
            else {
                toyLocalX = 5f / 9f;
            }
            toyLocalHeight = 11.0f / 18.0f;
        }



        // Any state not picked above falls back to alert.
        if(!walking && !sleep && !holdingToy && !excited) {
            alert = true;
        }
        bool alertStairs = alert && (OnStairsGoingDown() || OnStairsGoingUp());
        // Alert on stairs uses its own Alert_Stairs clip and always faces right on Down stairs and
        // left otherwise.
        if(alertStairs) {
            alert = false;
            facingRight = inSquare.Stairs == TileSquare.StairsDirection.Down;
        }





        // ANIMATIONS
        bool customOffset = false;
        
        // The order of this chain sets animation priority: stair and walk movement first, then
        // sleep, holding, excited and alert.
        if(standardWalking) {
            PlayAnimation("Walking");
        }
        else if(onStairsGoingUp) {
            AnimateStaggered("Climbing_Stairs", false);
            // AnimateStaggered places the transform itself, so customOffset skips the general
            // positioning at the end.
            customOffset = true;
        }
        else if(onStairsGoingDown && type != Type.Original) {
            AnimateStaggered("Descending_Stairs", true);
            customOffset = true;
        }
        else if(onStairsGoingDown) {
            // The Original type uses the plain descending clip without stepped positioning.
            PlayAnimation("Descending_Stairs");
        }

        else if(sleep) {
            // The loop clip counts as valid, so the intro is not started again once the loop has
            // begun.
            PlayAnimation("Sleep_Intro", "Sleep_Loop");
        }
        else if(holdingToy) {
            PlayAnimation("Holding_Bone_Intro", "Holding_Bone_Loop");
        }
        else if(excited) {
            PlayAnimation("Excited");
        }
        else if(alertStairs) {
            PlayAnimation("Alert_Stairs");
        }
        else {
            PlayAnimation("Alert");
        }

        // flip if not facing right
        bool flip = !facingRight;
        // The flip is inverted while climbing up and for an alert Chihuahua.
        if(onStairsGoingUp || (type == Type.Chihuahua && alert)) {
            flip = !flip;
        }
        spriteRenderer.flipX = flip;
        headSpriteRenderer.flipX = flip;

        level.Toy.SetHeldByDog(holdingToy);



        CheckForAudioCues(sleep, walking, blockedByCat, excited);
        CheckForCompletion(holdingToy);



        // if animation method for this frame handled render transform, just break after checks
        if(customOffset) {
            return;
        }


        if(route != null && route.Count > 0 && route[0].type == Route.RouteStepType.Lift) {
            // During a lift step, the height follows the car's current y plus 16/180 instead of
            // the square's floor height.
            transform.position = new Vector3(inSquare.GridX() + toyLocalX, route[0].lift.CurrentGridY + (16.0f / 180.0f), transform.position.z);
        } else {
            transform.position = new Vector3(inSquare.GridX() + toyLocalX, inSquare.GridY() + toyLocalHeight, transform.position.z);
        }
    }
    public void LateAdvance() {
        MatchHeadToAnimation();
    }

    /// <summary>
    /// Calling Play again would restart the clip, so Play is skipped when the layer is already in
    /// the named state or in alsoValid. That makes it safe to call every frame.
    /// </summary>
    private void PlayAnimation(string name, string alsoValid = null) {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        if(state.IsName(name)) {
            return;
        }
        if(alsoValid != null && state.IsName(alsoValid)) {
            return;
        }
        animator.Play(name);
    }
    /// <summary>
    /// Snaps the dog to discrete stair positions and drives the clip's normalised time from how far
    /// it is into the current interval. For example, with period 2 there are 5 intervals. Facing
    /// right with localX 0.43 and xoff 0.15 gives renderX 0.58, so 2.9 floors to 2, flooredX is 0.4
    /// and the clip plays at 0.9. Facing left uses Ceil and a negated remainder, so the phase still
    /// runs from 0 to 1 in the direction of travel.
    /// </summary>
    private void AnimateStaggered(string animationName, bool down) {
        float xoff = 0.15f;
        if(type == Type.SaintBernard && !down) {
            xoff = 0.12f;
        }
        if(type == Type.SaintBernard && down) {
            xoff = 0f;
        }
        if(type == Type.Dobermann) {
            xoff = 0.12f;
        }
        if(type == Type.Pug) {
            xoff = 0.08f;
        }
        float renderX = localX + (facingRight ? xoff : -xoff);
        float flooredX, remainderX;

        float animationPeriod = 2;
        if(type == Type.Dobermann) {
            animationPeriod = 2;
        }
        if(type == Type.Chihuahua) {
            animationPeriod = 1f;
        }
        if(type == Type.Poodle && !down) {
            animationPeriod = 1;
        }
        if(type == Type.Poodle && down) {
            animationPeriod = 2f;
        }
        if(type == Type.Pug) {
            animationPeriod = 1f;
        }
        if(type == Type.SaintBernard) {
            animationPeriod = 2f;
        }

        // Period 1 gives 10 snaps per square (every 0.1), and period 2 gives 5 snaps (every 0.2).
        float intervals = 10 / animationPeriod;

        if(facingRight) {
            flooredX = Mathf.Floor(renderX * intervals) / intervals;
            remainderX = (renderX - flooredX) * intervals;
        }
        else {
            flooredX = Mathf.Ceil(renderX * intervals) / intervals;
            remainderX = -(renderX - flooredX) * intervals;
        }
        float renderHeight = inSquare.LocalHeightUnits(flooredX);
        transform.position = new Vector3(inSquare.GridX() + flooredX, inSquare.GridY() + renderHeight - (2.0f / 180.0f), transform.position.z);
        animator.Play(animationName, 0, remainderX);
    }
    

    /// <summary>
    /// Returns the first cat in level.Cats that stands on the next step's destination square, or
    /// null when the dog has no route.
    /// </summary>
    private Cat ShouldStopForCat() {
        if(route == null) {
            return null;
        }
        if(route.Count == 0) {
            return null;
        }
        foreach(Cat cat in level.Cats) {
            if(cat.InSquare == route[0].to) {
                return cat;
            }
        }
        return null;
    }
    private void AdvanceWalk() {
        TileSquare from, to;
        int direction;
        if(route != null && route.Count > 0) {
            from = route[0].from;
            to = route[0].to;
            if(from == to) {
                // waiting to open a door
                direction = localX < 0.5f ? 1 : -1;
            }
            else {
                direction = to.GridX() - from.GridX() > 0 ? 1 : -1;
            }
        }
        else {
            from = to = inSquare;
            // With no route, the dog heads back to the centre of its square. The arrival check
            // below then calls NextRouteStep, which does nothing on an empty route.
            direction = localX > 0.5f ? -1 : 1;
        }

        // These are per-frame speeds. Flat ground at 1/45 crosses a square in 45 frames, climbing
        // at 1/90 takes 90 frames and descending at 1/60 takes 60, each scaled per dog type.
        float delta;
        if(OnStairsGoingUp()) {
            delta = 1f / 90f;

            if(type == Type.Chihuahua || type == Type.Pug || type == Type.Doggo) {
                delta *= 0.7f;
            }
            else if(type == Type.SaintBernard) {
                delta *= 0.8f;
            }
            else if(type == Type.Dobermann) {
                delta *= 1.2f;
            }
        }
        else if(OnStairsGoingDown()) {
            delta = 1f / 60f;
            if(type == Type.Chihuahua || type == Type.Pug || type == Type.Doggo) {
                delta *= 0.8f;
            }
            else if(type == Type.Poodle || type == Type.Dobermann) {
                delta *= 0.9f;
            }
        }
        else {
            delta = 1f / 45f;
        }
        localX += direction * delta;

        // In the destination square the dog stops exactly at the centre and the step is removed.
        // In any other square it carries on until it crosses an edge.
        if(inSquare == to) {
            if(direction > 0 && localX >= 0.5f || direction < 0 && localX <= 0.5f) {
                // arrived!
                localX = 0.5f;
                NextRouteStep();
            }
        }
        else {
            if(direction > 0 && localX >= 1 || direction < 0 && localX <= 0) {
                // cross over border.
                inSquare = to;
                // Keeps the overshoot. For example, 1.01 becomes 0.01 in the new square, so no
                // distance is lost at the border.
                localX -= direction;
                // continue to next route step
            }
        }

        facingRight = direction > 0;
    }
    /// <summary>
    /// Each frame sets the car's target to the destination square's height. Once the car reports it
    /// is at the target, the dog moves to the destination square. Until then, Advance places the
    /// dog at the car's CurrentGridY.
    /// </summary>
    private void AdvanceLift() {
        Route.RouteStep step = route[0];
        step.lift.SetTargetGridY(route[0].to.GridY());

        if(step.lift.IsAtTarget) {
            inSquare = route[0].to;
            NextRouteStep();
        }
    }
    /// <summary>
    /// True only when step 0 is a walk and step 1 is a lift whose car is not at the height of the
    /// lift step's from square.
    /// </summary>
    private bool ShouldPrepareLift() {
        bool route0Walk = route != null && route.Count > 1 && route[0].type == Route.RouteStepType.Walk;
        bool route1Lift = route0Walk && route[1].type == Route.RouteStepType.Lift;
        return route1Lift && route[1].lift.CurrentGridY != route[1].from.GridY();
    }
    private void PrepareLift() {
        Route.RouteStep step = route[1];
        step.lift.SetTargetGridY(step.from.GridY());
    }
    /// <summary>
    /// A door step runs in two phases. In the from square the dog slides out to 1.0555556, past the
    /// right edge. It then switches to the to square with localX unchanged, so the target becomes
    /// 0.5 and the dog slides back toward the centre before the step is removed.
    /// </summary>
    private void AdvanceDoor() {
        float marginLocalX = (inSquare == route[0].from) ? 1.0555556f : 0.5f;
        float direction = localX < marginLocalX ? 1 : -1;
        facingRight = direction > 0;
        
        localX = Util.Slide(localX, marginLocalX, 1f / 45f);

        // The 0.001 tolerance decides arrival; after that localX is snapped to the exact target.
        if(Mathf.Abs(localX - marginLocalX) < .001f) {
            localX = marginLocalX;
            if(inSquare == route[0].from) {
                inSquare = route[0].to; // this will resume next frame
            }
            else {
                NextRouteStep();
            }
        }


    }

    /// <summary>
    /// While a door step runs, the mask sits at x+1.2, y+0.5, z -1 relative to the square, and the
    /// body sprite is drawn only outside it.
    /// </summary>
    private void UpdateMask(bool masking) {
        maskForDoor.SetActive(masking);
        spriteRenderer.maskInteraction = masking ? SpriteMaskInteraction.VisibleOutsideMask : SpriteMaskInteraction.None;

        if(masking) {
            maskForDoor.transform.position = new Vector3(inSquare.GridX() + 1.2f, inSquare.GridY() + 0.5f, -1);
        }
    }


    private void NextRouteStep() {
        if(route == null) {
            return;
        }
        if(route.Count == 0) {
            return;
        }
        route.RemoveAt(0);
    }

    // Called when the user manipulates a tile element; after that, routing may be different.
    public void Recheck() {
        // Without a toy square there is nothing to route to, so the old route is kept.
        if(level.Toy.InSquare == null) {
            return;
        }

        // Remembers a lift or door step under way, so a new route cannot drop the dog in the
        // middle of it.
        Route.RouteStep? currentStep = null;
        if(route != null && route.Count > 0) {
            if(route[0].type != Route.RouteStepType.Walk) {
                currentStep = route[0];
            }
        }
        route = new Route(level, inSquare, level.Toy.InSquare, false).Calculate();

        if(currentStep != null) {
            Route.RouteStep step = currentStep.Value;
            if(step.type != Route.RouteStepType.Walk) {
                // continue with door/lift if it's unblocked.
                if(route == null || route.Count == 0) {
                    // If no new route exists, the dog still finishes the step it is in.
                    route = new List<Route.RouteStep>() { step };
                }
                else if(route[0].type != step.type) {
                    // When the new route starts from this step's from square, the old step is put
                    // back reversed (to becomes from), so the dog returns. Otherwise it is put
                    // back unchanged. Nothing is inserted if the first new step already has the
                    // same type.
                    if(route[0].from == step.from) {
                        route.Insert(0, new Route.RouteStep {
                            from = step.to,
                            to = step.from,
                            type = step.type,
                            lift = step.lift,
                        });
                    }
                    else {
                        route.Insert(0, new Route.RouteStep {
                            from = step.from,
                            to = step.to,
                            type = step.type,
                            lift = step.lift,
                        });
                    }
                }
            }
        }


        if(route != null && route.Count > 0 && route[0].type == Route.RouteStepType.Lift) {
            // Check if we need to slide up to the correct position on the lift.
            bool needToSlideOntoLift = Mathf.Abs(route[0].lift.CurrentGridY - route[0].from.GridY()) > 0.01f
                    || Mathf.Abs(localX - 0.5f) > 0.01f;

            bool currentStepIsLift = currentStep != null && currentStep.Value.type == Route.RouteStepType.Lift;

            // The zero-length walk step makes AdvanceWalk move the dog to the centre first. While
            // that step is in front, ShouldPrepareLift sees a walk followed by a lift and calls
            // the car. The step is not added when the dog was already riding a lift.
            if(needToSlideOntoLift && !currentStepIsLift) {
                // Insert a step to move to the center.
                route.Insert(0, new Route.RouteStep {
                    from = route[0].from,
                    to = route[0].from,
                    type = Route.RouteStepType.Walk
                });
            }
        }

    }

    #region Stairs

    private bool OnStairs() {
        return inSquare.Stairs != TileSquare.StairsDirection.None;
    }
    /// <summary>
    /// The result depends on both the stair direction and the facing. Up stairs count as climbing
    /// when the dog faces right, and Down stairs when it faces left. Flat squares return false.
    /// </summary>
    private bool OnStairsGoingUp() {
        switch(inSquare.Stairs) {
            case TileSquare.StairsDirection.Up:
                return facingRight;
            case TileSquare.StairsDirection.Down:
                return !facingRight;
        }
        return false;
    }
    private bool OnStairsGoingDown() {
        switch(inSquare.Stairs) {
            case TileSquare.StairsDirection.Up:
                return !facingRight;
            case TileSquare.StairsDirection.Down:
                return facingRight;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Runs after Advance has chosen the body state. The head is shown only during the holding-bone
    /// states, at the body's normalised time. It copies the body's position and scale, and
    /// Update(Time.deltaTime) makes the head animator evaluate that pose this frame.
    /// </summary>
    private void MatchHeadToAnimation() {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        if(state.IsName("Holding_Bone_Intro")) {
            headAnimator.Play("Holding_Bone_Head_Intro", 0, state.normalizedTime);
            headSpriteRenderer.enabled = true;

        } else if(state.IsName("Holding_Bone_Loop")) {
            headAnimator.Play("Holding_Bone_Head_Loop", 0, state.normalizedTime);
            headSpriteRenderer.enabled = true;
        } else {
            headSpriteRenderer.enabled = false;
        }
        headSpriteRenderer.gameObject.transform.position = spriteRenderer.gameObject.transform.position;
        headSpriteRenderer.gameObject.transform.localScale = spriteRenderer.gameObject.transform.localScale;
        headAnimator.Update(Time.deltaTime);
        
    }

    /// <summary>
    /// All timers count frames, not seconds. The else-if chain allows at most one sound category
    /// per frame, in this order: snore, walk, growl, excited. For example, snoring starts after
    /// more than 30 sleeping frames and then repeats every 81 frames or more.
    /// </summary>
    private void CheckForAudioCues(bool sleeping, bool walking, bool blockedByCat, bool excited) {

        timeSinceGrowlSfx++;
        timeSinceWalkingSfx++;
        timeSinceSleepSfx++;
        timeSinceExcitedSfx++;

        if(sleeping) {
            cumulativeSleepFrames++;
        } else {
            cumulativeSleepFrames = 0;
        }
        if(excited) {
            cumulativeExcitedFrames++;
        } else {
            cumulativeExcitedFrames = 0;
        }

        if(sleeping && cumulativeSleepFrames > 30) {
            if(timeSinceSleepSfx > 80) {
                Global.Audio.PlaySfx(Global.Audio.sfxSleepSnore, 1);
                timeSinceSleepSfx = 0;
            }
        }
        else if(walking) {
            if(timeSinceWalkingSfx > 250) {
                Global.Audio.PlaySfx(Global.Audio.sfxWalkStairs, 1);
                timeSinceWalkingSfx = 0;
            }
        }
        else if(blockedByCat && type == Type.Dobermann) {
            if(timeSinceGrowlSfx > 60) {
                Global.Audio.PlaySfx(Global.Audio.sfxGrowl, 1);
                timeSinceGrowlSfx = 0;
            }
        }
        else if(excited && cumulativeExcitedFrames > 30) {
            if(type == Type.Chihuahua) {
                if(timeSinceExcitedSfx > 50) {
                    Global.Audio.PlaySfx(Global.Audio.sfxChihuahuaBarks, 1);
                    timeSinceExcitedSfx = 0;
                }
            }
            else if(type == Type.Pug) {
                if(timeSinceExcitedSfx > 70) {
                    Global.Audio.PlaySfx(Global.Audio.sfxPugBarks, 1);
                    timeSinceExcitedSfx = 0;
                }
            }
            else if(type == Type.Doggo) {
                if(timeSinceExcitedSfx > 80) {
                    Global.Audio.PlaySfx(Global.Audio.sfxDoggoBarks, 1);
                    timeSinceExcitedSfx = 0;
                }
            }
            else if(type == Type.Dobermann || type == Type.Original || type == Type.SaintBernard) {
                // Random.Range with int arguments returns 0 to 19, so after the 20-frame cooldown
                // each frame has a 1-in-20 chance to bark. Poodles have no excited sound.
                if(timeSinceExcitedSfx > 20 && Random.Range(0, 20) == 0) {
                    Global.Audio.PlaySfx(BarkForDog(type), 1);
                    timeSinceExcitedSfx = 0;
                }
            }
        }
    }

    /// <summary>
    /// The level counts as completed early when only one step is left, its destination is a finish
    /// tile and the toy is already there. It also counts when the dog holds the toy on a finish
    /// tile; NotifyCompleted is then called every such frame. The bark plays once after 20 held
    /// frames. From 120 held frames on, the next-level transition is requested every frame.
    /// </summary>
    private void CheckForCompletion(bool holdingToy) {
        if(holdingToy) {
            holdingBoneTime++;
        } else {
            holdingBoneTime = 0;
        }

        // special case for completion: if we elected to just wait for dog to walk over to the bone
        if(route != null && route.Count == 1) {
            if(route[0].to.Tile.IsFinish) {
                if(level.Toy.InSquare == route[0].to) {
                    level.NotifyCompleted();
                }
            }
        }

        if(inSquare.Tile.IsFinish && holdingToy) {
            level.NotifyCompleted();
            if(holdingBoneTime >= 20 && !barked) {
                barked = true;
                Global.Audio.PlaySfx(BarkForDog(type), 1);
            }
            
            if(holdingBoneTime >= 120) {
                level.IngameUI.StartAnimationToNextLevel();
            }
        }
    }

    /// <summary>
    /// Built from the tile's VisibleGridX/Y plus the square's LocalX/Y and the dog's localX, with
    /// the floor height at that offset. During a lift step, y is the car's current height instead.
    /// </summary>
    public Vector2 PositionWithSmoothStairs() {
        float gridX = inSquare.Tile.VisibleGridX + inSquare.LocalX + localX;
        float gridY = inSquare.Tile.VisibleGridY + inSquare.LocalY + inSquare.LocalHeightUnits(localX);
        if(route != null && route.Count > 0) {
            if(route[0].type == Route.RouteStepType.Lift) {
                gridY = route[0].lift.CurrentGridY;
            }
        }
        return new Vector2(gridX, gridY);
    }


    /// <summary>
    /// Each enum value has its own clip; null is returned only for a value outside the enum.
    /// </summary>
    public static AudioClip BarkForDog(Dog.Type dogType) {
        switch(dogType) {
            case Dog.Type.Original:
                return Global.Audio.sfxWoof;
            case Dog.Type.Dobermann:
                return Global.Audio.sfxDobermannBark;
            case Dog.Type.Chihuahua:
                return Global.Audio.sfxChihuahuaBark;
            case Dog.Type.Poodle:
                return Global.Audio.sfxPoodleBark;
            case Dog.Type.Pug:
                return Global.Audio.sfxPugBark;
            case Dog.Type.SaintBernard:
                return Global.Audio.sfxSaintBernardBark;
            case Dog.Type.Doggo:
                return Global.Audio.sfxDoggoBark;
        }
        return null;
    }



}
