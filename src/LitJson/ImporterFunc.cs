/*
 * Conversion delegates, one untyped from object to object and one generic.
 */
namespace LitJson
{
    internal delegate object ImporterFunc (object input);

    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
