using System;

/// <summary>
/// Easing functions as EaseGfx.Ease (t, b, c, d): time index, beginning value, total change,
/// duration.
/// </summary>
public static class Easing {

	public static double Linear(double t, double b, double c, double d) {
		return c * t / d + b;
	}

	public static double QuartEaseIn(double t, double b, double c, double d) {
		t /= d;
		return c * t * t * t * t + b;
	}

	/// <summary>
	/// Out to b + c at half time and back to b at d.
	/// </summary>
	public static double Stab(double t, double b, double c, double d) {
		return c * Math.Sin(Math.PI * t / d) + b;
	}

	/// <summary>
	/// A head shake: three swings of c each way, dying down to b at d.
	/// </summary>
	public static double Nope(double t, double b, double c, double d) {
		double p = t / d;
		return c * Math.Sin(p * Math.PI * 6) * (1 - p) + b;
	}
}
