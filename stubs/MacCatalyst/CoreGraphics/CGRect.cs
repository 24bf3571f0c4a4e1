// Stand-in for Apple's CoreGraphics framework (CGRect), for building and running the Mac Catalyst code on Linux.
namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            X = x; Y = y; Width = width; Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString() => $"{{{{{X}, {Y}}}, {{{Width}, {Height}}}}}";
    }
}
