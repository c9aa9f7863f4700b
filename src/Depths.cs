/// <summary>
/// The day and night option: its label, and the time of day each setting gives. Time of day runs
/// from 0 to 1: [0, 0.6) is day, in full light from 0.1 to 0.5, and [0.6, 1) is night, with the
/// brightest moon at 0.8.
/// </summary>
public static class Depths {
	// Seconds of one full day and night when the cycle is on.
	const float dayLength = 240;

	public static string name(DayNight mode) {
		switch (mode) {
			case DayNight.Day: return "Always Day";
			case DayNight.Night: return "Always Night";
		}
		return "Day/Night Cycle";
	}

	/// <summary>
	/// The caller takes the result modulo 1. The cycle starts at 0.1, when full daylight begins, so a
	/// new map opens in the light.
	/// </summary>
	public static float timeOfDay(DayNight mode, float seconds) {
		switch (mode) {
			case DayNight.Day: return 0.3f;
			case DayNight.Night: return 0.8f;
		}
		return 0.1f + seconds / dayLength;
	}
}
