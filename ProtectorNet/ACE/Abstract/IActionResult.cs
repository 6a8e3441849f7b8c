/*
 * What an action or a trigger hands on to the next step of an action plan. The context keeps the last
 * one and reads its properties as variables by name, so the type names no members of its own.
 */
namespace ProtectorNet.ACE.Abstract
{
    public interface IActionResult
    {
    }
}
