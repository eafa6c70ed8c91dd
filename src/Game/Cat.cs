/*
 * Moves a cat along a route of tile squares towards the dog's square, and picks its animation,
 * sprite flip and position on each Advance. The route is recalculated whenever the dog changes
 * square. The cat's position is its square plus localX, which runs from 0 to 1 across the square
 * and has its centre at 0.5. When the dog occupies the next step's destination, the cat stops,
 * faces that way and hisses. The hiss sound plays only on the first blocked frame. Init must be
 * called before Advance.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cat: MonoBehaviour {
	Level level;
	public TileSquare InSquare { get { return inSquare; } }
	SpriteRenderer spriteRenderer;
	Animator animator;
	TileSquare inSquare;
	float localX;

	bool facingRight = true;
	List<Route.RouteStep> route;
	TileSquare lastDogSquare;
	bool lastFrameBlocked;

	public void Init(Level level, TileSquare square) {
		this.level = level;
		spriteRenderer = GetComponent<SpriteRenderer>();
		animator = GetComponent<Animator>();
		inSquare = square;
		localX = 0.5f;
	}

	// Call when the Dog moves. Might change cat's course.
	public void Recheck() {
		lastDogSquare = level.Dog.InSquare;
		route = new Route(level, inSquare, level.Dog.InSquare, true).Calculate();
	}

	public void Advance() {
		// Compares against the square recorded at the last Recheck, so routing runs only when the
		// dog moves to a new square.
		if (lastDogSquare != level.Dog.InSquare) {
			Recheck();
		}
		// Follow route
		bool walking           = false;
		bool blocked           = false;
		bool playingWalkAnim;
		if (route != null && route.Count > 0) {
			var step = route[0];
			if (ShouldStopForDog()) {
				AdvanceBlocked();
				blocked = true;
			} else if (step.type == Route.RouteStepType.Walk) {
				AdvanceWalk();
			}
		} else if (localX != 0.5f) {
			AdvanceWalk();
			walking     = true;
		}
		playingWalkAnim        = route != null && route.Count > 0 && !blocked;
		bool walkStep          = playingWalkAnim && route[0].type == Route.RouteStepType.Walk;
		if (walking) {
			playingWalkAnim    = true;
			walkStep           = true;
		}
		bool goingUp           = walkStep && OnStairsGoingUp();
		bool goingDown         = walkStep && OnStairsGoingDown();
		bool goingLevel        = walkStep && !goingUp && !goingDown;
		// Animate
		if (goingLevel) {
			PlayAnimation("Cat_Walk");
		} else if (goingUp) {
			PlayAnimation("Cat_Climbing_Stairs");
		} else if (goingDown) {
			PlayAnimation("Cat_Descending_Stairs");
		} else if (blocked) {
			PlayAnimation("Cat_Hiss");
		} else {
			PlayAnimation("Cat_Idle");
		}
		// The flip rule inverts when the cat is neither moving nor blocked. For example, facing
		// right while walking is not flipped, but facing right while idle is flipped.
		if (facingRight == (playingWalkAnim || blocked)) {
			spriteRenderer.flipX = false;
		} else {
			spriteRenderer.flipX = true;
		}
		// Move to position on map
		float overrideLocalX       = localX;
		float overrideHeight       = inSquare.LocalHeightUnits(localX);
		// Idle on stairs uses a fixed offset and height, chosen by stair direction, instead of the
		// height at localX.
		if (!playingWalkAnim && !blocked && inSquare.Stairs != TileSquare.StairsDirection.None) {
			if (inSquare.Stairs == TileSquare.StairsDirection.Down) {
				overrideLocalX     = 0.5f - 2f / 90f;
			} else {
				overrideLocalX     = 0.5f + 2f / 90f;
			}
			overrideHeight         = 46f / 90f;
		}
		transform.position = new Vector3(
			inSquare.GridX() + overrideLocalX,
			inSquare.GridY() + overrideHeight,
			transform.position.z
		);
		if (!lastFrameBlocked && blocked) {
			Global.Audio.PlaySfx(Global.Audio.sfxCatHiss, 1f);
		}
		lastFrameBlocked = blocked;
	}

	void PlayAnimation(string name) {
		if (animator.GetCurrentAnimatorStateInfo(0).IsName(name)) {
			return;
		}

		animator.Play(name);
	}

	bool ShouldStopForDog() {
		if (route == null) {
			return false;
		}
		if (route.Count == 0) {
			return false;
		}
		if (level.Dog.InSquare == route[0].to) {
			return true;
		}
		return false;
	}

	// Faces the way it is blocked. A special "blocked" animation plays when blocked, like hissing
	void AdvanceBlocked() {
		if (route != null && route.Count > 0) {
			facingRight = route[0].to.GridX() > route[0].from.GridX();
		}
	}

	// Moving at normal speed.
	const int MOVING_RIGHT = 1;
	const int MOVING_LEFT = -1;
	/// <summary>
	/// The direction comes from the grid x of the route step, or points back towards the centre
	/// when there is no route. The speed is smallest going up stairs, larger going down, and
	/// largest on level ground.
	/// </summary>
	void AdvanceWalk() {
		TileSquare from;
		TileSquare to;
		int direction;
		// Get travel route
		if (route != null && route.Count > 0) {
			from = route[0].from;
			to = route[0].to;
			direction = (to.GridX() - from.GridX() > 0) ? MOVING_RIGHT : MOVING_LEFT;
		} else {
			from = to = inSquare;
			direction = (localX > 0.5f) ? MOVING_LEFT : MOVING_RIGHT;
		}
		// Walk
		float speed;
		if (OnStairsGoingUp()) {
			speed        = 0.011111111f;
		} else if (OnStairsGoingDown()) {
			speed        = 0.016666668f;
		} else {
			speed        = 0.022222223f;
		}
		localX += direction * speed;
		// Stop at either side if necessary
		if (inSquare == to) {
			// Reaching the centre of the destination snaps the cat to 0.5 and drops the finished
			// step.
			if ((direction == MOVING_RIGHT && localX >= 0.5f) || (direction == MOVING_LEFT && localX <= 0.5f)) {
				localX = 0.5f;
				NextRouteStep();
			}
		} else {
			// Cross over into the next square
			if ((direction == MOVING_RIGHT && localX >= 1f) || (direction == MOVING_LEFT && localX <= 0f)) {
				inSquare = to;
				localX -= direction;
			}
		}
		facingRight = direction == MOVING_RIGHT;
	}

	void NextRouteStep() {
		if (route == null) {
			return;
		}
		if (route.Count == 0) {
			return;
		}
		route.RemoveAt(0);
	}

	/// <summary>
	/// Up stairs climb when facing right. Down stairs climb when facing left.
	/// </summary>
	bool OnStairsGoingUp() {
		switch (inSquare.Stairs) {
		case TileSquare.StairsDirection.Up:
			return facingRight;
		case TileSquare.StairsDirection.Down:
			return !facingRight;
		}
		return false;
	}

	bool OnStairsGoingDown() {
		switch (inSquare.Stairs) {
		case TileSquare.StairsDirection.Up:
			return !facingRight;
		case TileSquare.StairsDirection.Down:
			return facingRight;
		}
		return false;
	}
}
