/*
 * Values for a capture point's holder: Start, Noone, one of three teams, or Contested.
 */
using UnityEngine;

public enum CapturePointOwner
{
    Start, Noone, Green, Blue, Red, Contested
}
