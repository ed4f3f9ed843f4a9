// Part of the plain stand-in of the Windows Runtime: the geometry structures of Windows.Foundation.
namespace Windows.Foundation
{
    public struct Rect
    {
        public double X, Y, Width, Height;
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    }
}
