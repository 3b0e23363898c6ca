// Stand-in for Unity: only the members the mod calls.
namespace UnityEngine;

public struct Rect(float x, float y, float width, float height) { public float x = x, y = y, width = width, height = height; }

public struct Vector2 { public float x, y; }
