/*
 * Names of game object tags, such as Decals and material kinds.
 */
using UnityEngine;

public enum GameTags {
	NGUICamera,
	LineRenderer,
	StrategicMapItems,
	MaterialConcrete,
	MaterialMetal,
	MaterialWood,
	Decals
}
