/*
 * A parameter of an undo message that the browser shows as it stands (a name or a count), not a key of its
 * translations.
 */
namespace ProtectorNet.Obsidian.Features.OpenAI;

public class LocalizableString
{
    public string? Text { get; }

    private LocalizableString(string? text) => Text = text;

    public static LocalizableString Value(string? text) => new(text);
}
