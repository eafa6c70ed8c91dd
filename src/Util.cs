using UnityEngine;

public static class Util {

  // Moves from towards to by at most by, landing exactly on to.
  public static float Slide(float from, float to, float by) {
    if (to - from > by) {
      return from + by;
    }
    if (from - to > by) {
      return from - by;
    }
    return to;
  }

  // One frame's change of speed for a value that callers then move by (speed += ...; current += speed):
  // accelerates towards target, brakes in time to stop on it, and once within reach lands on it and stays.
  public static float DeceleratingSweep(float current, float target, float speed, float acceleration) {
    float distance = target - current;
    if (Mathf.Abs(distance - speed) <= acceleration && Mathf.Abs(distance) <= acceleration) {
      return distance - speed;
    }

    // the fastest speed that can still brake to a stop on the target, losing acceleration a frame
    float idealSpeed = acceleration * (Mathf.Sqrt(0.25f + 2 * Mathf.Abs(distance) / acceleration) - 0.5f);
    if (distance < 0) {
      idealSpeed = -idealSpeed;
    }

    float newSpeed = Mathf.Clamp(idealSpeed, speed - acceleration, speed + acceleration);
    return newSpeed - speed;
  }

}
