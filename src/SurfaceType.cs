/// <summary>
/// Four surface kinds, valued 0 to 3 in declared order.
/// </summary>
public enum SurfaceType { Grass, Stone, Wood, Water }
