// Stand-in for the ProGrids grid-snapping asset's enums (src/ProGrids holds only their extension methods).
namespace ProGrids
{
	public enum Axis { None, X, Y, Z, NegX, NegY, NegZ }
	public enum SnapUnit { Meter, Centimeter, Millimeter, Inch, Foot, Yard, Parsec }
}
