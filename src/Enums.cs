/*
 * Groups enum types for unit combat states and four colour tags.
 */
using UnityEngine;

public static class Enums
{
	public enum CombatState
	{
		Defending,
		Marching,
		Charging,
		Attacking,
		Casting,
		Supporting
	}
	public enum Tag
	{
		Green,
		Blue,
		Red,
		Yellow
	}
}
