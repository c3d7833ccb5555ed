namespace Zaltavan.Core;

public static class CommonHelper
{
    /// <summary>
    /// Left-pads the number with zeros to the given width: FillZero(42, 7) is "0000042".
    /// </summary>
    public static string FillZero(int number, int width)
    {
        return number.ToString().PadLeft(width, '0');
    }
}
