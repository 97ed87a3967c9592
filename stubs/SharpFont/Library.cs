// Stand-in for the SharpFont library (a .NET binding of FreeType 2): Library, one FreeType instance
// (FT_Library).
namespace SharpFont
{
    /// <summary>
    /// A FreeType library instance that faces and strokers are created from.
    /// </summary>
    public class Library
    {
        internal System.IntPtr Reference;

        /// <summary>
        /// Initializes a new FreeType library (FT_Init_FreeType).
        /// </summary>
        public Library()
        {
            FT.Check(FT.FT_Init_FreeType(out Reference), "FT_Init_FreeType");
        }
    }
}
