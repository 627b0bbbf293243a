/*
 * Whether a file run was automatic or manual; Automatic is zero, so it is the default value.
 */
namespace WELVOLIA.Common.IFS.Enums
{
    public enum IFSGenerationType
    {
        Automatic = 0,
        Manual = 1
    }
}
