namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The display colours of an enum member: its background, its background under the pointer and
    /// the colour of its text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MappedToColorAttribute : Attribute
    {
        public string Color { get; }
        public string HoverColor { get; }
        public string TextColor { get; }

        public MappedToColorAttribute(string color, string hoverColor, string textColor)
        {
            Color = color;
            HoverColor = hoverColor;
            TextColor = textColor;
        }
    }
}
