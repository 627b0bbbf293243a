/*
 * Three sources a report variable can take its value from, numbered one to three.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum VariableType
    {
        GeneralParam = 1,
        CurrentUser = 2,
        Parameter = 3,
    }
}
