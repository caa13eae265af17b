using System.Drawing;

namespace AlvoRia.ViewModels.ColorPicker
{
    /// <summary>
    /// The colour the user confirmed in the colour picker.
    /// </summary>
    public class ColorPickedMessage
    {
        public Color Color { get; }

        public ColorPickedMessage(Color color)
        {
            Color = color;
        }
    }
}
