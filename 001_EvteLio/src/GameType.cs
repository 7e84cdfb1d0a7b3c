/*
 * Session kinds: Single, P2P, and networked versus or co-op play.
 */
using System;

public enum GameType
{
	None,
	Single,
	P2P,
	NetworkVS,
	NetworkCOOP
}
