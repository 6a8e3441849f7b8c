/*
 * Turns an arguments string into a T; the result is T?, so it may be null.
 */
namespace ProtectorNet.Obsidian.Features.OpenAI;

    public interface IOpenAIArgsMapper
    {
        T? DeSerializeOpenAIArguments<T>(string args);
    }
