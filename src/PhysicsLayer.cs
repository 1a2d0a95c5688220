/// <summary>
/// Layer numbers that the scripts compare with a GameObject's layer.
/// </summary>
public enum PhysicsLayer
{
    PLAYER = 9,
    PLAYERDEBRIS = 13,
    MOVINGGROUND = 23,
    DESTRUCTIBLES = 27,
}
