// Stand-in for the UnbiasedTime asset (a clock that ignores device clock changes): here the real system clock.
using System;

public class UnbiasedTime
{
	static UnbiasedTime instance;
	public static UnbiasedTime Instance { get { return instance ?? (instance = new UnbiasedTime()); } }
	// Test hook: when set, the clock reads this time.
	public static DateTime? StandInNow;
	public DateTime Now() { return StandInNow ?? DateTime.Now; }
}
