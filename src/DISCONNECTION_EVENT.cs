/*
 * Classifies why a connection ended, with UNKNOWN as the zero default value.
 */
using UnityEngine;

public enum DISCONNECTION_EVENT
{
	UNKNOWN,
	I_LEFT,				// I left
	I_QUIT,				// I quit
	LOST_CONNECTION,	// Lost connection
};
