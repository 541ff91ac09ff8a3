/// <summary>
/// Each button is a single bit, so a state mask is tested with bitwise AND.
/// </summary>
public enum SixenseButtons
{
	START 		= 1,
	ONE 		= 1 << 5, 
	TWO 		= 1 << 6, 
	THREE 		= 1 << 3, 
	FOUR 		= 1 << 4, 
	BUMPER 		= 1 << 7, 
	JOYSTICK 	= 1 << 8, 
	TRIGGER 	= 1 << 9 
}
