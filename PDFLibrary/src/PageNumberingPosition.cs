/*
 * Four page corners, upper or lower and left or right, as enum values.
 */
namespace PDFLibrary
{
    public enum PageNumberingPosition { UpperLeft, UpperRight, LowerLeft, LowerRight }
}
