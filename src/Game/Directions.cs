/// <summary>
/// Holds one flag per side (top, right, bottom, left), with All and None presets that set every
/// flag true or false.
/// </summary>
public struct Directions {
	public bool top;
	public bool right;
	public bool bottom;
	public bool left;

	public static Directions All = new Directions {
		top    = true,
		right  = true,
		bottom = true,
		left   = true
	};
	public static Directions None = new Directions {
		top    = false,
		right  = false,
		bottom = false,
		left   = false
	};
}
