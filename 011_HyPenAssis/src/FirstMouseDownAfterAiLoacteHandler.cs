/*
 * Declares a parameterless delegate type that returns nothing, for plain notification callbacks.
 */
namespace HyPenAssis
{
    public delegate void FirstMouseDownAfterAiLoacteHandler();
}
