/*
 * These structs hold measured text metrics: WordSize gives a word's vertical extents and width,
 * and WordChunk pairs a size with a length. Height adds linegap to ascent minus descent, e.g. 10 -
 * (-3) + 2 = 15.
 */
namespace Brivizo.Gui
{
    public readonly struct WordSize
    {
        public readonly double Ascent;
        public readonly double Descent;
        public readonly double Linegap;
        public readonly double Width;

        public WordSize(double ascent, double descent, double linegap, double width)
        {
            Ascent = ascent;
            Descent = descent;
            Linegap = linegap;
            Width = width;
        }

        public double Height { get => (Ascent - Descent) + Linegap; }
    }
    
    public readonly struct WordChunk
    {
        public readonly WordSize Size;
        public readonly int Length;

        public WordChunk(WordSize size, int length)
        {
            this.Size = size;
            this.Length = length;
        }
    }
}
