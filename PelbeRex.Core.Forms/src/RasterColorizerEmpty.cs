/*
 * A colorizer with no entries: Count is 0 and every value, no-data included, gets the undefined
 * color.
 */
namespace PelbeRex.Core.Forms
{
    internal class RasterColorizerEmpty : RasterColorizer
    {
        #region Public methods

        public override int Count()
        {
            return 0;
        }

        public override int GetColorArgb(double value)
        {
            return ColorUndefinedArgb;
        }

        #endregion
    }
}
