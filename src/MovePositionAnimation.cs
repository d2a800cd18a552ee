/*
 * Serializable animation that adds start and end 2D points to the inherited BaseAnimation fields.
 */
using UnityEngine;

[System.Serializable]
public class MovePositionAnimation:BaseAnimation
{
    public Vector2 start;
    public Vector2 end;

}
